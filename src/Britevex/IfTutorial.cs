/*
 * Runs a step-by-step tutorial overlay. After game data loads and the game has started, a
 * coroutine reads MainContext.TutorialIndex, runs the matching step coroutine, and repeats every
 * 0.2 seconds until MainContext.IsTutorial turns false. Each step places a guide group (finger,
 * swipe arrow, message box) over a scene object found by hierarchy path, switches named block
 * objects on or off, and polls game state each frame until its goal is met. A step advances with
 * IncTutorialIndex, goes back with DecTutorialIndex when a precondition has been undone, or
 * returns with the index unchanged so the same step runs again. An open IfExitDialog interrupts a
 * step the same way, and the data-load-start event stops everything at once.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Britevex
{
    /// <summary>
    /// All step logic runs as coroutines started on this component, so the StopAllCoroutines call
    /// on data-load start ends the dispatcher and any nested step together.
    /// </summary>
    public class IfTutorial : Windler
    {
        /// <summary>
        /// Chooses which message-box background SetMessageBox turns on; after each call exactly one
        /// of NormalBg and WarningBg is active.
        /// </summary>
        private enum MessageBoxColorType
        {
            Normal,
            Warning,
        }

        /// <summary>
        /// Finger animation chosen in SetFinger. None still resets the finger's pose and colour but
        /// starts no tween, so the finger sits still at its offset.
        /// </summary>
        private enum FingerTweenType
        {
            None,
            Click,
            Tap,
            SwipeRightToLeft,
            SwipeLeftToRight,
        }


        /// <summary>
        /// Equals the number of step cases in CheckTutorial, which are indexes 0 to 19. Index 20,
        /// reached after UseGem advances, matches no case.
        /// </summary>
        public static int TutorialMaxStep = 20;

        /// <summary>
        /// Matches the CheckTutorial case index that runs Management.
        /// </summary>
        public static int TutorialManagementStep = 17;

        /// <summary>
        /// Matches the CheckTutorial case index that runs UseGem, the last step.
        /// </summary>
        public static int TutorialUseGemStep = 19;



        #region Field and Property
        /// <summary>
        /// Parent of the finger, swipe arrow and message box. Show moves it and scales it in; Hide
        /// scales it out and deactivates it. The block objects are found under Block, outside Root,
        /// so hiding the guide leaves them in whatever state SetBlockActive and the single block
        /// toggles last set.
        /// </summary>
        private RectTransform root;

        /// <summary>
        /// Driven by SetFinger. Its looping sequences use the image as tween target, so DOKill on
        /// the image stops whichever loop is running.
        /// </summary>
        private Image fingerImage;
        private Image swipeArrowImage;

        /// <summary>
        /// Resized to fit its text on every SetMessageBox call; HideMessageBox only deactivates it.
        /// </summary>
        private RectTransform messageBox;
        private GameObject normalBg;
        private GameObject warningBg;
        /// <summary>
        /// Receives the message key through its Text property, while SetMessageBox reads the Text
        /// component on the same object for font size, alignment and preferred size.
        /// </summary>
        private TextLocalizer messageText;


        /// <summary>
        /// Switched together by SetBlockActive. Steps that end on any pointer release turn all five
        /// on; steps that wait for one particular control leave one or more of Right, Bottom and
        /// Center off and may add one of the single blocks below.
        /// </summary>
        private GameObject blockLeft;
        private GameObject blockRight;
        private GameObject blockTop;
        private GameObject blockBottom;
        private GameObject blockCenter;

        /// <summary>
        /// Turned on only while Management waits for the management dialog to open.
        /// </summary>
        private GameObject blockRightMenuTop;

        /// <summary>
        /// Turned on only while BuyFarmland highlights the buy button inside the new-farmland
        /// dialog.
        /// </summary>
        private GameObject blockDialogClose;

        /// <summary>
        /// Turned on during SellAll, which highlights the sell-all button rather than the sell-each
        /// one.
        /// </summary>
        private GameObject blockSellEach;

        /// <summary>
        /// Turned on during SellEach, which highlights the sell-each button rather than the
        /// sell-all one.
        /// </summary>
        private GameObject blockSellAll;

        /// <summary>
        /// Turned on during Upgrade while the upgrade button is highlighted.
        /// </summary>
        private GameObject blockSellFarmland;

        /// <summary>
        /// One-shot flag that code outside this class can set to end a click-to-continue step.
        /// IsPassStep reads it and clears it.
        /// </summary>
        public bool IsPassCurrentStep { get; set; }
        #endregion


        #region Private Method
        /// <summary>
        /// Resolves every child reference once by fixed path. Each of these children must exist,
        /// because a failed Find returns null and the GetComponent or gameObject access on it
        /// throws.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            this.root = transform.Find("Root").GetComponent<RectTransform>();
            this.fingerImage = transform.Find("Root/Finger").GetComponent<Image>();
            this.swipeArrowImage = transform.Find("Root/SwipeArrow").GetComponent<Image>();

            this.messageBox = transform.Find("Root/MessageBox").GetComponent<RectTransform>();
            this.normalBg = transform.Find("Root/MessageBox/NormalBg").gameObject;
            this.warningBg = transform.Find("Root/MessageBox/WarningBg").gameObject;
            this.messageText = transform.Find("Root/MessageBox/Text").GetComponent<TextLocalizer>();

            this.blockLeft = transform.Find("Block/Left").gameObject;
            this.blockRight = transform.Find("Block/Right").gameObject;
            this.blockTop = transform.Find("Block/Top").gameObject;
            this.blockBottom = transform.Find("Block/Bottom").gameObject;
            this.blockCenter = transform.Find("Block/Center").gameObject;

            this.blockRightMenuTop = transform.Find("Block/RightMenuTop").gameObject;

            this.blockDialogClose = transform.Find("Block/DialogClose").gameObject;

            this.blockSellEach = transform.Find("Block/SellEach").gameObject;

            this.blockSellAll = transform.Find("Block/SellAll").gameObject;

            this.blockSellFarmland = transform.Find("Block/SellFarmland").gameObject;
        }
        /// <summary>
        /// Handlers are added here and removed in OnDisable with the same methods, so a disabled
        /// tutorial does not react to data loads.
        /// </summary>
        private void OnEnable()
        {
            G.GameEventSystem.RegisterHandler(typeof(GeGameDataLoadStart), OnGeGameDataLoadStart);
            G.GameEventSystem.RegisterHandler(typeof(GeGameDataLoadFinished), OnGeGameDataLoadFinished);
        }
        private void OnDisable()
        {
            G.GameEventSystem.UnregisterHandler(typeof(GeGameDataLoadStart), OnGeGameDataLoadStart);
            G.GameEventSystem.UnregisterHandler(typeof(GeGameDataLoadFinished), OnGeGameDataLoadFinished);
        }

        /// <summary>
        /// A new data load cancels the running step and the dispatcher, and hides the guide without
        /// animation so that no scale tween outlives the cancelled step.
        /// </summary>
        private void OnGeGameDataLoadStart(GameEvent arg)
        {
            this.StopAllCoroutines();
            this.Hide(false);
        }

        /// <summary>
        /// Starts the dispatcher only in tutorial mode; otherwise Exit hides the guide and clears
        /// the five blocks. The preceding load-start event already stopped any earlier
        /// CheckTutorial, so only one runs after each load.
        /// </summary>
        private void OnGeGameDataLoadFinished(GameEvent arg)
        {
            if (G.MainContext.IsTutorial == false)
            {
                this.Exit();
                return;
            }
            StartCoroutine(this.CheckTutorial());
        }

        /// <summary>
        /// Main loop of the tutorial. It waits for IsGameStarted plus half a second, then
        /// dispatches on TutorialIndex and awaits the step coroutine to its end, so only one step
        /// runs at a time. Every step returns having incremented, decremented or kept the index,
        /// and after a 0.2-second pause the loop reads the index again; retries and step-backs need
        /// no other bookkeeping.
        /// </summary>
        private IEnumerator CheckTutorial()
        {
            yield return new WaitUntil(() => G.MainContext.IsGameStarted);
            yield return new WaitForSeconds(0.5f);

            while (true)
            {
                // Checked once per round, so switching IsTutorial off ends the loop after the
                // current step returns.
                if (G.MainContext.IsTutorial == false)
                {
                    this.Exit();
                    break;
                }

                // Example: a step that cannot find its target returns without touching the index,
                // so the same case runs again 0.2 seconds later; a step that calls
                // DecTutorialIndex from 15 makes case 14 run next.
                switch (G.MainContext.TutorialIndex)
                {
                    case 0:
                        yield return StartCoroutine(this.EmptyFarmland());
                        break;
                    case 1:
                        yield return StartCoroutine(this.BuyFarmland());
                        break;
                    case 2:
                        yield return StartCoroutine(this.FirstBuild());
                        break;
                    case 3:
                        yield return StartCoroutine(this.FirstWork());
                        break;
                    case 4:
                        yield return StartCoroutine(this.FirstProduct());
                        break;
                    case 5:
                        yield return StartCoroutine(this.ProductSpoil());
                        break;
                    case 6:
                        yield return StartCoroutine(this.ProductPrice());
                        break;
                    case 7:
                        yield return StartCoroutine(this.SellEach());
                        break;
                    case 8:
                        yield return StartCoroutine(this.ReadyMoney());
                        break;
                    case 9:
                        yield return StartCoroutine(this.MyAsset());
                        break;
                    case 10:
                        yield return StartCoroutine(this.CustomerAppearTime());
                        break;
                    case 11:
                        yield return StartCoroutine(this.CustomerDisappearTime());
                        break;
                    case 12:
                        yield return StartCoroutine(this.CustomerPrice());
                        break;
                    case 13:
                        yield return StartCoroutine(this.SellAll());
                        break;
                    case 14:
                        yield return StartCoroutine(this.LeftMove());
                        break;
                    case 15:
                        yield return StartCoroutine(this.LockFarmland());
                        break;
                    case 16:
                        yield return StartCoroutine(this.RightMove());
                        break;
                    case 17:
                        yield return StartCoroutine(this.Management());
                        break;
                    case 18:
                        yield return StartCoroutine(this.Upgrade());
                        break;
                    case 19:
                        yield return StartCoroutine(this.UseGem());
                        break;
                    // Indexes outside 0 to 19, such as 20 after UseGem, run nothing; the loop only
                    // waits and checks IsTutorial again.
                    default:
                        break;
                }

                // Pause between rounds, which also limits a step that keeps returning unchanged to
                // about five attempts per second.
                yield return new WaitForSeconds(0.2f);
            }
        }


        /// <summary>
        /// Places the guide root at the target's world position plus the offset, 80 units lower
        /// still, and pops it in from zero scale over 0.5 seconds with an overshoot ease. Example:
        /// a target at (500, 300, 0) with offset (10, 0, 0) puts the root at (510, 220, 0).
        /// </summary>
        private void Show(Transform target, Vector3 offset)
        {
            // Completing earlier tweens here runs a pending Hide callback, which deactivates the
            // root, before the next line reactivates it. In the opposite order that callback could
            // switch off the guide that is being shown.
            this.root.DOKill(true);
            this.root.gameObject.SetActive(true);
            this.root.position = target.position + offset + new Vector3(0, -80, 0);
            this.root.localScale = Vector3.zero;
            this.root.DOScale(1f, 0.5f).SetEase(Ease.OutBack);
        }

        /// <summary>
        /// Stops the finger loop and either scales the root to zero over 0.2 seconds and then
        /// deactivates it, or deactivates it at once. The message box and swipe arrow keep their
        /// own active state inside the hidden root.
        /// </summary>
        private void Hide(bool isAnimation = true)
        {
            // Completing a running Show first means the scale-out always starts from full size.
            this.root.DOKill(true);
            this.fingerImage.DOKill();
            if (isAnimation)
            {
                this.root.DOScale(0, 0.2f).SetEase(Ease.InSine).OnComplete(() =>
                {
                    this.root.gameObject.SetActive(false);
                });
            }
            else
            {
                this.root.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Used when tutorial mode is off: animated hide, then the five edge and centre blocks
        /// switched off.
        /// </summary>
        private void Exit()
        {
            this.Hide();
            this.SetBlockActive(false, false, false, false, false);
        }

        /// <summary>
        /// Resets the finger to a known pose and then starts at most one looping sequence targeted
        /// at the image. Position defaults to 20 units right of the root's origin, and
        /// rotateVertical turns the finger 180 degrees about Z. The swipe types overwrite the
        /// position, scale and alpha with their own starting values.
        /// </summary>
        private void SetFinger(FingerTweenType type, Vector3? offset = null, bool rotateVertical = false)
        {
            // Removes the previous loop before the pose is reset, so two sequences never move the
            // finger at the same time.
            this.fingerImage.DOKill(true);

            this.fingerImage.transform.localPosition = offset != null ? offset.Value : Vector3.zero + Vector3.right * 20f;
            this.fingerImage.transform.localRotation = Quaternion.AngleAxis(rotateVertical ? 180 : 0, Vector3.forward);
            this.fingerImage.transform.localScale = Vector3.one;
            this.fingerImage.color = Color.white;

            switch (type)
            {
                // Double press: a 1-second pause, 10 units up and back in 0.4 seconds, a
                // 0.1-second gap, then the same press again, a 1.9-second cycle. The relative
                // moves cancel out, so repeating does not drift the finger.
                case FingerTweenType.Click:
                    DOTween.Sequence().SetTarget(this.fingerImage).
                       SetLoops(-1).
                       AppendInterval(1.0f).
                       Append(this.fingerImage.transform.DOLocalMoveY(10.0f, 0.2f).SetRelative()).
                       Append(this.fingerImage.transform.DOLocalMoveY(-10.0f, 0.2f).SetRelative()).
                       AppendInterval(0.1f).
                       Append(this.fingerImage.transform.DOLocalMoveY(10.0f, 0.2f).SetRelative()).
                       Append(this.fingerImage.transform.DOLocalMoveY(-10.0f, 0.2f).SetRelative());
                    break;
                // Steady bob of 10 units up and back, 0.6 seconds per cycle, with no pause.
                case FingerTweenType.Tap:
                    DOTween.Sequence().SetTarget(this.fingerImage).
                        SetLoops(-1).
                        Append(this.fingerImage.transform.DOLocalMoveY(10.0f, 0.3f).SetRelative()).
                        Append(this.fingerImage.transform.DOLocalMoveY(-10.0f, 0.3f).SetRelative());
                    break;
                // Starts at x = 200, doubled in size and transparent. After 0.3 seconds it shrinks
                // to 1 while fading in, slides 400 left to x = -200 in 0.5 seconds, grows and
                // fades out, pauses, then jumps 400 right with zero duration back to x = 200. One
                // cycle takes 1.7 seconds.
                case FingerTweenType.SwipeRightToLeft:
                    this.fingerImage.transform.localPosition = new Vector3(200, 0, 0);
                    this.fingerImage.transform.localScale = Vector3.one * 2;
                    this.fingerImage.color = new Color(1, 1, 1, 0);

                    DOTween.Sequence().SetTarget(this.fingerImage).
                        SetLoops(-1).
                        AppendInterval(0.3f).
                        Append(this.fingerImage.transform.DOScale(1, 0.3f)).
                        Join(DOTween.ToAlpha(() => this.fingerImage.color, c => this.fingerImage.color = c, 1, 0.3f)).
                        Append(this.fingerImage.transform.DOLocalMoveX(-400, 0.5f).SetRelative()).
                        Append(this.fingerImage.transform.DOScale(2, 0.3f)).
                        Join(DOTween.ToAlpha(() => this.fingerImage.color, c => this.fingerImage.color = c, 0, 0.3f)).
                        AppendInterval(0.3f).
                        Append(this.fingerImage.transform.DOLocalMoveX(400, 0).SetRelative());
                    break;
                // Mirror of the right-to-left swipe: starts at x = -200, slides 400 right to x =
                // 200, and jumps back unseen.
                case FingerTweenType.SwipeLeftToRight:
                    this.fingerImage.transform.localPosition = new Vector3(-200, 0, 0);
                    this.fingerImage.transform.localScale = Vector3.one * 2;
                    this.fingerImage.color = new Color(1, 1, 1, 0);

                    DOTween.Sequence().SetTarget(this.fingerImage).
                        SetLoops(-1).
                        AppendInterval(0.3f).
                        Append(this.fingerImage.transform.DOScale(1, 0.3f)).
                        Join(DOTween.ToAlpha(() => this.fingerImage.color, c => this.fingerImage.color = c, 1, 0.3f)).
                        Append(this.fingerImage.transform.DOLocalMoveX(400, 0.5f).SetRelative()).
                        Append(this.fingerImage.transform.DOScale(2, 0.3f)).
                        Join(DOTween.ToAlpha(() => this.fingerImage.color, c => this.fingerImage.color = c, 0, 0.3f)).
                        AppendInterval(0.3f).
                        Append(this.fingerImage.transform.DOLocalMoveX(-400, 0).SetRelative());
                    break;
            }
        }

        /// <summary>
        /// Places the arrow and fades it in or out over 0.2 seconds. isRight leaves it unrotated,
        /// false turns it 180 degrees about Z, and a null offset puts it at the root's origin.
        /// </summary>
        private void SetSwipeArrow(bool isShow, Vector3? offset, bool isRight)
        {
            // Stops an earlier hide sequence whose final callback would otherwise deactivate an
            // arrow that has just been shown again.
            this.swipeArrowImage.DOKill();

            this.swipeArrowImage.transform.localPosition = offset != null ? offset.Value : Vector3.zero;
            this.swipeArrowImage.transform.localRotation = Quaternion.AngleAxis(isRight ? 0 : 180, Vector3.forward);


            if (isShow)
            {
                this.swipeArrowImage.gameObject.SetActive(true);
                this.swipeArrowImage.color = new Color(1, 1, 1, 0);
                DOTween.ToAlpha(() => this.swipeArrowImage.color, c => this.swipeArrowImage.color = c, 1, 0.2f);
            }
            else
            {
                // Targeted at the image so the DOKill above can cancel it; the arrow is
                // deactivated only after its alpha reaches zero.
                DOTween.Sequence().SetTarget(this.swipeArrowImage).
                    Append(DOTween.ToAlpha(() => this.swipeArrowImage.color, c => this.swipeArrowImage.color = c, 0, 0.2f)).
                    AppendCallback(() =>
                    {
                        this.swipeArrowImage.gameObject.SetActive(false);
                    });
            }
        }

        /// <summary>
        /// Turns on the matching background, applies font size and alignment, assigns the text,
        /// then fits the box to the text. Width is the preferred width plus 120, capped at 700;
        /// height is the preferred height plus 40. Example: preferred 400 by 90 gives 520 by 130,
        /// and a preferred width of 650 gives 700.
        /// </summary>
        private void SetMessageBox(MessageBoxColorType colorType, string message, int fontSize, TextAnchor anchor, Vector3? offset = null)
        {
            this.normalBg.SetActive(colorType == MessageBoxColorType.Normal);
            this.warningBg.SetActive(colorType == MessageBoxColorType.Warning);

            // Reset to the 700 by 400 maximum before the new text is assigned; the fitted size is
            // computed only after the text changes.
            this.messageBox.sizeDelta = new Vector2(700, 400);
            var msg = this.messageText.GetComponent<Text>();
            msg.fontSize = fontSize;
            msg.alignment = anchor;
            // The resize range lets the font shrink by at most 4 points; for size 34 the range is
            // 30 to 34.
            msg.resizeTextMinSize = fontSize - 4;
            msg.resizeTextMaxSize = fontSize;
            this.messageText.Text = message;
            this.messageBox.gameObject.SetActive(true);
            // The box must be active before this line, since the size is computed from the freshly
            // assigned text.
            this.messageBox.sizeDelta = new Vector2(Mathf.Min(msg.preferredWidth + 120, 700), msg.preferredHeight + 40);

            // Unfolds horizontally from zero width over 0.2 seconds. A null offset places the box
            // 150 units below the root's origin.
            this.messageBox.localScale = new Vector3(0f, 1, 1);
            this.messageBox.DOScaleX(1f, 0.2f);

            this.messageBox.transform.localPosition = offset != null ? offset.Value : Vector3.down * 150f;
        }

        private void HideMessageBox()
        {
            this.messageBox.gameObject.SetActive(false);
        }

        /// <summary>
        /// Sets only the five main blocks; the single blocks for dialog close, right menu and the
        /// sell buttons are switched separately by the steps that use them.
        /// </summary>
        private void SetBlockActive(bool left, bool right, bool top, bool bottom, bool center)
        {
            this.blockLeft.SetActive(left);
            this.blockRight.SetActive(right);
            this.blockTop.SetActive(top);
            this.blockBottom.SetActive(bottom);
            this.blockCenter.SetActive(center);
        }

        /// <summary>
        /// Returns true while IfExitDialog is open, after hiding the guide and turning on the four
        /// edge blocks with Center off. Step loops that call this return straight away with the
        /// index unchanged, so CheckTutorial runs the same step again once the dialog is gone.
        /// </summary>
        private bool CheckExitDialog()
        {
            if (G.UiManager.FindFromDialogRoot<IfExitDialog>() != null)
            {
                this.Hide(true);
                this.SetBlockActive(true, true, true, true, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Read-and-clear: returns the flag and resets it, so one external set ends at most one
        /// waiting step.
        /// </summary>
        private bool IsPassStep()
        {
            var isPassCurrentStep = this.IsPassCurrentStep;
            this.IsPassCurrentStep = false;
            return isPassCurrentStep;
        }

        /// <summary>
        /// Step 0. An already open new-farmland dialog counts as done, any other modal dialog is
        /// waited out, and owning a farmland skips the step. Otherwise the first list entry's add
        /// button is highlighted until the new-farmland dialog appears. With no list content the
        /// step returns unchanged and is retried.
        /// </summary>
        private IEnumerator EmptyFarmland()
        {
            if (G.UiManager.GetModalCount() > 0)
            {
                if (G.UiManager.FindFromDialogRoot<IfNewFarmlandDialog>() != null)
                {
                    G.MainContext.IncTutorialIndex();
                    yield break;
                }

                yield return new WaitWhile(() => G.UiManager.GetModalCount() > 0);
            }

            // Checked after any modal has closed, so a farmland bought meanwhile also skips the
            // guide.
            if (G.MainContext.GetFarmlandCount() > 0)
            {
                G.MainContext.IncTutorialIndex();
                yield break;
            }

            var farmlandContent = GameObject.Find("GUI/GUICanvas/Farmland/FarmlandList/Content");
            if (farmlandContent != null && farmlandContent.transform.childCount > 0)
            {
                var emptyFarmland = farmlandContent.transform.GetChild(0);
                this.Show(emptyFarmland.transform.Find("Farmland/AddFarmlandButton"), new Vector3(10f, 0f, 0f));
                this.SetFinger(FingerTweenType.Click);
                this.SetMessageBox(MessageBoxColorType.Normal, "#sb(TutorialEmptyFarmland)", 34, TextAnchor.MiddleCenter);
                // The four edge blocks are on and Center is off.
                this.SetBlockActive(true, true, true, true, false);

                while (true)
                {
                    // Set every frame. With a 5000-pixel drag threshold the event system starts no
                    // drag for ordinary pointer movement, so scrolling content stays put while the
                    // guide is shown.
                    EventSystem.current.pixelDragThreshold = 5000;

                    if (CheckExitDialog())
                    {
                        yield break;
                    }

                    // The step ends when the dialog opened by the highlighted button is found in
                    // the dialog root.
                    if (G.UiManager.FindFromDialogRoot<IfNewFarmlandDialog>() != null)
                    {
                        break;
                    }
                    yield return null;
                }

                this.Hide();
                G.MainContext.IncTutorialIndex();
            }
        }

        /// <summary>
        /// Step 1. Needs the new-farmland dialog; without it the index goes back to step 0, which
        /// points at the add button again. Highlights the BuyButton of the first item with the
        /// Right block off and the dialog's close block on.
        /// </summary>
        private IEnumerator BuyFarmland()
        {
            if (G.MainContext.GetFarmlandCount() > 0)
            {
                G.MainContext.IncTutorialIndex();
                yield break;
            }

            var newFarmlandDialog = G.UiManager.FindFromDialogRoot<IfNewFarmlandDialog>();
            if (newFarmlandDialog == null)
            {
                G.MainContext.DecTutorialIndex();
                yield break;
            }

            var newFarmlandContent = newFarmlandDialog.transform.Find("ItemList/Viewport/Content");
            if (newFarmlandContent != null && newFarmlandContent.transform.childCount > 0)
            {
                var rootItem = newFarmlandContent.transform.GetChild(0);
                // A missing first item or an empty item ends the step unchanged, so it is retried.
                if (rootItem == null || rootItem.childCount == 0)
                {
                    yield break;
                }

                var buyButton = rootItem.GetChild(0).Find("BuyButton");
                if (buyButton != null)
                {
                    // Waits one frame before the button's position is read by Show.
                    yield return null;

                    this.Show(buyButton.transform, new Vector3(-60f, -50f, 0f));
                    this.SetFinger(FingerTweenType.Click);
                    this.HideMessageBox();
                    this.SetBlockActive(true, false, true, true, false);
                    this.blockDialogClose.SetActive(true);

                    while (true)
                    {
                        EventSystem.current.pixelDragThreshold = 5000;

                        if (CheckExitDialog())
                        {
                            yield break;
                        }

                        // No farmland and no open modal means the dialog was closed without
                        // buying: the blocks are restored and the index goes back so EmptyFarmland
                        // points at the add button again.
                        if (G.MainContext.GetFarmlandCount() == 0 &&
                            G.UiManager.GetModalCount() == 0)
                        {
                            this.Hide();
                            this.SetBlockActive(true, true, true, true, false);
                            this.blockDialogClose.SetActive(false);

                            G.MainContext.DecTutorialIndex();
                            yield break;
                        }

                        // Any owned farmland ends the step, and the close block is switched off
                        // below.
                        if (G.MainContext.GetFarmlandCount() > 0)
                        {
                            break;
                        }

                        yield return null;
                    }

                    this.blockDialogClose.SetActive(false);
                    this.Hide();
                    G.MainContext.IncTutorialIndex();
                }
            }
        }

        /// <summary>
        /// Returns the first farmland's list entry only in the single-farmland tutorial state:
        /// exactly one farmland owned, a current farmland set, no modal open, and
        /// GetFarmland(100101001) non-null. Otherwise it returns null, which callers treat as not
        /// ready and poll again next frame.
        /// </summary>
        private Transform GetFirstFarmlandTransform()
        {
            if (G.MainContext.GetFarmlandCount() != 1 || G.MainContext.CurrentFarmland == null || G.UiManager.GetModalCount() > 0)
            {
                return null;
            }

            var firstFarmland = G.MainContext.GetFarmland(100101001);
            if (firstFarmland == null)
            {
                return null;
            }

            var farmlandContent = GameObject.Find("GUI/GUICanvas/Farmland/FarmlandList/Content");
            if (farmlandContent != null && farmlandContent.transform.childCount > 0)
            {
                // The entry is the first child of the first child under the list content.
                var farmlandRoot = farmlandContent.transform.GetChild(0);
                if (farmlandRoot.childCount > 0)
                {
                    return farmlandRoot.GetChild(0);
                }
            }

            return null;
        }

        /// <summary>
        /// Step 2. Skips ahead if the farmland already has a work state other than None. Otherwise,
        /// half a second after the farmland is ready, points a tapping finger at the farmland image
        /// and waits until the work state leaves None.
        /// </summary>
        private IEnumerator FirstBuild()
        {
            Transform firstFarmlandTf = null;
            while (true)
            {
                firstFarmlandTf = GetFirstFarmlandTransform();
                if (firstFarmlandTf != null)
                {
                    break;
                }

                yield return null;
            }

            var firstFarmlandItem = firstFarmlandTf.GetComponent<IfFarmlandItem>();
            if (firstFarmlandItem != null)
            {
                if (firstFarmlandItem.Farmland.GetWorkData().State != Farmland.WorkState.None)
                {
                    this.Hide();
                    G.MainContext.IncTutorialIndex();
                    yield break;
                }

                yield return new WaitForSeconds(0.5f);

                // An offset of 120 up combined with the 80 down added in Show leaves the guide 40
                // units above the image.
                this.Show(firstFarmlandTf.Find("Farmland/Ground/FarmlandImage"), Vector3.up * 120f);
                this.SetFinger(FingerTweenType.Tap);
                this.SetMessageBox(MessageBoxColorType.Normal, "#sb(TutorialTapTap)", 34, TextAnchor.MiddleCenter);
                this.SetBlockActive(true, true, true, true, false);

                var time = Time.time;
                while (true)
                {
                    EventSystem.current.pixelDragThreshold = 5000;

                    if (CheckExitDialog())
                    {
                        yield break;
                    }

                    // The one-second floor keeps the guide visible for at least that long even
                    // when the state changes at once.
                    if (Time.time - time > 1.0f && firstFarmlandItem.Farmland.GetWorkData().State != Farmland.WorkState.None)
                    {
                        break;
                    }
                    yield return null;
                }

                this.Hide();
                G.MainContext.IncTutorialIndex();
            }
        }

        /// <summary>
        /// Step 3. Shows the same tapping guide as step 2 but ends when the farmland's warehouse
        /// holds at least two items. While the work state is still None nothing is shown and the
        /// step is retried.
        /// </summary>
        private IEnumerator FirstWork()
        {
            Transform firstFarmlandTf = null;
            while (true)
            {
                EventSystem.current.pixelDragThreshold = 5000;

                firstFarmlandTf = GetFirstFarmlandTransform();
                if (firstFarmlandTf != null)
                {
                    break;
                }

                yield return null;
            }

            var firstFarmlandItem = firstFarmlandTf.GetComponent<IfFarmlandItem>();
            if (firstFarmlandItem != null && firstFarmlandItem.Farmland.GetWorkData().State != Farmland.WorkState.None)
            {
                this.Show(firstFarmlandTf.Find("Farmland/Ground/FarmlandImage"), Vector3.up * 120f);
                this.SetFinger(FingerTweenType.Tap);
                this.SetMessageBox(MessageBoxColorType.Normal, "#sb(TutorialTapTap)", 34, TextAnchor.MiddleCenter);
                this.SetBlockActive(true, true, true, true, false);

                var time = Time.time;
                while (true)
                {
                    EventSystem.current.pixelDragThreshold = 5000;

                    if (CheckExitDialog())
                    {
                        yield break;
                    }

                    // The count must reach 2, not 1, and only after the guide has been up for more
                    // than a second.
                    if (Time.time - time > 1.0f && firstFarmlandItem.Farmland.GetWarehouse().CurrentCount >= 2)
                    {
                        break;
                    }
                    yield return null;
                }

                this.Hide();
                G.MainContext.IncTutorialIndex();
            }
        }

        /// <summary>
        /// Step 4. Needs a working farmland with a non-empty warehouse. Points at the storage
        /// progress bar with a still finger and a message, all blocks on, until a click release
        /// after one second or the pass flag.
        /// </summary>
        private IEnumerator FirstProduct()
        {
            Transform firstFarmlandTf = null;
            while (true)
            {
                EventSystem.current.pixelDragThreshold = 5000;

                firstFarmlandTf = GetFirstFarmlandTransform();
                if (firstFarmlandTf != null)
                {
                    break;
                }

                yield return null;
            }

            var firstFarmlandItem = firstFarmlandTf.GetComponent<IfFarmlandItem>();
            if (firstFarmlandItem != null &&
                firstFarmlandItem.Farmland.GetWorkData().State != Farmland.WorkState.None &&
                firstFarmlandItem.Farmland.GetWarehouse().CurrentCount > 0)
            {
                this.Show(firstFarmlandTf.Find("Farmland/Working/StorageProgressBar"), Vector3.down * 20f);
                this.SetFinger(FingerTweenType.None);
                // Arabic text is right-aligned and every other language left-aligned, at font size
                // 25 with the box 180 units down.
                this.SetMessageBox(MessageBoxColorType.Normal, "#sb(TutorialWarehouse)", 25, G.MainContext.Language == Language.Arabic ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft, Vector3.down * 180f);
                this.SetBlockActive(true, true, true, true, true);

                var time = Time.time;
                while (true)
                {
                    EventSystem.current.pixelDragThreshold = 5000;

                    if (CheckExitDialog())
                    {
                        yield break;
                    }

                    // && binds before ||: the step ends on a mouse-button-up once more than a
                    // second has passed, or when IsPassStep returns true. IsPassStep, and so the
                    // clearing of the flag, runs only when the click test is false.
                    if (Time.time - time > 1.0f && Input.GetMouseButtonUp(0) || IsPassStep())
                    {
                        break;
                    }
                    yield return null;
                }

                this.Hide();
                G.MainContext.IncTutorialIndex();
            }
        }

        /// <summary>
        /// Step 5 shows nothing: it advances the index and yields one frame.
        /// </summary>
        private IEnumerator ProductSpoil()
        {
            G.MainContext.IncTutorialIndex();
            yield return null;
        }

        /// <summary>
        /// Step 6. Points a flipped finger at the first dealer child and shows the pricing message,
        /// while holding back the regular customer's appearance. Needs a working farmland with
        /// stock and at least one dealer child; otherwise it is retried.
        /// </summary>
        private IEnumerator ProductPrice()
        {
            Transform firstFarmlandTf = null;
            while (true)
            {
                firstFarmlandTf = GetFirstFarmlandTransform();
                if (firstFarmlandTf != null)
                {
                    break;
                }

                yield return null;
            }

            var firstFarmlandItem = firstFarmlandTf.GetComponent<IfFarmlandItem>();
            if (firstFarmlandItem != null &&
                firstFarmlandItem.Farmland.GetWorkData().State != Farmland.WorkState.None &&
                firstFarmlandItem.Farmland.GetWarehouse().CurrentCount > 0)
            {
                var dealer = firstFarmlandTf.transform.Find("Market/Working/Dealer");
                if (dealer.childCount > 0)
                {
                    this.Show(dealer.GetChild(0), Vector3.up * 140);
                    this.SetFinger(FingerTweenType.None, Vector3.right * 20f, true);
                    // Arabic gets font size 26 and other languages 28.
                    this.SetMessageBox(MessageBoxColorType.Normal, "#sb(TutorialProductPrice)", G.MainContext.Language == Language.Arabic ? 26 : 28, TextAnchor.MiddleCenter, new Vector3(130f, 160f, 0));
                    this.SetBlockActive(true, true, true, true, true);

                    var time = Time.time;
                    while (true)
                    {
                        EventSystem.current.pixelDragThreshold = 5000;

                        if (CheckExitDialog())
                        {
                            yield break;
                        }

                        // Keeps AppearWaitTimeSpanSecond from passing the interval minus 1: once
                        // above it, the value is set to the interval minus 5. Example: with an
                        // interval of 30, a value of 29.2 is reset to 25.
                        if (firstFarmlandItem.Farmland.GetRegularCustomer().AppearWaitTimeSpanSecond > firstFarmlandItem.Farmland.CustomerAppearIntervalSecond - 1f)
                        {
                            firstFarmlandItem.Farmland.GetRegularCustomer().AppearWaitTimeSpanSecond = firstFarmlandItem.Farmland.CustomerAppearIntervalSecond - 5f;
                        }

                        if (Time.time - time > 1.0f && Input.GetMouseButtonUp(0) || IsPassStep())
                        {
                            break;
                        }
                        yield return null;
                    }

                    this.Hide();
                    G.MainContext.IncTutorialIndex();
                }
            }
        }

        /// <summary>
        /// Step 7. Highlights the sell-each button and waits until GetMyAsset rises above the value
        /// captured when the step began.
        /// </summary>
        private IEnumerator SellEach()
        {
            Transform firstFarmlandTf = null;
            while (true)
            {
                firstFarmlandTf = GetFirstFarmlandTransform();
                if (firstFarmlandTf != null)
                {
                    break;
                }

                yield return null;
            }

            var firstFarmlandItem = firstFarmlandTf.GetComponent<IfFarmlandItem>();
            if (firstFarmlandItem != null &&
                firstFarmlandItem.Farmland.GetWorkData().State != Farmland.WorkState.None &&
                firstFarmlandItem.Farmland.GetWarehouse().CurrentCount > 0)
            {
                this.Show(firstFarmlandTf.Find("Market/Working/SellEachButton"), Vector3.zero);
                this.SetFinger(FingerTweenType.Click, Vector3.right * 30);
                this.HideMessageBox();
                // Bottom block off and Center on, with the sell-all block covering the other sell
                // button.
                this.SetBlockActive(true, true, true, false, true);
                this.blockSellAll.SetActive(true);

                var currentAsset = G.MainContext.GetMyAsset();
                while (true)
                {
                    EventSystem.current.pixelDragThreshold = 5000;

                    if (CheckExitDialog())
                    {
                        yield break;
                    }

                    // Same appearance hold as step 6 but pulled back further, to the interval
                    // minus 10. Example: with an interval of 30, a value of 29.5 becomes 20.
                    if (firstFarmlandItem.Farmland.GetRegularCustomer().AppearWaitTimeSpanSecond > firstFarmlandItem.Farmland.CustomerAppearIntervalSecond - 1f)
                    {
                        firstFarmlandItem.Farmland.GetRegularCustomer().AppearWaitTimeSpanSecond = firstFarmlandItem.Farmland.CustomerAppearIntervalSecond - 10f;
                    }

                    // Any rise over the captured asset value ends the step; a fall or no change
                    // keeps waiting.
                    if (currentAsset < G.MainContext.GetMyAsset())
                    {
                        break;
                    }

                    yield return null;
                }

                this.blockSellAll.SetActive(false);
                this.Hide();
                G.MainContext.IncTutorialIndex();
            }
        }

        /// <summary>
        /// Step 8. After a half-second pause, points at the ReadyMoney element of the IfUser view,
        /// found under a path prefixed by its SkinName, and holds the customer appearance at the
        /// interval minus 10 until a late click release or the pass flag.
        /// </summary>
        private IEnumerator ReadyMoney()
        {
            yield return new WaitForSeconds(0.5f);

            Transform firstFarmlandTf = null;
            while (true)
            {
                firstFarmlandTf = GetFirstFarmlandTransform();
                if (firstFarmlandTf != null)
                {
                    break;
                }

                yield return null;
            }

            var firstFarmlandItem = firstFarmlandTf.GetComponent<IfFarmlandItem>();
            if (firstFarmlandItem != null)
            {
                var user = Find<IfUser>();
                this.Show(user.transform.Find(user.SkinName + "/Money/ReadyMoney"), Vector3.zero);
                // The finger sits at (120, 20) with no animation.
                this.SetFinger(FingerTweenType.None, new Vector3(120f, 20f));
                this.SetMessageBox(MessageBoxColorType.Normal, "#sb(TutorialReadyMoney)", G.MainContext.Language == Language.Arabic ? 26 : 28, TextAnchor.MiddleCenter, new Vector3(40f, -120f, 0));
                this.SetBlockActive(true, true, true, true, true);

                var time = Time.time;
                while (true)
                {
                    EventSystem.current.pixelDragThreshold = 5000;

                    if (CheckExitDialog())
                    {
                        yield break;
                    }

                    if (firstFarmlandItem.Farmland.GetRegularCustomer().AppearWaitTimeSpanSecond > firstFarmlandItem.Farmland.CustomerAppearIntervalSecond - 1f)
                    {
                        firstFarmlandItem.Farmland.GetRegularCustomer().AppearWaitTimeSpanSecond = firstFarmlandItem.Farmland.CustomerAppearIntervalSecond - 10f;
                    }

                    if (Time.time - time > 1.0f && Input.GetMouseButtonUp(0) || IsPassStep())
                    {
                        break;
                    }
                    yield return null;
                }

                this.Hide();
                G.MainContext.IncTutorialIndex();
            }
        }

        /// <summary>
        /// Step 9. Same flow as step 8 for the MyAsset element, with the guide 60 units lower, the
        /// message box 40 units further down, and the customer hold at the interval minus 5.
        /// </summary>
        private IEnumerator MyAsset()
        {
            Transform firstFarmlandTf = null;
            while (true)
            {
                firstFarmlandTf = GetFirstFarmlandTransform();
                if (firstFarmlandTf != null)
                {
                    break;
                }

                yield return null;
            }

            var firstFarmlandItem = firstFarmlandTf.GetComponent<IfFarmlandItem>();
            if (firstFarmlandItem != null)
            {
                var user = Find<IfUser>();
                this.Show(user.transform.Find(user.SkinName + "/Money/MyAsset"), Vector3.down * 60f);
                this.SetFinger(FingerTweenType.None, new Vector3(120f, 20f));
                this.SetMessageBox(MessageBoxColorType.Normal, "#sb(TutorialMyAsset)", G.MainContext.Language == Language.Arabic ? 26 : 28, TextAnchor.MiddleCenter, new Vector3(40f, -160f, 0));
                this.SetBlockActive(true, true, true, true, true);

                var time = Time.time;
                while (true)
                {
                    EventSystem.current.pixelDragThreshold = 5000;

                    if (CheckExitDialog())
                    {
                        yield break;
                    }

                    if (firstFarmlandItem.Farmland.GetRegularCustomer().AppearWaitTimeSpanSecond > firstFarmlandItem.Farmland.CustomerAppearIntervalSecond - 1f)
                    {
                        firstFarmlandItem.Farmland.GetRegularCustomer().AppearWaitTimeSpanSecond = firstFarmlandItem.Farmland.CustomerAppearIntervalSecond - 5f;
                    }

                    if (Time.time - time > 1.0f && Input.GetMouseButtonUp(0) || IsPassStep())
                    {
                        break;
                    }
                    yield return null;
                }

                this.Hide();
                G.MainContext.IncTutorialIndex();
            }
        }

        /// <summary>
        /// Step 10. If the regular customer is showing, its DisappearWaitTimeSpanSecond is set to
        /// CustomerAppearPeriodSecond before the dealer is highlighted. The loop holds the
        /// appearance at the interval minus 5 until a late click release or the pass flag.
        /// </summary>
        private IEnumerator CustomerAppearTime()
        {
            Transform firstFarmlandTf = null;
            while (true)
            {
                firstFarmlandTf = GetFirstFarmlandTransform();
                if (firstFarmlandTf != null)
                {
                    break;
                }

                yield return null;
            }

            var firstFarmlandItem = firstFarmlandTf.GetComponent<IfFarmlandItem>();
            if (firstFarmlandItem != null &&
                firstFarmlandItem.Farmland.GetWorkData().State != Farmland.WorkState.None &&
                firstFarmlandItem.Farmland.GetWarehouse().CurrentCount > 0)
            {
                if (firstFarmlandItem.Farmland.GetRegularCustomer().IsAppear)
                {
                    firstFarmlandItem.Farmland.GetRegularCustomer().DisappearWaitTimeSpanSecond = firstFarmlandItem.Farmland.CustomerAppearPeriodSecond;
                }

                // Needs at least one dealer child; with none the step returns unchanged and is
                // retried.
                var dealer = firstFarmlandTf.transform.Find("Market/Working/Dealer");
                if (dealer.childCount > 0)
                {
                    this.Show(dealer.GetChild(0), new Vector3(70f, 270f));
                    this.SetFinger(FingerTweenType.None, Vector3.right * 20f, true);
                    this.SetMessageBox(MessageBoxColorType.Normal, "#sb(TutorialCustomerAppearTime)", 30, TextAnchor.MiddleCenter, new Vector3(60f, 120f, 0));
                    this.SetBlockActive(true, true, true, true, true);

                    var time = Time.time;
                    while (true)
                    {
                        EventSystem.current.pixelDragThreshold = 5000;

                        if (CheckExitDialog())
                        {
                            yield break;
                        }

                        if (firstFarmlandItem.Farmland.GetRegularCustomer().AppearWaitTimeSpanSecond > firstFarmlandItem.Farmland.CustomerAppearIntervalSecond - 1f)
                        {
                            firstFarmlandItem.Farmland.GetRegularCustomer().AppearWaitTimeSpanSecond = firstFarmlandItem.Farmland.CustomerAppearIntervalSecond - 5f;
                        }

                        if (Time.time - time > 1.0f && Input.GetMouseButtonUp(0) || IsPassStep())
                        {
                            break;
                        }
                        yield return null;
                    }

                    this.Hide();
                    G.MainContext.IncTutorialIndex();
                }
            }
        }

        /// <summary>
        /// Step 11. Sets AppearWaitTimeSpanSecond to the full interval once, then points a flipped
        /// finger at the first customer child. Needs a working farmland with stock and a customer
        /// child; otherwise it is retried.
        /// </summary>
        private IEnumerator CustomerDisappearTime()
        {
            Transform firstFarmlandTf = null;
            while (true)
            {
                firstFarmlandTf = GetFirstFarmlandTransform();
                if (firstFarmlandTf != null)
                {
                    break;
                }

                yield return null;
            }

            var firstFarmlandItem = firstFarmlandTf.GetComponent<IfFarmlandItem>();
            if (firstFarmlandItem != null &&
                firstFarmlandItem.Farmland.GetWorkData().State != Farmland.WorkState.None &&
                firstFarmlandItem.Farmland.GetWarehouse().CurrentCount > 0)
            {
                firstFarmlandItem.Farmland.GetRegularCustomer().AppearWaitTimeSpanSecond = firstFarmlandItem.Farmland.CustomerAppearIntervalSecond;

                var customer = firstFarmlandTf.transform.Find("Market/Working/Customer");
                if (customer.childCount > 0)
                {
                    this.Show(customer.GetChild(0), new Vector3(70f, 270f));
                    this.SetFinger(FingerTweenType.None, Vector3.right * 30f, true);
                    this.SetMessageBox(MessageBoxColorType.Normal, "#sb(TutorialCustomerDisappearTime)", 30, TextAnchor.MiddleCenter, new Vector3(60f, 140f, 0));
                    this.SetBlockActive(true, true, true, true, true);

                    var time = Time.time;
                    while (true)
                    {
                        EventSystem.current.pixelDragThreshold = 5000;

                        if (CheckExitDialog())
                        {
                            yield break;
                        }

                        // Keeps DisappearWaitTimeSpanSecond from passing the period minus 1 by
                        // resetting it to 0. Example: with a period of 20, a value of 19.1 becomes
                        // 0.
                        if (firstFarmlandItem.Farmland.GetRegularCustomer().DisappearWaitTimeSpanSecond > firstFarmlandItem.Farmland.CustomerAppearPeriodSecond - 1f)
                        {
                            firstFarmlandItem.Farmland.GetRegularCustomer().DisappearWaitTimeSpanSecond = 0f;
                        }

                        if (Time.time - time > 1.0f && Input.GetMouseButtonUp(0) || IsPassStep())
                        {
                            break;
                        }
                        yield return null;
                    }

                    this.Hide();
                    G.MainContext.IncTutorialIndex();
                }
            }
        }

        /// <summary>
        /// Step 12. Same setup and disappear-time reset as step 11, with the guide 130 units above
        /// the customer and the message box further right.
        /// </summary>
        private IEnumerator CustomerPrice()
        {
            Transform firstFarmlandTf = null;
            while (true)
            {
                firstFarmlandTf = GetFirstFarmlandTransform();
                if (firstFarmlandTf != null)
                {
                    break;
                }

                yield return null;
            }

            var firstFarmlandItem = firstFarmlandTf.GetComponent<IfFarmlandItem>();
            if (firstFarmlandItem != null &&
                firstFarmlandItem.Farmland.GetWorkData().State != Farmland.WorkState.None &&
                firstFarmlandItem.Farmland.GetWarehouse().CurrentCount > 0)
            {
                firstFarmlandItem.Farmland.GetRegularCustomer().AppearWaitTimeSpanSecond = firstFarmlandItem.Farmland.CustomerAppearIntervalSecond;

                var customer = firstFarmlandTf.transform.Find("Market/Working/Customer");
                if (customer.childCount > 0)
                {
                    this.Show(customer.GetChild(0), Vector3.up * 130);
                    this.SetFinger(FingerTweenType.None, Vector3.right * 30f, true);
                    this.SetMessageBox(MessageBoxColorType.Normal, "#sb(TutorialCustomerPrice)", 30, TextAnchor.MiddleCenter, new Vector3(130f, 140f, 0));
                    this.SetBlockActive(true, true, true, true, true);

                    var time = Time.time;
                    while (true)
                    {
                        EventSystem.current.pixelDragThreshold = 5000;

                        if (CheckExitDialog())
                        {
                            yield break;
                        }

                        if (firstFarmlandItem.Farmland.GetRegularCustomer().DisappearWaitTimeSpanSecond > firstFarmlandItem.Farmland.CustomerAppearPeriodSecond - 1f)
                        {
                            firstFarmlandItem.Farmland.GetRegularCustomer().DisappearWaitTimeSpanSecond = 0f;
                        }

                        if (Time.time - time > 1.0f && Input.GetMouseButtonUp(0) || IsPassStep())
                        {
                            break;
                        }
                        yield return null;
                    }

                    this.Hide();
                    G.MainContext.IncTutorialIndex();
                }
            }
        }

        /// <summary>
        /// Step 13. Sets the appearance wait to the full interval, highlights the sell-all button
        /// with the sell-each block on, and waits for GetMyAsset to rise above its value at the
        /// start.
        /// </summary>
        private IEnumerator SellAll()
        {
            Transform firstFarmlandTf = null;
            while (true)
            {
                firstFarmlandTf = GetFirstFarmlandTransform();
                if (firstFarmlandTf != null)
                {
                    break;
                }

                yield return null;
            }

            var firstFarmlandItem = firstFarmlandTf.GetComponent<IfFarmlandItem>();
            // Assigned before the state checks below, so it applies even when the step then shows
            // nothing.
            firstFarmlandItem.Farmland.GetRegularCustomer().AppearWaitTimeSpanSecond = firstFarmlandItem.Farmland.CustomerAppearIntervalSecond;
            if (firstFarmlandItem != null &&
                firstFarmlandItem.Farmland.GetWorkData().State != Farmland.WorkState.None &&
                firstFarmlandItem.Farmland.GetWarehouse().CurrentCount > 0)
            {
                // firstFarmlandItem's transform is the same list entry as firstFarmlandTf, so this
                // is the sell-all button of the first farmland.
                this.Show(firstFarmlandItem.transform.Find("Market/Working/SellAllButton"), Vector3.zero);
                this.SetFinger(FingerTweenType.Click, Vector3.right * 30f);
                this.HideMessageBox();
                this.SetBlockActive(true, true, true, false, true);
                this.blockSellEach.SetActive(true);

                var currentAsset = G.MainContext.GetMyAsset();
                while (true)
                {
                    // The drag threshold here is 1000 pixels rather than the 5000 used by most
                    // steps.
                    EventSystem.current.pixelDragThreshold = 1000;

                    if (CheckExitDialog())
                    {
                        yield break;
                    }

                    if (currentAsset < G.MainContext.GetMyAsset())
                    {
                        break;
                    }

                    yield return null;
                }

                this.blockSellEach.SetActive(false);
                this.Hide();
                G.MainContext.IncTutorialIndex();
            }
        }

        /// <summary>
        /// Step 14. Anchors the guide to this component's own transform, plays the right-to-left
        /// swipe with a left-pointing arrow 320 units up, and waits until CurrentFarmland becomes
        /// null. The arrow is faded and deactivated separately, since otherwise it would still be
        /// active the next time Show reactivates the root.
        /// </summary>
        private IEnumerator LeftMove()
        {
            this.Show(transform, Vector3.up * 100);
            this.SetFinger(FingerTweenType.SwipeRightToLeft);
            this.SetSwipeArrow(true, Vector3.up * 320, false);
            this.HideMessageBox();
            this.SetBlockActive(true, true, true, true, false);

            while (true)
            {
                if (CheckExitDialog())
                {
                    yield break;
                }

                // A null current farmland is the state the swipe is meant to reach; LockFarmland
                // checks the same condition.
                if (G.MainContext.CurrentFarmland == null)
                {
                    break;
                }

                yield return null;
            }

            this.Hide();
            this.SetSwipeArrow(false, Vector3.up * 320, false);
            G.MainContext.IncTutorialIndex();
        }

        /// <summary>
        /// Step 15. Needs CurrentFarmland to be null; if one is current, the index returns to step
        /// 14 with Bottom and Center blocks off. Shows the message with all blocks on and ends on a
        /// late click release or the pass flag, stepping back if a farmland becomes current in the
        /// meantime.
        /// </summary>
        private IEnumerator LockFarmland()
        {
            if (G.MainContext.CurrentFarmland != null)
            {
                this.SetBlockActive(true, true, true, false, false);
                G.MainContext.DecTutorialIndex();
                yield break;
            }

            this.Show(transform, Vector3.down * 50f);
            this.SetFinger(FingerTweenType.None);
            this.SetMessageBox(MessageBoxColorType.Normal, "#sb(TutorialLockFarmland)", 34, TextAnchor.MiddleCenter);
            this.SetBlockActive(true, true, true, true, true);

            var time = Time.time;
            while (true)
            {
                // Drag threshold lowered to 1000 pixels here.
                EventSystem.current.pixelDragThreshold = 1000;

                if (CheckExitDialog())
                {
                    yield break;
                }


                if (G.MainContext.CurrentFarmland != null)
                {
                    this.Hide();
                    this.SetBlockActive(true, true, true, false, false);
                    G.MainContext.DecTutorialIndex();
                    yield break;
                }

                if (Time.time - time > 1.0f && Input.GetMouseButtonUp(0) || IsPassStep())
                {
                    break;
                }

                yield return null;
            }

            this.Hide();
            G.MainContext.IncTutorialIndex();
        }

        /// <summary>
        /// Step 16. Skips if a farmland is already current. Otherwise plays the left-to-right swipe
        /// with a right-pointing arrow and waits until CurrentFarmland is set, with the Bottom and
        /// Center blocks off.
        /// </summary>
        private IEnumerator RightMove()
        {
            if (G.MainContext.CurrentFarmland != null)
            {
                G.MainContext.IncTutorialIndex();
                yield break;
            }

            this.Show(transform, Vector3.up * 100);
            this.SetFinger(FingerTweenType.SwipeLeftToRight);
            this.SetSwipeArrow(true, Vector3.up * 320, true);
            this.HideMessageBox();
            this.SetBlockActive(true, true, true, false, false);

            while (true)
            {
                if (CheckExitDialog())
                {
                    yield break;
                }

                if (G.MainContext.CurrentFarmland != null)
                {
                    break;
                }

                yield return null;
            }

            this.Hide();
            this.SetSwipeArrow(false, Vector3.up * 320, true);
            G.MainContext.IncTutorialIndex();
        }

        /// <summary>
        /// Step 17. Needs a current farmland, else goes back to step 16. Highlights the management
        /// button with the Right block off plus the right-menu-top block, and ends when
        /// IfManagementDialog opens. Leaving the farmland instead steps back. If the button is not
        /// found the step is retried.
        /// </summary>
        private IEnumerator Management()
        {
            if (G.MainContext.CurrentFarmland == null)
            {
                this.SetBlockActive(true, true, true, false, false);
                G.MainContext.DecTutorialIndex();
                yield break;
            }

            var managementButton = GameObject.Find("GUI/GUICanvas/Menu/RightMenu/ManagementButton");
            if (managementButton != null)
            {
                Show(managementButton.transform, Vector3.zero);
                this.SetFinger(FingerTweenType.Click);
                this.HideMessageBox();
                this.SetBlockActive(true, false, true, true, true);
                this.blockRightMenuTop.SetActive(true);

                while (true)
                {
                    EventSystem.current.pixelDragThreshold = 5000;

                    if (CheckExitDialog())
                    {
                        yield break;
                    }

                    // Leaving the farmland undoes the blocks this step set and returns to
                    // RightMove.
                    if (G.MainContext.CurrentFarmland == null)
                    {
                        this.Hide();
                        this.SetBlockActive(true, true, true, false, false);
                        this.blockRightMenuTop.SetActive(false);
                        G.MainContext.DecTutorialIndex();
                        yield break;
                    }

                    if (G.UiManager.FindFromDialogRoot<IfManagementDialog>() != null)
                    {
                        break;
                    }
                    yield return null;
                }

                this.blockRightMenuTop.SetActive(false);
                this.Hide();
                G.MainContext.IncTutorialIndex();
            }
        }

        /// <summary>
        /// Step 18. Needs an open IfManagementDialog, else goes back to step 17 with that step's
        /// block layout restored. Highlights UpgradeButton and ends when the farmland's work state
        /// becomes Upgrade; closing the dialog without upgrading steps back.
        /// </summary>
        private IEnumerator Upgrade()
        {
            var manageMentDialog = G.UiManager.FindFromDialogRoot<IfManagementDialog>();
            if (manageMentDialog == null)
            {
                this.SetBlockActive(true, false, true, true, true);
                G.MainContext.DecTutorialIndex();
                yield break;
            }

            Show(manageMentDialog.transform.Find("UpgradeButton"), Vector3.zero);
            this.SetFinger(FingerTweenType.Click);
            this.HideMessageBox();
            this.SetBlockActive(true, true, true, false, true);
            this.blockSellFarmland.SetActive(true);

            var farmland = G.MainContext.GetFarmland(100101001);
            while (true)
            {
                EventSystem.current.pixelDragThreshold = 5000;

                // The step-back test needs both no upgrade and a closed dialog, so an upgrade that
                // also closes the dialog fails this test and is caught by the check below.
                if (farmland.GetWorkData().State != Farmland.WorkState.Upgrade && G.UiManager.FindFromDialogRoot<IfManagementDialog>() == null)
                {
                    this.Hide();
                    this.SetBlockActive(true, false, true, true, true);
                    this.blockSellFarmland.SetActive(false);
                    G.MainContext.DecTutorialIndex();
                    yield break;
                }

                if (farmland.GetWorkData().State == Farmland.WorkState.Upgrade)
                {
                    break;
                }
                yield return null;
            }

            this.blockSellFarmland.SetActive(false);
            this.Hide();
            G.MainContext.IncTutorialIndex();
        }

        /// <summary>
        /// Step 19, the last. Runs only while the farmland is upgrading; otherwise it returns
        /// unchanged and is retried. Highlights the gem button on the first farmland entry, sets
        /// the ad customer's next appearance, and ends when the upgrade stops or the gem count
        /// rises. The increment then gives index 20, which CheckTutorial has no case for.
        /// </summary>
        private IEnumerator UseGem()
        {
            var farmland = G.MainContext.GetFarmland(100101001);
            if (farmland == null ||
                farmland.GetWorkData().State != Farmland.WorkState.Upgrade)
            {
                yield break;
            }

            var farmlandContent = GameObject.Find("GUI/GUICanvas/Farmland/FarmlandList/Content");
            if (farmlandContent != null && farmlandContent.transform.childCount > 0)
            {
                var firstFarmlandRoot = farmlandContent.transform.GetChild(0);
                if (firstFarmlandRoot.childCount > 0)
                {
                    var firstFarmland = firstFarmlandRoot.GetChild(0);

                    // The guide is placed 40 units above the gem button, which makes the root sit
                    // 40 units below it after Show's 80-unit shift.
                    this.Show(firstFarmland.transform.Find("Farmland/Build/ReduceBuild/GemButton"), Vector3.up * 40);
                    this.SetFinger(FingerTweenType.Click);
                    this.HideMessageBox();
                    this.SetBlockActive(true, true, true, false, false);

                    var adCustomer = G.MainContext.GetAdCustomer();
                    // The next appearance is computed by GameCalculator from the current UTC time
                    // plus five minutes.
                    adCustomer.AppearNextTime = GameCalculator.CalcAdCustomerAppearNextTime(DateTime.UtcNow.AddMinutes(5d));

                    // Gem count captured before the loop; any later read above it ends the step.
                    var currentGem = G.MainContext.GetGem();
                    while (true)
                    {
                        EventSystem.current.pixelDragThreshold = 1000;

                        if (CheckExitDialog())
                        {
                            yield break;
                        }

                        // The upgrade leaving its Upgrade state ends the step as well, whatever
                        // the gem count.
                        if (farmland.GetWorkData().State != Farmland.WorkState.Upgrade)
                        {
                            break;
                        }

                        if (currentGem < G.MainContext.GetGem())
                        {
                            break;
                        }

                        yield return null;
                    }

                    this.Hide();
                    G.MainContext.IncTutorialIndex();
                }
            }
        }
        #endregion
    }
}
