/*
 * Drives the user HUD. Start instantiates a skin prefab, and SetSkin caches its texts, images and
 * buttons, wires the clicks, binds three NumberCounter instances and starts the free-gem polling
 * coroutine. Game events registered while enabled feed those counters: load and reset snap them to
 * the values from G.MainContext, and change events animate them. A ready-money gain from selling
 * launches pooled coin effects from the current farmland item toward the ready-money icon, and the
 * asset and ready-money counters start rolling when the first coin lands. A bouncing finger hint
 * can be shown next to the profile button and is hidden when that button is clicked.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
    public class IfUser : Windler
    {
        public string SkinName { get { return skinName; } }

        /// <summary>
        /// Name given to the instantiated skin object; SetSkin looks up a child by this name to
        /// destroy the previous skin.
        /// </summary>
        string skinName;
        Image profileImage;
        TextLocalizer myAssetText;
        Image readyMoneyIcon;
        Image detailMyAssetImage;
        TextLocalizer detailMyAssetText;
        TextLocalizer readyMoneyText;
        Image detailReadyMoneyImage;
        TextLocalizer detailReadyMoneyText;

        TextLocalizer gemText;
        Button adFreeGemButton;
        GameObject adGetGo;
        GameObject adTryAgainGo;
        TextLocalizer adRemainTimeText;
        Image adWaitImage;

        Button userDialogButton;
        RectTransform userProfileFinger;

        /// <summary>
        /// Each counter keeps the displayed value and animates toward new targets; asset and ready
        /// money use unit formatting, gems use plain integers.
        /// </summary>
        NumberCounter myAssetNumberCounter = new NumberCounter();
        NumberCounter readyMoneyNumberCounter = new NumberCounter();
        NumberCounter gemNumberCounter = new NumberCounter();

        /// <summary>
        /// Kept so a repeated shake can kill the running tween before starting a new one.
        /// </summary>
        Tweener readyMoneyIconShaker;
        Tweener readyMoneyTextShaker;

        protected override void Awake()
        {
            base.Awake();
        }

        void Start()
        {
            // skinName must be set before SetSkin, which both removes the old child and names the
            // new one by it.
            skinName = "UserSproutSkin";
            SetSkin($"Prefab/Ui/UserSkin/{skinName}");
        }

        void OnEnable()
        {
            // Each registration here is paired with an unregistration in OnDisable, so a disabled
            // HUD receives no updates.
            G.GameEventSystem.RegisterHandler(typeof(GeGameDataLoadFinished), OnGeGameDataLoadFinished);
            G.GameEventSystem.RegisterHandler(typeof(GeGameReset), OnGeGameReset);
            G.GameEventSystem.RegisterHandler(typeof(GeProfilePhotoLoaded), OnGeProfilePhotoLoaded);
            G.GameEventSystem.RegisterHandler(typeof(GeCashGemChanged), OnGeCashGemChanged);
            G.GameEventSystem.RegisterHandler(typeof(GeMyAssetChanged), OnGeMyAssetChanged);
            G.GameEventSystem.RegisterHandler(typeof(GeReadyMoneyChanged), OnGeReadyMoneyChanged);
        }

        void OnDisable()
        {
            G.GameEventSystem.UnregisterHandler(typeof(GeGameDataLoadFinished), OnGeGameDataLoadFinished);
            G.GameEventSystem.UnregisterHandler(typeof(GeGameReset), OnGeGameReset);
            G.GameEventSystem.UnregisterHandler(typeof(GeProfilePhotoLoaded), OnGeProfilePhotoLoaded);
            G.GameEventSystem.UnregisterHandler(typeof(GeCashGemChanged), OnGeCashGemChanged);
            G.GameEventSystem.UnregisterHandler(typeof(GeMyAssetChanged), OnGeMyAssetChanged);
            G.GameEventSystem.UnregisterHandler(typeof(GeReadyMoneyChanged), OnGeReadyMoneyChanged);
        }

        public void ShakeReadyMoney(float duration)
        {
            if (readyMoneyIconShaker != null) readyMoneyIconShaker.Kill();
            // Scale is reset after the kill so that shakes started back to back never build on a
            // scale left mid-animation.
            readyMoneyIcon.transform.localScale = Vector3.one;
            readyMoneyIconShaker = readyMoneyIcon.transform.DOShakeScale(duration, 0.5f, 10).OnComplete(() => readyMoneyIconShaker = null);

            if (readyMoneyTextShaker != null) readyMoneyTextShaker.Kill();
            readyMoneyText.transform.localScale = Vector3.one;
            readyMoneyTextShaker = readyMoneyText.transform.DOPunchScale(0.08f * Vector3.one, duration).OnComplete(() => readyMoneyTextShaker = null);
        }

        void OnGeGameDataLoadFinished(GameEvent arg)
        {
            // SetImmediate cancels any running count and also sets the target, so a following Play
            // with the same value does nothing.
            myAssetNumberCounter.SetImmediate(G.MainContext.GetMyAsset());
            readyMoneyNumberCounter.SetImmediate(G.MainContext.GetReadyMoney());
            gemNumberCounter.SetImmediate(G.MainContext.GetGem());
        }

        void OnGeGameReset(GameEvent arg)
        {
            myAssetNumberCounter.SetImmediate(G.MainContext.GetMyAsset());
            readyMoneyNumberCounter.SetImmediate(G.MainContext.GetReadyMoney());
            gemNumberCounter.SetImmediate(G.MainContext.GetGem());
        }

        void OnGeProfilePhotoLoaded(GameEvent arg)
        {
            var myArg = arg as GeProfilePhotoLoaded;
            // Photos loaded for other users are ignored; a null sprite falls back to the default
            // portrait.
            if (myArg.UserId != FacebookHelper.MyId) return;
            profileImage.sprite = myArg.Sprite == null ? FacebookHelper.GetDefaultProfileSprite() : FacebookHelper.GetProfileSprite(FacebookHelper.MyId);
        }

        private void SetSkin(string skinPath)
        {
            // Destroys any earlier skin before instantiating the new one, so only one skin child
            // exists.
            Transform oldSkin = transform.Find(SkinName);
            if (oldSkin != null) Destroy(oldSkin.gameObject);

            GameObject go = G.ResourceManager.Instantiate(skinPath, transform);
            go.name = SkinName;

            profileImage = go.transform.Find("Profile/Portrait/ProfileImage").GetComponent<Image>();

            myAssetText = go.transform.Find("Money/MyAsset/ValueText").GetComponent<TextLocalizer>();
            Button detailMyAssetButton = go.transform.Find("Money/MyAsset/DetailButton").GetComponent<Button>();
            detailMyAssetButton.onClick.AddListener(OnClickDetailMyAssetButton);
            detailMyAssetImage = go.transform.Find("Money/MyAsset/DetailButton").GetComponent<Image>();
            detailMyAssetText = go.transform.Find("Money/MyAsset/DetailButton/ValueText").GetComponent<TextLocalizer>();

            readyMoneyIcon = go.transform.Find("Money/ReadyMoney/Image").GetComponent<Image>();
            readyMoneyText = go.transform.Find("Money/ReadyMoney/ValueText").GetComponent<TextLocalizer>();
            Button detailReadyMoneyButton = go.transform.Find("Money/ReadyMoney/DetailButton").GetComponent<Button>();
            detailReadyMoneyButton.onClick.AddListener(OnClickDetailReadyMoneyButton);
            detailReadyMoneyImage = go.transform.Find("Money/ReadyMoney/DetailButton").GetComponent<Image>();
            detailReadyMoneyText = go.transform.Find("Money/ReadyMoney/DetailButton/ValueText").GetComponent<TextLocalizer>();

            gemText = go.transform.Find("Cash/Gem/ValueText").GetComponent<TextLocalizer>();
            adFreeGemButton = go.transform.Find("Cash/FreeGem/FreeGemButton").GetComponent<Button>();
            adFreeGemButton.onClick.AddListener(OnClickFreeGemButton);
            adGetGo = adFreeGemButton.transform.Find("Get").gameObject;
            adTryAgainGo = adFreeGemButton.transform.Find("TryAgainText").gameObject;
            adRemainTimeText = adFreeGemButton.transform.Find("RemainTimeText").GetComponent<TextLocalizer>();
            adWaitImage = adFreeGemButton.transform.Find("WaitImage").GetComponent<Image>();

            userDialogButton = go.transform.Find("Profile/UserDialogButton").GetComponent<Button>();
            userDialogButton.onClick.AddListener(OnClickUserDialogButton);
            // The finger hint is looked up on this object rather than on the skin, so it survives
            // a skin swap.
            userProfileFinger = transform.Find("UserProfileFinger").GetComponent<RectTransform>();

            // Counters write into the newly cached text components; events that arrive later
            // update the current skin.
            myAssetNumberCounter.AttachUi(myAssetText, true);
            readyMoneyNumberCounter.AttachUi(readyMoneyText, true);
            gemNumberCounter.AttachUi(gemText, false);

            // The polling loop belongs to this MonoBehaviour and runs until the object is disabled
            // or destroyed.
            StartCoroutine(UpdateFreeGem());
        }

        void OnClickDetailMyAssetButton()
        {
            PlayDetailValue(G.MainContext.GetMyAsset(), detailMyAssetImage, detailMyAssetText);
        }

        void OnClickDetailReadyMoneyButton()
        {
            PlayDetailValue(G.MainContext.GetReadyMoney(), detailReadyMoneyImage, detailReadyMoneyText);
        }

        /// <summary>
        /// Flashes the exact value over a detail button: fade in for 0.5 s, hold for 2 s, fade out
        /// for 0.5 s.
        /// </summary>
        void PlayDetailValue(decimal value, Image backImage, TextLocalizer valueText)
        {
            // DOKill(true) completes the previous flash on the same target, so a repeated click
            // restarts the sequence from a known alpha.
            backImage.DOKill(true);
            DOTween.Sequence().SetTarget(backImage).Append(DOTween.ToAlpha(() => backImage.color, c => backImage.color = c, 1, 0.5f)).AppendInterval(2f).Append(DOTween.ToAlpha(() => backImage.color, c => backImage.color = c, 0, 0.5f));
            // N0 prints whole units with group separators, for example 1234567.8 as 1,234,568 in
            // an invariant-style culture.
            valueText.Text = string.Format("{0:N0}", value);
            valueText.DOKill(true);
            DOTween.Sequence().SetTarget(valueText).Append(DOTween.ToAlpha(() => valueText.TextUi.color, c => valueText.TextUi.color = c, 1, 0.5f)).AppendInterval(2f).Append(DOTween.ToAlpha(() => valueText.TextUi.color, c => valueText.TextUi.color = c, 0, 0.5f));
        }

        void OnClickFreeGemButton()
        {
            // ShowNetworkCheckDialog returns true when it has shown a dialog, and the ad request
            // is then skipped.
            if (IfNetworkCheckDialog.ShowNetworkCheckDialog()) return;

            adWaitImage.gameObject.SetActive(true);
            // Spins the wait icon by -360 degrees relative each second, looping endlessly until
            // the callback kills it.
            adWaitImage.transform.DOLocalRotate(new Vector3(0, 0, -360), 1, RotateMode.Fast).SetRelative().SetLoops(-1).SetEase(Ease.Linear);
            Action<bool> callback = (res) =>
            {
                adWaitImage.gameObject.SetActive(false);
                adWaitImage.transform.DOKill();
                // The reward and the next cooldown are applied only when the placement reports
                // success.
                if (res) G.MainContext.SetNextFreeGemAdWatchTimeAndReward();
            };
            G.ExternalServiceManager.ShowPlacement(PlacementType.FreeGem, callback);
            TweenHelper.PlayClick(adFreeGemButton);
            G.SoundManager.Play("button");
        }

        void OnClickUserDialogButton()
        {
            var handle = G.UiManager.ShowModalPrefabByName("UserDialog", UiManager.ModalOption.BlackCurtain);
            // The modal may not open, giving a null handle; the finger is hidden and the click
            // feedback still plays.
            if (handle != null)
            {
                var dialog = handle.Dialog as IfUserDialog;
                dialog.Setup();
            }

            HideUserProfileFingerImage();
            TweenHelper.PlayClick(userDialogButton);
            G.SoundManager.Play("button");
        }

        /// <summary>
        /// Polls every 0.1 s. While the stored watch time, in UtcNow ticks, is in the future, the
        /// button is disabled and shows the remaining time; otherwise it is enabled unless a
        /// user-initiated placement is still running.
        /// </summary>
        private IEnumerator UpdateFreeGem()
        {
            while (true)
            {
                DateTime now = DateTime.UtcNow;
                long watchTime = G.MainContext.GetFreeGemAdWatchTime();
                if (watchTime > now.Ticks)
                {
                    adFreeGemButton.interactable = false;
                    adGetGo.SetActive(false);
                    adTryAgainGo.SetActive(false);
                    adWaitImage.gameObject.SetActive(false);
                    adRemainTimeText.gameObject.SetActive(true);
                    // Rebuilding a DateTime from the stored ticks lets the subtraction give the
                    // remaining TimeSpan directly.
                    adRemainTimeText.Text = StringHelper.TimeSpanToString(new DateTime(watchTime) - now);
                }
                else
                {
                    adFreeGemButton.interactable = !G.Esm.IsProcessingShowUserInitiatedPlacement;
                    adGetGo.SetActive(true);
                    adRemainTimeText.gameObject.SetActive(false);
                }
                yield return new WaitForSeconds(0.1f);
            }
        }

        void OnGeCashGemChanged(GameEvent arg)
        {
            var myArg = arg as GeCashGemChanged;
            // Animation length grows with the size of the change: a change of 10 gems gives 0.33
            // s, and anything from about 31 gems up is capped at 1 s; losses use the absolute
            // value.
            float duration = Mathf.Clamp(Mathf.Abs((float)(myArg.Delta * 0.033m)), 0f, 1f);
            gemNumberCounter.Play(G.MainContext.GetGem(), duration);
        }

        void OnGeMyAssetChanged(GameEvent arg)
        {
            var myArg = arg as GeMyAssetChanged;

            // Sale-driven asset changes are skipped here because the coin sequence in
            // OnGeReadyMoneyChanged plays this counter when the first coin lands, provided a
            // current farmland is set.
            if (myArg.Reason == MoneyChangeReason.SellProduct)
            {
                return;
            }
            else
            {
                float duration = 1.0f;
                myAssetNumberCounter.Play(G.MainContext.GetMyAsset(), duration);
            }
        }

        void OnGeReadyMoneyChanged(GameEvent arg)
        {
            var myArg = arg as GeReadyMoneyChanged;

            if (myArg.Reason == MoneyChangeReason.SellProduct && G.MainContext.CurrentFarmland != null)
            {
                // The coins start from the list item whose Farmland matches the current one.
                Transform emitter = Find<IfFarmlandItem>(w => w.Farmland == G.MainContext.CurrentFarmland).CoinOutSpot;
                // Example: a delta of 1000 with 333 per coin gives ceil(3.003) = 4 coins; a zero
                // or negative delta still yields one coin.
                int coinNum = Mathf.Max((int)Decimal.Ceiling(myArg.Delta / valuePerCoin), 1);
                var seq = DOTween.Sequence();

                Vector2[] durationTable = new Vector2[coinNum];
                // Launch spacing is 1/coinNum clamped to 0.05–0.1 s, so 4 coins start at 0, 0.1,
                // 0.2 and 0.3 s, and 40 coins start 0.05 s apart.
                float round = Mathf.Clamp(1.0f / coinNum, 0.05f, 0.1f);
                for (int i = 0; i < coinNum; ++i)
                {
                    durationTable[i] = new Vector2(i * round, 1);
                }

                // The closure refreshes this position only while the emitter is still active, so
                // coins keep launching from the last known spot if the item disappears.
                Vector3 cachedStartPos = emitter.position;
                for (int i = 0; i < coinNum; ++i)
                {
                    float appendTime = durationTable[i].x;
                    float duration = durationTable[i].y;
                    seq.InsertCallback(appendTime, () =>
                    {
                        if (emitter != null && emitter.gameObject.activeInHierarchy)
                            cachedStartPos = emitter.position;
                        PlayCoinFx(cachedStartPos + UnityEngine.Random.Range(-100f, 100f) * Vector3.right, duration);
                    });
                }
                // With 4 coins each flying for 1 s, the first lands at 1.0 and the last at 1.3, so
                // the counters start at 1.0 and run for 0.3 + 0.5 = 0.8 s.
                float startTime = durationTable.Select(v => v.x + v.y).Min();
                float maxTime = durationTable.Select(v => v.x + v.y).Max();
                float finalDuration = maxTime - startTime + 0.5f;
                seq.InsertCallback(startTime, () =>
                {
                    myAssetNumberCounter.Play(G.MainContext.GetMyAsset(), finalDuration);
                    readyMoneyNumberCounter.Play(G.MainContext.GetReadyMoney(), finalDuration);
                    ShakeReadyMoney(finalDuration);
                });
            }
            else
            {
                float duration = 1.0f;
                readyMoneyNumberCounter.Play(G.MainContext.GetReadyMoney(), duration);
            }
        }

        void PlayCoinFx(Vector3 startPos, float duration)
        {
            // Coins come from the "Fx" pool and are despawned once their flight time has passed; a
            // glow and a stack sound then mark the arrival.
            var fxSpawnPool = PathologicalGames.PoolManager.Pools["Fx"];
            Coin coin = fxSpawnPool.Spawn("Coin", this.transform).GetComponent<Coin>();
            coin.Play(startPos, readyMoneyIcon.transform.position, duration);
            DOTween.Sequence().AppendInterval(duration).OnComplete(() =>
            {
                fxSpawnPool.Despawn(coin.transform);
                var glow = ParticleUtil.Spawn("CoinGlow", transform);
                glow.transform.position = readyMoneyIcon.transform.position;
                G.SoundManager.Play("moneyStack");
            });
            G.SoundManager.Play("coin");
        }

        /// <summary>
        /// Sets the money each coin represents from the measured maximum sale price. A divisor is
        /// placed on a straight line in log price that passes through 30 at MC.D_10000 and 60 at
        /// MC.D_1T, and it is clamped to 1–256. The price divided by that divisor gives the value
        /// per coin, which is at least 333.
        /// </summary>
        decimal valuePerCoin
        {
            get
            {
                double xmin = 30.0;
                double xmax = Decimal.ToDouble(MC.D_10000);
                double ymin = 60.0;
                double ymax = Decimal.ToDouble(MC.D_1T);
                // The slope per unit of natural-log price, chosen so that the line meets both
                // anchor points.
                double denom = (ymin - xmin) / (Math.Log(ymax) - Math.Log(xmax));
                double bias = xmin - denom * Math.Log(xmax);

                decimal measuredPrice = G.MainContext.MeasureMaxSalePrice();
                double result = denom * Math.Log(Decimal.ToDouble(measuredPrice)) + bias;
                result = Math.Min(Math.Max(result, 1), 256);

                decimal lowValue = new decimal(333);
                var ret = measuredPrice / Convert.ToDecimal(result);
                // Example: a divisor of 40 and a price of 20000 give 500 per coin, while a price
                // of 8000 gives 200, which is raised to 333.
                return ret > lowValue ? ret : lowValue;
            }
        }

        public void ShowUserProfileFingerImage()
        {
            // Returns early if the finger is already showing, so a second call never stacks a
            // second looping bounce.
            if (userProfileFinger.gameObject.activeSelf) return;
            userProfileFinger.gameObject.SetActive(true);
            userProfileFinger.SetAsLastSibling();
            TweenHelper.PlayShow(userProfileFinger);
            // Repeats forever: wait 1 s, then two quick 10-unit up-and-down hops.
            DOTween.Sequence()
                .SetTarget(userProfileFinger)
                .SetLoops(-1)
                .AppendInterval(1.0f)
                .Append(userProfileFinger.DOLocalMoveY(10, 0.2f).SetRelative())
                .Append(userProfileFinger.DOLocalMoveY(-10, 0.2f).SetRelative())
                .AppendInterval(0.1f)
                .Append(userProfileFinger.DOLocalMoveY(10, 0.2f).SetRelative())
                .Append(userProfileFinger.DOLocalMoveY(-10, 0.2f).SetRelative());
        }

        void HideUserProfileFingerImage()
        {
            if (!userProfileFinger.gameObject.activeSelf) return;
            // Completing the tweens on the finger stops the endless bounce before the hide
            // animation plays, and the object is deactivated 0.5 s later.
            userProfileFinger.DOKill(true);
            TweenHelper.PlayHide(userProfileFinger);
            DOTween.Sequence().AppendInterval(0.5f).AppendCallback(() =>
            {
                userProfileFinger.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Rolls a displayed decimal from its current value to a target over time and formats each
        /// step into the attached text.
        /// </summary>
        public class NumberCounter
        {
            private decimal curNumber;
            private decimal fromNumber;
            private decimal toNumber;
            private Tweener tween;
            private float tweenValue;

            private TextLocalizer text;
            bool isUnitFormat;

            public void AttachUi(TextLocalizer text, bool isUnitFormat)
            {
                this.text = text;
                this.isUnitFormat = isUnitFormat;
            }

            public void SetImmediate(decimal number)
            {
                ClearTween();
                curNumber = fromNumber = toNumber = number;
                text.Text = GetNumberString(number);
            }

            public void Play(decimal newNumber, float duration)
            {
                // Repeated requests for the same target neither restart the tween nor change its
                // timing.
                if (newNumber == toNumber)
                {
                    return;
                }

                if (tween != null)
                {
                    // When a roll is already running, the new one lasts at least the time left on
                    // it, so frequent updates never speed the count up.
                    float remainTime = tween.Duration(true) - tween.Elapsed(true);
                    duration = Mathf.Max(remainTime, duration);
                }

                // Starting from the currently shown value, not the old target, avoids a visible
                // jump when a roll is interrupted.
                this.fromNumber = curNumber;
                this.toNumber = newNumber;
                this.tweenValue = 0;

                ClearTween();
                // The tween drives a 0-to-1 progress value linearly, and SetTweenValue maps it
                // onto the from–to range; on completion the handle is cleared.
                tween = DOTween.To(() => tweenValue, v => SetTweenValue(v), 1, duration).SetEase(Ease.Linear).OnComplete(() => tween = null);
            }

            private string GetNumberString(decimal number)
            {
                if (isUnitFormat)
                {
                    return StringHelper.NumberToUnitFormat(number);
                }
                else
                {
                    // Plain format drops the fraction without rounding, so 12.9 is shown as 12 and
                    // -12.9 as -13.
                    return decimal.Floor(number).ToString();
                }
            }

            void SetTweenValue(float v)
            {
                tweenValue = v;
                // Example: rolling from 100 to 300 at progress 0.25 shows 150.
                curNumber = fromNumber + (toNumber - fromNumber) * (decimal)Mathf.Clamp01(v);
                if (text != null) text.Text = GetNumberString(curNumber);
            }

            private void ClearTween()
            {
                if (tween != null)
                {
                    tween.Kill();
                    tween = null;
                }
            }
        }
    }
}
