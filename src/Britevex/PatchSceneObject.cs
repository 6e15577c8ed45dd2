/*
 * Runs the startup scene in stages. It keeps one loading screen across scene loads, loads a
 * language font if configured, loads game data, sets up in-app purchases, checks for a forced
 * update and then moves to GameScene. Each stage reports progress to the loading screen. A data
 * failure stops the sequence with a restart message. A forced update shows the update prompt and
 * then quits through Update.
 */
namespace Britevex
{
    using System.Collections;
    using UnityEngine;

    public class PatchSceneObject : SceneObject
    {
        private IfLoading ifLoading;

        private bool isQuit;

        private void Awake()
        {
            // OnActive runs in Awake, ahead of the OnStart call made by the Start coroutine.
            OnActive();
        }

        protected override void OnStart()
        {
            // 고아가 된 로딩 화면 제거 
            var orphans = Windler.FindAll<IfLoading>();

            // The first loading screen found is kept and the rest are destroyed. At least one must
            // exist, because index 0 is read without a check.
            for (var i = 1; i < orphans.Length; i++)
            {
                GameObject.DestroyObject(orphans[i].gameObject);
            }
            ifLoading = orphans[0];
            ifLoading.Show(false);
            // The loading screen outlives the scene change so it can show GameScene loading
            // progress.
            DontDestroyOnLoad(ifLoading.gameObject);
        }

        private IEnumerator Start()
        {
            OnStart();

            // 폰트 로딩 
            var fontData = G.ConfigSystem.GetFontData(G.MainContext.Language);
            if (fontData != null)
            {
                // 로딩 할 폰트가 존재하므로 받는다. 
                yield return StartCoroutine(G.ResourceManager.TryLoadFontFromAssetBundle(fontData.AssetBundleName, fontData.AssetName, G.MainContext.Language, (progress, isDownloading) =>
                {
                    // The percentage is rounded, so progress 0.456 shows "46%".
                    ifLoading.SetProgressBar(progress, string.Format("Language Pack {0} ... {1}%", isDownloading ? "Downloading" : "Loading", Mathf.RoundToInt(progress * 100f)));
                }, (error) =>
                {
                    // A font error does not stop startup: the bar is filled and the sequence goes
                    // on to game data.
                    ifLoading.SetProgressBar(1f, string.Empty);
                }));
            }

            // 웹 서버 데이타 로딩 
            var isLoadFailed = false;
            yield return StartCoroutine(G.ResourceManager.LoadGameData((progress) =>
            {
                ifLoading.SetProgressBar(progress, string.Format("Resource Loading ... {0}%", Mathf.RoundToInt(progress * 100f)));
            }, error => {
                ifLoading.SetProgressBar(0f, "Please exit the app and restart");
                isLoadFailed = true;
            }));
            // After a data failure the coroutine ends here with the restart message still shown,
            // and no retry is made.
            if (isLoadFailed)
            {
                yield break;
            }

            // IAP 초기화 
            G.IapManager.Initialize();

            // 강제 업데이트 체크 
            if (!G.IsDebug && G.UpdateManager.IsForcedUpdate())
            {
                // 강제 업데이트 화면 보여주기 
                ifLoading.SetProgressBar(1f, string.Empty);
                ifLoading.transform.Find("UpdateConfirm").gameObject.SetActive(true);
                var messageText = ifLoading.transform.Find("UpdateConfirm/MessageText").GetComponent<TextLocalizer>();

                // 앱스토어 열고 강제 업데이트 대기 
                yield return StartCoroutine(G.UpdateManager.OpenAppStore((remainTime) =>
                {
                    // The remaining time is rounded up to whole seconds.
                    messageText.Text = G.StringBag.TranslateFormat("#sb(UpdateMsg)", Mathf.CeilToInt(remainTime));
                }));

                // 이 업데이터는 포기! 앱 종료만 남았다.  
                isQuit = true;
                yield break;
            }

            // 다음 씬 로딩 
            yield return StartCoroutine(Prime31.TransitionKit.TransitionKit.WaitForTransitionDone());
            Prime31.TransitionKit.TransitionKit.instance.transitionToNextScene("GameScene", null, (v) =>
            {
                ifLoading.SetProgressBar(v, string.Format("Town Constructing ... {0}%", Mathf.RoundToInt(v * 100f)));
            });
        }

        private void Update()
        {
            // Once the flag is set, Application.Quit is called from Update on every frame.
            if (isQuit)
            {
                Application.Quit();
            }
        }
    }
}
