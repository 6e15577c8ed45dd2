/*
 * Drives the main game scene. Start runs as a coroutine: it initializes or restores and loads the
 * save, connects Facebook and the social service, and steps the loading bar between frames. Then
 * it starts two endless loops, one updating the score every ten minutes and one showing
 * achievement dialogs. OnAchievementComplete skips ids already marked complete and queues new
 * ones; the dialog loop shows them one at a time and removes each id when its dialog hides.
 * OnDisable saves the game and stops all sounds.
 */
using Prime31.TransitionKit;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Britevex
{
    public class GameSceneObject : SceneObject
    {
        /// <summary>
        /// Static, so it keeps its value across scene reloads; the first Start clears it.
        /// </summary>
        private static bool IsFirstGameSceneEnter = true;
        
        /// <summary>
        /// May be null when no IfLoading is found, and every use checks for that.
        /// </summary>
        private IfLoading ifLoading;

        /// <summary>
        /// Holds the ids of achievements that are complete but not yet shown; the head id stays in
        /// the queue while its dialog is open.
        /// </summary>
        private Queue<int> achievementCompleteIdQueue = new Queue<int>();

        private void Awake()
        {
            // Awake runs before Start, so OnActive always comes before the OnStart call in Start.
            this.OnActive();
        }

        void OnDisable()
        {
            // Runs whenever the component is disabled, including when the scene unloads, so the
            // game is saved on every exit from this scene.
            G.MainContext.Save();
            G.SoundManager.StopAll();
        }

        protected override void OnStart()
        {
            ifLoading = Windler.Find<IfLoading>();
        }

        private IEnumerator Start()
        {
            OnStart();
            SetLoadingProgressBar(0.0f);
            // Each yield after a progress step lets a frame render, so the bar visibly moves.
            yield return null;

            if (G.MainContext.IsFirstRunAfterInstall()) // 인스톨 이후 처음이라면
            {
                G.MainContext.Initialize(MainContext.InitializeReason.Install);
            }
            else
            {
                SetLoadingProgressBar(0.1f);
                yield return null;
                if (G.MainContext.SaveFileRestore() == false) 
                {
                    // If the restore or the load fails, startup stops here: the loading screen
                    // stays, no loops start and IsGameStarted remains false.
                    yield break;
                }
                SetLoadingProgressBar(0.3f);
                yield return null;
                if (G.MainContext.Load(true) == false)
                {
                    yield break;
                }
                SetLoadingProgressBar(0.5f);
                yield return null;
                // Old save files are deleted only after the load has succeeded.
                G.MainContext.DeleteOldSaveFile();
            }

            SetLoadingProgressBar(0.6f);
            yield return null;
            if (G.Ac.AvailableInternet() && G.MainContext.IsConnectFacebook)
            {
                FacebookHelper.TryConnect(null, null);
            }

            SetLoadingProgressBar(0.7f);
            yield return null;
            // The callbacks are set before TryConnect so that events raised while connecting reach
            // this scene.
            G.SocialManager.OnAchievementLoaded = OnAchievementLoaded;
            G.SocialManager.OnAchievementComplete = OnAchievementComplete;
            G.SocialManager.TryConnect(null);

            SetLoadingProgressBar(0.8f);
            yield return null;

			if (IsFirstGameSceneEnter == true)
			{
                IsFirstGameSceneEnter = false;
			}

            SetLoadingProgressBar(1.0f);
            yield return null;
            // Both loops run for the life of this component and start only after loading finishes.
            StartCoroutine(TryUpdateScore());
            StartCoroutine(TryShowAchievementDialog());

            G.SoundManager.Play("smBgm", true);

            if (ifLoading != null)
            {
                ifLoading.Hide(1.0f);
            }
            
            G.MainContext.IsGameStarted = true;
            G.GameEventSystem.TriggerEvent(new GeFarmlandPageChange
            {
                Index = G.MainContext.LastFarmlandPage
            });
        }

        private void Update()
        {
            OnUpdate();
        }

        private void SetLoadingProgressBar(float progress)
        {
            if (ifLoading != null)
            {
                string s;
                // Example: 0.3 gives "Starting Business ... 30%", and any value of 1 or more shows
                // the welcome text instead.
                if (progress < 1.0f)
                {
                    s = string.Format("Starting Business ... {0}%", Mathf.RoundToInt(progress * 100.0f));
                }
                else
                {
                    s = "Welcome, Mr. Rich!";
                }
                ifLoading.SetProgressBar(progress, s);
            }
        }

        public void GoPatchScene()
        {
            // Cleared before the fade, so game code sees the game as stopped during the
            // transition.
            G.MainContext.IsGameStarted = false;
            TransitionKit.instance.transitionToNextScene("PatchScene", new FadeTransition());
        }
        
        public IEnumerator TryShowAchievementDialog()
        {
            while (true)
            {
                yield return new WaitForSeconds(1.0f);
                if (achievementCompleteIdQueue.Count > 0)
                {
                    UiManager.ModalOption option = UiManager.ModalOption.BlackCurtain;
                    if (G.MainContext.IsJackpotOrReserved)
                    {
                        // The flags combine, so while a jackpot or reservation is active the
                        // dialog opens with both the curtain and minimize.
                        option |= UiManager.ModalOption.Minimize;
                    }
                    UiDialogHandle handle = G.UiManager.ShowModalPrefabByName("AchievementDialog", option, null);
                    if (handle != null)
                    {
                        // Peek leaves the id at the head; it leaves the queue only when the Hidden
                        // handler runs.
                        AchievementData achievementData = AchievementData.Table.Get(achievementCompleteIdQueue.Peek());
                        var ifAchievementDialog = handle.Dialog as IfAchievementDialog;
                        ifAchievementDialog.Setup(achievementData);
                        
                        handle.Hidden += (UiDialog dlg, object resultValue) =>
                        {
                            achievementCompleteIdQueue.Dequeue();
                        };
                        // The gem reward and the log entry happen when the dialog is shown, not
                        // when it is closed.
                        G.MainContext.IncGem(achievementData.Gem, true, MoneyChangeReason.Achievement);
                        G.ActLogManager.Achievement(achievementData.Id);
                        // Waiting for the hide, plus the one-second pause, shows queued achievements
                        // strictly one at a time.
                        yield return StartCoroutine(handle.WaitForHide());
                    }
                }
            }
        }
        
        private IEnumerator TryUpdateScore()
        {
            while (true)
            {
                if (FacebookHelper.IsConnected)
                {
                    G.Rm.TryUpdateUserStat();
                    FacebookHelper.TryUpdateMyScore();
                }
                // The check runs once at start and then every 600 seconds, ten minutes, and
                // updates only while Facebook is connected.
                yield return new WaitForSeconds(600);
            }
        }

        private void OnAchievementComplete(int id)
        {
            // Ids already marked complete are ignored. The id is marked when it is queued, so
            // repeated notifications for one id queue it only once.
            if (G.MainContext.IsCompleteAchievementId(id))
            {
                return;
            }
            achievementCompleteIdQueue.Enqueue(id);
            G.MainContext.AddCompleteAchievementId(id);
        }

        /// <summary>
        /// 로그인 할 때 마다 업적 상태 갱신
        /// </summary>
        private void OnAchievementLoaded()
        {
            AchievementType[] types =
            {
                AchievementType.Asset,
                AchievementType.Sell,
                AchievementType.Tap,
                AchievementType.SNSShare,
                AchievementType.CustomerAppear,
                AchievementType.FramlandBuild,
                AchievementType.FramlandLevel,
            };
            foreach (AchievementType type in types)
            {
                // Pushes the current stored value of each of the seven types to the social
                // service.
                G.SocialManager.TryUpdateAchievement(type, G.MainContext.GetAchievementValue(type));
            }
        }
    }
}
