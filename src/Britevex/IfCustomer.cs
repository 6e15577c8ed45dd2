/*
 * Shows one customer popup at a time and routes its button clicks back to the event, ad or refund
 * customer objects reached through G.MainContext. A coroutine polls every 0.1 seconds for
 * whichever of those customers has appeared, and swaps the on-screen popup when the chosen data
 * object changes. ShowCustomerUi instantiates a prefab for the category, wires its buttons and
 * animates it in; HideCustomerUi unwires it, fades it out and destroys it. activeCustomerData and
 * activeCustomerUi are the state shared by the poller, the click handlers and the bad-event layout
 * switching. A game data load stops the poller, and the end of the load restarts it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
    public class IfCustomer : Windler
    {
        /// <summary>
        /// Data of the popup now on screen, or null. UpdateCustomer compares it by reference to
        /// detect a new customer.
        /// </summary>
        private CustomerData activeCustomerData;
        /// <summary>
        /// Widgets of the popup now on screen, or null when none. It is cleared as soon as a hide
        /// starts, even though the old object lives until its fade ends.
        /// </summary>
        private CustomerUI activeCustomerUi;

        /// <summary>
        /// Handle of the running UpdateCustomer coroutine, kept so that a data load can stop it.
        /// </summary>
        private Coroutine updateCoroutine;

        protected override void Awake()
        {
            base.Awake();
        }

        private void OnEnable()
        {
            // Each registration here has a matching UnregisterHandler in OnDisable, so these
            // handlers are not called while the object is disabled.
            G.GameEventSystem.RegisterHandler(typeof(GeNoAvailableAd), OnGeNoAvailableAd);
            G.GameEventSystem.RegisterHandler(typeof(GeGameDataLoadStart), OnGeGameDataLoadStart);
            G.GameEventSystem.RegisterHandler(typeof(GeGameDataLoadFinished), OnGeGameDataLoadFinished);
        }

        private void Start()
        {
            // Polling begins here once. After that, only the game data load events below stop and
            // restart it.
            this.updateCoroutine = StartCoroutine(UpdateCustomer());
        }

        private void OnDisable()
        {
            G.GameEventSystem.UnregisterHandler(typeof(GeNoAvailableAd), OnGeNoAvailableAd);
            G.GameEventSystem.UnregisterHandler(typeof(GeGameDataLoadStart), OnGeGameDataLoadStart);
            G.GameEventSystem.UnregisterHandler(typeof(GeGameDataLoadFinished), OnGeGameDataLoadFinished);
        }

        private void OnGeNoAvailableAd(GameEvent arg)
        {
            // Switches a bad-event popup to Option2, the only layout without a video button. Other
            // categories ignore the call.
            this.UpdateBadEventOptionActive(isNoAvailableAd: true);
        }

        private void OnGeGameDataLoadStart(GameEvent arg)
        {
            // Polling pauses for the whole load. The null check covers a load that starts while
            // polling is already stopped.
            if(this.updateCoroutine != null)
            {
                StopCoroutine(this.updateCoroutine);
                this.updateCoroutine = null;
            }
        }

        private void OnGeGameDataLoadFinished(GameEvent arg)
        {
            // On the next tick, the restarted poller compares the freshly loaded customer data
            // with the popup still shown.
            this.updateCoroutine = StartCoroutine(UpdateCustomer());
        }

        private void OnClickBadEventSOSButton()
        {
            // Only a successful share dismisses the event customer. A failed share leaves the
            // popup as it is.
            System.Action<bool> isSuccessFacebookShare = isSuccess =>{
                if(isSuccess)
                    G.MainContext.GetEventCustomer().OnExit();
           };
            FacebookHelper.TryShare(SNSShareType.DebuffAvoid, isSuccessFacebookShare);
        }

        private void OnClickBadEventGemButton()
        {
            // With no event data there is nothing to price, so the click is ignored.
            var data = G.MainContext.GetEventCustomer().Data;
            if(data == null)
                return;

            // The price depends on the player's assets and on this event. ShowCustomerUi prints
            // the same calculation on every gem button.
            int gemCount = GameCalculator.CalcBadEventGemCount(G.MainContext.GetMyAsset(), data);
            if(G.MainContext.GetGem() < gemCount)
            {
                // When gems are short, only a dialog is shown and the customer stays.
                IfConfirmDialog.ShowConfirmDialog("#sb(Confirm)", "#sb(NotEnoughGem1)", "#sb(OK)");
            }
            else
            {
                // A successful deduction dismisses the event. If DecGem returns false, the
                // customer's OnAction runs with false instead.
                if(G.MainContext.DecGem(gemCount, reason: MoneyChangeReason.BadEventGem))
                    G.MainContext.GetEventCustomer().OnExit();
                else
                    G.MainContext.GetEventCustomer().OnAction(isShowVideoSuccess: false);
            }
        }

        private void OnClickBadEventVideoButton()
        {
            // A true result from the network check dialog ends the click before any button is
            // locked.
            if(IfNetworkCheckDialog.ShowNetworkCheckDialog())
                return;

            var data = G.MainContext.GetEventCustomer().Data;
            if(data == null)
                return;

            // Both video buttons are locked and their loading images start spinning. Option0 and
            // Option1 each carry one video button, and UpdateBadEventOptionActive shows only one
            // of those two layouts at a time.
            if(this.activeCustomerUi != null)
            {
                this.activeCustomerUi.Go.transform.Find("Option0/VideoButton").GetComponent<Button>().interactable = false;
                this.activeCustomerUi.Go.transform.Find("Option1/VideoButton").GetComponent<Button>().interactable = false;

                var loadingImage0 = this.activeCustomerUi.Go.transform.Find("Option0/VideoButton/LoadingImage");
                var loadingImage1 = this.activeCustomerUi.Go.transform.Find("Option1/VideoButton/LoadingImage");
                loadingImage0.gameObject.SetActive(true);
                loadingImage1.gameObject.SetActive(true);
                // Each spin is a relative -360 degree turn over one second, with linear easing and
                // looped forever (-1). It runs until the popup is destroyed.
                loadingImage0.DOLocalRotate(Vector3.forward * -360, 1, RotateMode.Fast).SetRelative(true).SetLoops(-1).SetEase(Ease.Linear);
                loadingImage1.DOLocalRotate(Vector3.forward * -360, 1, RotateMode.Fast).SetRelative(true).SetLoops(-1).SetEase(Ease.Linear);
            }

            // A buff event uses the DebuffReduce placement and calls OnAction with true on
            // success. Any other event uses DamageBreak and dismisses the customer. In both cases
            // a video that is not shown triggers nothing.
            if(data.IsBuff)
            {
                System.Action<bool> onShownVideo = new System.Action<bool>(isShownVideo =>
                {
                    if(isShownVideo)
                    {
                        G.MainContext.GetEventCustomer().OnAction(isShownVideo);
                        // The ad count for this placement rises only after a shown video.
                        G.MainContext.IncAdShownCount(PlacementType.DebuffReduce);
                    }
                });
                G.ExternalServiceManager.ShowPlacement(PlacementType.DebuffReduce, onShownVideo);
            }
            else
            {
                System.Action<bool> onShownVideo = new System.Action<bool>(isShownVideo =>
                {
                    if(isShownVideo)
                    {
                        G.MainContext.GetEventCustomer().OnExit();
                        G.MainContext.IncAdShownCount(PlacementType.DamageBreak);
                    }
                });
                G.ExternalServiceManager.ShowPlacement(PlacementType.DamageBreak, onShownVideo);
            }
        }

        /// <summary>
        /// Accepting runs OnAction with false, the same path as the plain confirm on a good event.
        /// </summary>
        private void OnClickBadEventAcceptButton()
        {
            G.MainContext.GetEventCustomer().OnAction(isShowVideoSuccess: false);
        }

        private void OnClickGoodEventConfirmButton()
        {
            G.MainContext.GetEventCustomer().OnAction(isShowVideoSuccess: false);
        }

        private void OnClickGoodEventAdBonusButton()
        {
            if(IfNetworkCheckDialog.ShowNetworkCheckDialog())
                return;

            // This mirrors the video handler: the bonus button is locked and its loading image
            // spins until the popup goes away.
            if(this.activeCustomerUi != null)
            {
                this.activeCustomerUi.Go.transform.Find("AdBonusButton").GetComponent<Button>().interactable = false;
                var loadingImage = this.activeCustomerUi.Go.transform.Find("AdBonusButton/LoadingImage");
                loadingImage.gameObject.SetActive(true);
                loadingImage.DOLocalRotate(Vector3.forward * -360, 1, RotateMode.Fast).SetRelative(true).SetLoops(-1).SetEase(Ease.Linear);
            }

            System.Action<bool> onShownVideo = new System.Action<bool>(isShownVideo =>
            {
                if(isShownVideo)
                {
                    G.MainContext.GetEventCustomer().OnAction(isShownVideo);
                    G.MainContext.IncAdShownCount(PlacementType.LuckyVideo);
                }
            });
            G.ExternalServiceManager.ShowPlacement(PlacementType.LuckyVideo, onShownVideo);
        }

        private void OnClickAdNoButton()
        {
            // Declining dismisses the ad customer without showing any video.
            G.MainContext.GetAdCustomer().OnExit();
        }

        private void OnClickAdYesButton()
        {
            if(IfNetworkCheckDialog.ShowNetworkCheckDialog())
                return;

            // The popup's single Yes button is locked and shows a spinner while the placement
            // runs.
            if(this.activeCustomerUi != null)
            {
                this.activeCustomerUi.Go.transform.Find("YesButton").GetComponent<Button>().interactable = false;
                var loadingImage = this.activeCustomerUi.Go.transform.Find("YesButton/LoadingImage");
                loadingImage.gameObject.SetActive(true);
                loadingImage.DOLocalRotate(Vector3.forward * -360, 1, RotateMode.Fast).SetRelative(true).SetLoops(-1).SetEase(Ease.Linear);
            }

            System.Action<bool> onShownVideo = new System.Action<bool>(isShownVideo =>
            {
                if(isShownVideo)
                {
                    G.MainContext.GetAdCustomer().OnAction(isShownVideo);
                    G.MainContext.IncAdShownCount(PlacementType.LuckyVideo);
                }
            });
            G.ExternalServiceManager.ShowPlacement(PlacementType.LuckyVideo, onShownVideo);
        }

        private void OnClickRefundNoButton()
        {
            G.MainContext.GetRefundCustomer().OnExit();
        }

        private void OnClickRefundYesButton()
        {
            if(IfNetworkCheckDialog.ShowNetworkCheckDialog())
                return;

            if(this.activeCustomerUi != null)
            {
                this.activeCustomerUi.Go.transform.Find("YesButton").GetComponent<Button>().interactable = false;
                var loadingImage = this.activeCustomerUi.Go.transform.Find("YesButton/LoadingImage");
                loadingImage.gameObject.SetActive(true);
                loadingImage.DOLocalRotate(Vector3.forward * -360, 1, RotateMode.Fast).SetRelative(true).SetLoops(-1).SetEase(Ease.Linear);
            }

            // Success is counted under LuckyVideo, the same placement that the ad customer and the
            // good-event bonus use.
            System.Action<bool> onShownVideo = new System.Action<bool>(isShownVideo =>
            {
                if(isShownVideo)
                {
                    G.MainContext.GetRefundCustomer().OnAction(false);
                    G.MainContext.IncAdShownCount(PlacementType.LuckyVideo);
                }
            });
            G.ExternalServiceManager.ShowPlacement(PlacementType.LuckyVideo, onShownVideo);
        }
        
        /// <summary>
        /// Instantiates the prefab named after the category under this transform and binds its
        /// buttons. It returns null for None and Cleaner, or when instantiation fails. For example,
        /// a Refund customer loads Prefab/Ui/Customer/Refund.
        /// </summary>
        private CustomerUI CreateCustomerUi(CustomerData data)
        {
            if(data.Category == CustomerCategory.T.None || data.Category == CustomerCategory.T.Cleaner)
                return null;

            var assetPath = $"Prefab/Ui/Customer/{data.Category.ToString()}";
            var go = G.ResourceManager.Instantiate(assetPath, transform);
            if(go == null)
                return null;

            // Every prefab must contain the Frame, icon, name, message and description children at
            // these paths. Otherwise Find returns null and the GetComponent call on it throws.
            var customerUi = new CustomerUI
            {
                Go = go,

                Frame = go.transform.Find("Frame"),
                IconImage = go.transform.Find("Frame/IconFrame/Icon").GetComponent<Image>(),
                NameText = go.transform.Find("Frame/NameText").GetComponent<TextLocalizer>(),
                MessageText = go.transform.Find("Frame/MessageBalloon/Text").GetComponent<TextLocalizer>(),
                DescText = go.transform.Find("Frame/DescBalloon/Text").GetComponent<TextLocalizer>(),

                Category = data.Category,
                AdButtonList = new List<Button>(),
            };

            switch(data.Category)
            {
                case CustomerCategory.T.GoodEvent:
                    go.transform.Find("ConfirmButton").GetComponent<Button>().onClick.AddListener(OnClickGoodEventConfirmButton);

                    var adBonusButton = go.transform.Find("AdBonusButton").GetComponent<Button>();
                    // The ad bonus button appears only when the field checked for the type is
                    // above zero. Any other type hides the button, and its text in ShowCustomerUi
                    // stays empty.
                    if((data.Type == CustomerType.Buff && data.F1 > 0) || 
                       (data.Type == CustomerType.MoneyVariation && data.F1 > 0) ||
                       (data.Type == CustomerType.Gem && data.I1 > 0))
                    {
                        adBonusButton.gameObject.SetActive(true);
                        adBonusButton.onClick.AddListener(OnClickGoodEventAdBonusButton);
                    }
                    else
                    {
                        adBonusButton.gameObject.SetActive(false);
                    }
                    break;

                case CustomerCategory.T.BadEvent:
                    // Each of the three bad-event layouts gets its own listeners. Buttons of the
                    // same kind share one handler across layouts.
                    go.transform.Find("Option0/SOSButton").GetComponent<Button>().onClick.AddListener(OnClickBadEventSOSButton);
                    go.transform.Find("Option0/GemButton").GetComponent<Button>().onClick.AddListener(OnClickBadEventGemButton);
                    go.transform.Find("Option0/VideoButton").GetComponent<Button>().onClick.AddListener(OnClickBadEventVideoButton);
                    go.transform.Find("Option1/VideoButton").GetComponent<Button>().onClick.AddListener(OnClickBadEventVideoButton);
                    go.transform.Find("Option1/GemButton").GetComponent<Button>().onClick.AddListener(OnClickBadEventGemButton);
                    go.transform.Find("Option1/AcceptButton").GetComponent<Button>().onClick.AddListener(OnClickBadEventAcceptButton);
                    go.transform.Find("Option2/SOSButton").GetComponent<Button>().onClick.AddListener(OnClickBadEventSOSButton);
                    go.transform.Find("Option2/GemButton").GetComponent<Button>().onClick.AddListener(OnClickBadEventGemButton);
                    go.transform.Find("Option2/AcceptButton").GetComponent<Button>().onClick.AddListener(OnClickBadEventAcceptButton);

                    // Only the video buttons are collected into AdButtonList.
                    customerUi.AdButtonList.Add(go.transform.Find("Option0/VideoButton").GetComponent<Button>());
                    customerUi.AdButtonList.Add(go.transform.Find("Option1/VideoButton").GetComponent<Button>());
                    break;

                case CustomerCategory.T.Ad:
                    go.transform.Find("NoButton").GetComponent<Button>().onClick.AddListener(OnClickAdNoButton);
                    go.transform.Find("YesButton").GetComponent<Button>().onClick.AddListener(OnClickAdYesButton);

                    customerUi.AdButtonList.Add(go.transform.Find("YesButton").GetComponent<Button>());
                    break;

                case CustomerCategory.T.Refund:
                    go.transform.Find("NoButton").GetComponent<Button>().onClick.AddListener(OnClickRefundNoButton);
                    go.transform.Find("YesButton").GetComponent<Button>().onClick.AddListener(OnClickRefundYesButton);

                    customerUi.AdButtonList.Add(go.transform.Find("YesButton").GetComponent<Button>());
                    break;
            }

            return customerUi;
        }

        /// <summary>
        /// Builds and fills the popup, records it as active, then plays the show animation. It
        /// returns early, with nothing recorded, when CreateCustomerUi returns null.
        /// </summary>
        private void ShowCustomerUi(CustomerData data)
        {
            var customerUi = this.CreateCustomerUi(data);
            if(customerUi == null)
                return;

            customerUi.NameText.Text = $"#sb({data.Name})";
            customerUi.IconImage.sprite = G.ResourceManager.LoadSprite(data.IconPath);
            customerUi.MessageText.Text = data.Message;
            customerUi.DescText.Text = data.TranslatedDesc;
            
            // The popup is recorded before the category setup because UpdateBadEventOptionActive
            // reads activeCustomerUi and returns early while it is null.
            this.activeCustomerData = data;
            this.activeCustomerUi = customerUi;

            switch(data.Category)
            {
                case CustomerCategory.T.GoodEvent:
                    string buttonText = string.Empty;
                    if(data.Type == CustomerType.MoneyVariation)
                    {
                        // The value is multiplied by 100 and rounded: 0.254 shows as +25%, or as
                        // 25%+ when the language is Arabic.
                        buttonText = 
                            string.Format(G.MainContext.Language == Language.Arabic ? "%{0}+" : "+{0}%", 
                                Mathf.RoundToInt(data.F1 * 100));
                    }
                    else if(data.Type == CustomerType.Buff)
                    {
                        buttonText = $"+{G.StringBag.TranslateFormat("#sb(TimeH_d)", data.F1)}";
                    }
                    else if(data.Type == CustomerType.Gem)
                    {
                        buttonText = $"+{data.I1}{G.StringBag.Translate("#sb(Each)")}";
                    }
                    customerUi.Go.transform.Find("AdBonusButton/Text").GetComponent<TextLocalizer>().Text = buttonText;
                    break;

                case CustomerCategory.T.BadEvent:
                    int gemCount = GameCalculator.CalcBadEventGemCount(G.MainContext.GetMyAsset(), data);

                    // Bad events that are not buffs show the Free label on their video buttons.
                    string buffDurationText = "#sb(Free)";
                    if(data.IsBuff)
                    {
                        var buffData = BuffData.Table.Get(data.I0);
                        // The calculated buff time is treated as seconds, converted to ticks and
                        // negated before formatting. For example, 3600 becomes a TimeSpan of minus
                        // one hour.
                        var durationTimeSpan = new TimeSpan(GameCalculator.CalcAutoElapsedBuffTime(buffData.Duration) * TimeSpan.TicksPerSecond).Negate();
                        buffDurationText = StringHelper.TimeSpanToString(durationTimeSpan);
                    }

                    var option0 = customerUi.Go.transform.Find("Option0").gameObject;
                    var option1 = customerUi.Go.transform.Find("Option1").gameObject;
                    var option2 = customerUi.Go.transform.Find("Option2").gameObject;

                    option0.transform.Find("VideoButton/Text").GetComponent<TextLocalizer>().Text = buffDurationText;
                    option1.transform.Find("VideoButton/Text").GetComponent<TextLocalizer>().Text = buffDurationText;
                    option0.transform.Find("GemButton/Text").GetComponent<TextLocalizer>().Text = gemCount.ToString();
                    option1.transform.Find("GemButton/Text").GetComponent<TextLocalizer>().Text = gemCount.ToString();
                    option2.transform.Find("GemButton/Text").GetComponent<TextLocalizer>().Text = gemCount.ToString();

                    // Decides which of the three option layouts is visible, now that the popup is
                    // registered as active.
                    this.UpdateBadEventOptionActive();
                    break;

                case CustomerCategory.T.Refund:
                    MoneyBox refundMoney = new MoneyBox(G.MainContext.GetRefundMoney());
                    // Replaces the raw Message and Desc set above with versions formatted with the
                    // refund amount.
                    customerUi.MessageText.Text = G.StringBag.TranslateFormat(data.Message, refundMoney.GetValueToString());
                    customerUi.DescText.Text = G.StringBag.TranslateFormat(data.Desc, refundMoney.GetValueToString());
                    break;
            }

            // Kills any tween still targeting this transform. The new sequence takes the same
            // target, so a later hide can kill it in turn.
            DOTween.Kill(customerUi.Go.transform);
            var sequence = DOTween.Sequence().SetTarget(customerUi.Go.transform);
            sequence.Insert(0, TweenHelper.PlayShow(customerUi.Frame));
            Transform cutsomerIconSizeController = customerUi.IconImage.transform.parent;
            // The icon holder's scale is reset so that the punch always starts from normal size.
            cutsomerIconSizeController.localScale = Vector3.one;
            // At 0.15 seconds the icon punches 0.3 larger over one second, with 5 vibrations and
            // 0.8 elasticity.
            sequence.Insert(0.15f, cutsomerIconSizeController.DOPunchScale(Vector3.one * 0.3f, 1, 5, 0.8f));
            // Each direct child holding a Button, active or not, starts its show tween 0.2 seconds
            // after the previous one. Three buttons start at 0.2, 0.4 and 0.6 seconds.
            int childAnimCount = 0;
            foreach(Transform child in customerUi.Go.transform)
            {
                if(child.GetComponent<Button>() != null)
                    sequence.Insert(++childAnimCount * 0.2f, TweenHelper.PlayShow(child));
            }
        }


        /// <summary>
        /// Starts the hide animation for the active popup and clears both active fields at once.
        /// The object itself is destroyed only when the sequence completes.
        /// </summary>
        private void HideCustomerUi()
        {
            var customerUi = this.activeCustomerUi;
            if(customerUi != null)
            {

                // Stops a show sequence that is still running, since both sequences target this
                // transform.
                DOTween.Kill(customerUi.Go.transform);
                var sequence = DOTween.Sequence().SetTarget(customerUi.Go.transform);
                sequence.Append(TweenHelper.PlayHide(customerUi.Frame));
                foreach(Transform child in customerUi.Go.transform)
                {
                    var button = child.GetComponent<Button>();
                    // Only buttons active in the hierarchy lose their listeners and animate out,
                    // so clicks during the fade cannot reach the handlers.
                    if(button != null && button.gameObject.activeInHierarchy)
                    {
                        button.onClick.RemoveAllListeners();
                        sequence.Join(TweenHelper.PlayHide(button.transform));
                    }
                }
                // The closure holds the local customerUi, so clearing the fields just below does
                // not change which object gets destroyed.
                sequence.OnComplete(() =>
                {
                    customerUi.Go.SetActive(false);
                    Destroy(customerUi.Go);
                });

                this.activeCustomerData = null;
                this.activeCustomerUi = null;
            }
        }

        /// <summary>
        /// Picks the event customer first, then the ad customer, then the refund customer, and uses
        /// null when none has appeared. The check repeats every 0.1 seconds for as long as the
        /// coroutine runs.
        /// </summary>
        private IEnumerator UpdateCustomer()
        {
            while(true)
            {
                var data = (CustomerData)null;
                if(G.MainContext.GetEventCustomer().IsAppear)
                    data = G.MainContext.GetEventCustomer().Data;
                else if(G.MainContext.GetAdCustomer().IsAppear)
                    data = G.MainContext.GetAdCustomer().Data;
                else if(G.MainContext.GetRefundCustomer().IsAppear)
                    data = G.MainContext.GetRefundCustomer().Data;
                
                // The comparison is by reference: the same data object keeps the popup, and a
                // different one replaces it. Going from none to some shows the popup with its
                // sound after HideModalAll. Going from some to none hides it. Going from one
                // customer to another hides, then shows with sound.
                if(this.activeCustomerData != data)
                {
                    if(this.activeCustomerData == null && data != null)
                    {
                        G.UiManager.HideModalAll(Windler.Find<IfAchievementDialog>());
                        this.ShowCustomerUi(data);
                        G.MainContext.PlayCustomerSound(data.SoundName, data.SoundCount);
                    }
                    else if(data == null)
                    {
                        this.HideCustomerUi();
                    }
                    else
                    {
                        this.HideCustomerUi();
                        this.ShowCustomerUi(data);
                        G.MainContext.PlayCustomerSound(data.SoundName, data.SoundCount);
                    }
                }
                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// Chooses among the three bad-event layouts. It does nothing unless a bad-event popup is
        /// active.
        /// </summary>
        private void UpdateBadEventOptionActive(bool isNoAvailableAd = false)
        {
            if(this.activeCustomerUi == null || this.activeCustomerUi.Category != CustomerCategory.T.BadEvent)
                return;

            // With no ad available, only Option2 is shown, the layout with SOS, gem and accept.
            if(isNoAvailableAd)
            {
                this.activeCustomerUi.Go.transform.Find("Option0").gameObject.SetActive(false);
                this.activeCustomerUi.Go.transform.Find("Option1").gameObject.SetActive(false);
                this.activeCustomerUi.Go.transform.Find("Option2").gameObject.SetActive(true);
            }
            else
            {
                // Option1 (video, gem, accept) is shown when ready money is at least 100000 or
                // AvailableInternet returns false. Otherwise Option0 (SOS, gem, video) is shown.
                // For example, 99999 with AvailableInternet true gives Option0.
                bool isEnable = G.MainContext.GetReadyMoney() >= 100000 || !G.Ac.AvailableInternet();
                this.activeCustomerUi.Go.transform.Find("Option0").gameObject.SetActive(!isEnable);
                this.activeCustomerUi.Go.transform.Find("Option1").gameObject.SetActive(isEnable);
                this.activeCustomerUi.Go.transform.Find("Option2").gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Holds references into one instantiated customer prefab. It is used while that popup is
        /// active and kept by the hide closure until the fade ends.
        /// </summary>
        private class CustomerUI
        {
            public GameObject Go;
            public Transform Frame;
            public Image IconImage;
            public TextLocalizer NameText;
            public TextLocalizer MessageText;
            public TextLocalizer DescText;

            public CustomerCategory.T Category;
            public List<Button> AdButtonList;
        }
    }
}
