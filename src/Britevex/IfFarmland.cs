/*
 * Runs the paged farmland screen. Each farmland gets a root object inside a ScrollSnap content.
 * After the farmland roots come placeholder empty-slot items and, when no empty slots remain, one
 * unlock-or-full item. Only the current page and its two neighbours keep a live farmland item; the
 * others are handed to a shared GUI object pool. Game events rebuild or update the page list on
 * data load, add, sell, unlock and page requests. Update turns touches inside a screen band into
 * work-time cuts and opens a quick view on a long press, and coroutines refresh visible items and
 * apply auto-tap ticks. Everything indexes children by currentPage, which stays -1 until the first
 * OnPageChange.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Britevex {
    public class IfFarmland : Windler {
        /// <summary>
        /// EmptyFarmlandItemPrefab is used for the empty slots and also for the single unlock/full
        /// item. Each farmland gets one root from FarmlandItemRootPrefab, with a FarmlandItemPrefab
        /// instance inside it.
        /// </summary>
        public GameObject EmptyFarmlandItemPrefab = null;
        public GameObject FarmlandItemRootPrefab = null;
        public GameObject FarmlandItemPrefab = null;
        /// <summary>
        /// Found by scene name in Awake; its GuiObjectPool component receives and returns detached
        /// farmland items.
        /// </summary>
        private GameObject guiObjectPool = null;
        private ScrollSnap scrollSnap = null;
        private GameObject content = null;
        /// <summary>
        /// Screen-space band, computed once from the screen size at construction, spanning the full
        /// width and from 25% to 87% of the height; on a 1920-high screen that is y 480 to 1670.4.
        /// Touches outside it are ignored.
        /// </summary>
        private Rect tapRect = new Rect(0f, Screen.height * 0.25f, Screen.width, Screen.height * 0.62f);
        /// <summary>
        /// Empty-slot items in creation order; AddFarmland destroys the first one when a farmland
        /// takes its place.
        /// </summary>
        private List<GameObject> emptyFarmlandList = new List<GameObject>();
        private GameObject quickViewFinger = null;
        private Image quickViewFingerImage = null;
        /// <summary>
        /// The trailing unlock-or-full item. UpdateEmptyFarmland destroys it as soon as an empty
        /// slot has to be created.
        /// </summary>
        private GameObject unlockFarmland = null;
        /// <summary>
        /// Start of the current multi-tap window; 0 means no window is open.
        /// </summary>
        private float tappingTime = 0f;
        private const float continuousTappingTime = 0.15f;
        /// <summary>
        /// Taps counted in the current window, capped at GameConst.Data.MultiTappingMaxCount.
        /// </summary>
        private int accTappingCount = 0;
        /// <summary>
        /// Long-press tracking: when the single touch started and where.
        /// </summary>
        private float pressTime = 0f;
        private Vector2? pressPosition = null;
        /// <summary>
        /// Rises by one per quick single-finger release and decays over time; above 3 it blocks
        /// dragging.
        /// </summary>
        private float oneTouchCount = 0f;
        /// <summary>
        /// -1 until ScrollSnap reports a page; tap handling and pooling use it as a child index.
        /// </summary>
        private int currentPage = -1;
        /// <summary>
        /// Long-press movement tolerance of 7% of screen width, about 75.6 px on a 1080-wide
        /// screen.
        /// </summary>
        private float pressAllowDistance {
            get {
                return Screen.width * 0.07f;
            }
        }
        /// <summary>
        /// Set by FarmlandPageChange so the next OnPageChange re-checks pooling for every page
        /// instead of only the pages around the old and new positions.
        /// </summary>
        private bool isPoolCheckForAllPageNeeded = false;
        /// <summary>
        /// Coroutine handles are kept so a data reload or buff change can stop the running loops.
        /// </summary>
        private Coroutine updateFarmlandCoroutine = null;
        private Coroutine autoTappingCoroutine = null;

        protected override void Awake() {
            base.Awake();

            // Child paths are relative to this window; the pool is looked up globally by object
            // name.
            scrollSnap = transform.Find("FarmlandList").GetComponent<ScrollSnap>();
            content = transform.Find("FarmlandList/Content").gameObject;
            quickViewFinger = transform.Find("QuickViewFinger").gameObject;
            quickViewFingerImage = transform.Find("QuickViewFinger/Image").GetComponent<Image>();
            guiObjectPool = GameObject.Find("GuiObjectPool");
        }

        private void OnEnable() {
            // Handlers live only while the window is enabled, and OnDisable removes the same set,
            // so events raised while it is disabled are not seen.
            G.GameEventSystem.RegisterHandler(typeof(GeGameDataLoadStart), OnGeGameDataLoadStart);
            G.GameEventSystem.RegisterHandler(typeof(GeGameDataLoadFinished), OnGeGameDataLoadFinished);

            G.GameEventSystem.RegisterHandler(typeof(GeAddFarmland), OnGeAddFarmland);
            G.GameEventSystem.RegisterHandler(typeof(GeSoldFarmland), OnGeSoldFarmland);
            G.GameEventSystem.RegisterHandler(typeof(GeEmptyFarmlandUnlocked), OnGeEmptyFarmlandUnlocked);
            G.GameEventSystem.RegisterHandler(typeof(GeNewFarmlandUnlocked), OnGeNewFarmlandUnlocked);

            G.GameEventSystem.RegisterHandler(typeof(GeFarmlandPageChange), OnGeFarmlandPageChange);
            G.GameEventSystem.RegisterHandler(typeof(GeBuffChanged), OnGeBuffChanged);
        }

        private void Start() {
            // The page callback is added once here, not in OnEnable, so OnDisable does not remove
            // it.
            scrollSnap.onPageChange += OnPageChange;
        }

        private void OnDisable() {
            G.GameEventSystem.UnregisterHandler(typeof(GeGameDataLoadStart), OnGeGameDataLoadStart);
            G.GameEventSystem.UnregisterHandler(typeof(GeGameDataLoadFinished), OnGeGameDataLoadFinished);

            G.GameEventSystem.UnregisterHandler(typeof(GeAddFarmland), OnGeAddFarmland);
            G.GameEventSystem.UnregisterHandler(typeof(GeSoldFarmland), OnGeSoldFarmland);
            G.GameEventSystem.UnregisterHandler(typeof(GeEmptyFarmlandUnlocked), OnGeEmptyFarmlandUnlocked);
            G.GameEventSystem.UnregisterHandler(typeof(GeNewFarmlandUnlocked), OnGeNewFarmlandUnlocked);

            G.GameEventSystem.UnregisterHandler(typeof(GeFarmlandPageChange), OnGeFarmlandPageChange);
            G.GameEventSystem.UnregisterHandler(typeof(GeBuffChanged), OnGeBuffChanged);
        }

        private void Update() {
            // Every later step reads or indexes by currentPage, so nothing runs before the first
            // page is known.
            if (currentPage < 0) {
                return;
            }

            // Closes the multi-tap window 0.15 s after it opened and resets the tap count, so the
            // next touch starts a fresh window.
            if (tappingTime > 0f && (Time.time - tappingTime > continuousTappingTime)) {
                tappingTime = 0f;
                accTappingCount = 0;
            }

            if (oneTouchCount > 0f) {
                // Lerp(x, x - 1, 2·dt) equals x - 2·dt, so the counter falls by about 2 per
                // second, e.g. about 0.033 per frame at 60 fps, and never goes below 0.
                oneTouchCount = Mathf.Max(Mathf.Lerp(oneTouchCount, oneTouchCount - 1f, Time.deltaTime * 2f), 0f);
            }

            // The timers above keep decaying, but no input is taken while a modal is open, a
            // global customer is showing, or a forced quit is under way.
            if ((G.UiManager.GetModalCount(false) > 0) || G.MainContext.IsAppearGlobalTypeCustomer() || G.IsForcedQuit) {
                return;
            }

            // Touches meant for the side menus or the GPGS menu must not count as farmland taps.
            if (EventSystem.current.currentSelectedGameObject != null) {
                Transform selected = EventSystem.current.currentSelectedGameObject.transform;
                if (selected.parent.name == "LeftMenu" || selected.parent.name == "RightMenu" || selected.parent.name == "GPGSMenu") {
                    return;
                }
            }

            // Leaving the tap band cancels any long press in progress.
            if (!tapRect.Contains(Input.mousePosition)) {
                pressTime = 0f;
                pressPosition = null;
                return;
            }

            // Tapping needs a still list, at least one touch, and a farmland selected as current.
            if ((!scrollSnap.IsScrolling) && (Input.touchCount > 0) && (G.MainContext.CurrentFarmland != null)) {
                if (tappingTime == 0f) {
                    tappingTime = Time.time;
                }

                Buff buff = G.MainContext.GetBuff();
                // While the auto-tap buff is active, manual taps do nothing; UpdateAutoTapping
                // applies the reductions instead.
                if ((buff.IsActive == true) && (buff.IsAutoTap == true)) {
                    // do nothing..
                } else {
                    // Empty-slot and unlock items have no IfFarmlandItemRoot, so taps on those
                    // pages are skipped.
                    IfFarmlandItemRoot itemRoot = content.transform.GetChild(currentPage).GetComponent<IfFarmlandItemRoot>();
                    if (itemRoot != null) {
                        IfFarmlandItem item = itemRoot.GetFarmlandItem();
                        Farmland farmland = item.Farmland;
                        // Taps count only when the displayed item belongs to the context's current
                        // farmland.
                        if (G.MainContext.CurrentFarmland == farmland) {
                            float reducedTime = G.MainContext.GetTappingReduceTime();

                            if (farmland.GetWorkData().State != Farmland.WorkState.WarehouseFull) {
                                // Within the 0.15 s window, each touch that began this frame cuts
                                // work time, plays a tap effect and counts toward the Tap
                                // achievement, stopping at the cap. With a cap of 3 and four
                                // fingers landing together, only three taps count.
                                if (((Time.time - tappingTime) < continuousTappingTime) && (accTappingCount < GameConst.Data.MultiTappingMaxCount)) {
                                    for (int index = 0; index < Input.touchCount; index++) {
                                        if (Input.touches[index].phase == TouchPhase.Began) {
                                            farmland.ReduceWorkTimeByState(reducedTime);
                                            PlayTapFx(Input.touches[index].position);
                                            G.MainContext.IncAchievementValue(AchievementType.Tap);

                                            if (++accTappingCount >= GameConst.Data.MultiTappingMaxCount) {
                                                break;
                                            }
                                        }
                                    }

                                    // Several fingers, or more than 3 recent single releases,
                                    // raise the drag threshold to 1000 px so rapid tapping does
                                    // not start a ScrollSnap drag.
                                    if ((Input.touchCount > 1) || (oneTouchCount > 3)) {
                                        EventSystem.current.pixelDragThreshold = 1000;
                                    } else if (Input.touches[0].phase == TouchPhase.Ended) {
                                        ++oneTouchCount;
                                    }
                                }
                            }
                            // Speeds up the build saw animation in proportion to the tap
                            // reduction; when reducedTime equals TappingReduceSecond, the scale is
                            // 2. This runs even when the warehouse is full or the tap window has
                            // expired.
                            if (farmland.GetWorkData().IsBuildOrUpgradeState) {
                                item.SetBuildSawTimeScale(1f + (reducedTime / GameConst.Data.TappingReduceSecond));
                            }
                        }
                    }
                }
            }

            // Long press: the first frame of a single still touch records the time and position.
            // Holding within pressAllowDistance for over 0.5 s outside the tutorial opens the
            // quick view and resets the timing.
            if ((!scrollSnap.IsScrolling) && (Input.touchCount == 1)) {
                if (pressTime == 0f) {
                    pressTime = Time.time;
                    pressPosition = Input.touches[0].position;
                }

                if ((pressTime > 0f) && (pressPosition != null) && ((pressPosition.Value - Input.touches[0].position).magnitude < pressAllowDistance)) {
                    if ((Time.time - pressTime) > 0.5f && !G.MainContext.IsTutorial) {
                        G.UiManager.ShowModalPrefabByName("QuickViewDialog", UiManager.ModalOption.BlackCurtain, null);
                        pressTime = 0f;
                        pressPosition = null;
                    }
                } else {
                    // Once the finger moves too far, the position stays null while pressTime stays
                    // non-zero. The press therefore cannot fire again until the touch count
                    // changes or the finger leaves the band.
                    pressPosition = null;
                }
            } else {
                pressTime = 0f;
                pressPosition = null;
            }
        }

        private void OnGeGameDataLoadStart(GameEvent arg) {
            var ev = arg as GeGameDataLoadStart;
            // A remake tears down every page child, including empty slots and the unlock item.
            // Destroy is deferred to the end of the frame, so childCount and GetChild stay valid
            // for the whole loop. Each root first goes through RetrieveFarmlandFromPool.
            if (ev.IsFarmlandUiRemake) {
                emptyFarmlandList.Clear();
                unlockFarmland = null;

                for (int index = 0; index < content.transform.childCount; index++) {
                    Transform child = content.transform.GetChild(index);

                    // Retrieve farmland from pool
                    RetrieveFarmlandFromPool(index);

                    // Remove Root Object
                    Destroy(child.gameObject);
                }
            }

            // Both loops stop on any reload: UpdateFarmland restarts when loading finishes, and
            // auto tapping restarts on the next buff change.
            if (autoTappingCoroutine != null) {
                StopCoroutine(autoTappingCoroutine);
                autoTappingCoroutine = null;
            }
            if (updateFarmlandCoroutine != null) {
                StopCoroutine(updateFarmlandCoroutine);
                updateFarmlandCoroutine = null;
            }
        }

        private void OnGeGameDataLoadFinished(GameEvent arg) {
            var ev = arg as GeGameDataLoadFinished;
            // Each AddFarmland coroutine runs synchronously up to its first yield, so every root
            // exists and is ordered before UpdateEmptyFarmland below. Empty slots are refreshed
            // once at the end rather than once per farmland.
            if (ev.IsFarmlandUiRemake) {
                var farmlandList = G.MainContext.GetSortedFarmlandList();
                for (int index = 0; index < farmlandList.Count; index++) {
                    StartCoroutine(AddFarmland(farmlandList[index], 0f, false, false));
                }
            } else {
                // Without a remake, roots are kept and their items are re-set up with the reloaded
                // farmland of the same id. An item pulled from the pool for this is returned
                // afterwards, so the pooled set stays the same.
                for (int index = 0; index < content.transform.childCount; index++) {
                    Transform child = content.transform.GetChild(index);
                    IfFarmlandItemRoot rootAsp = child.GetComponent<IfFarmlandItemRoot>();
                    if (rootAsp == null) {
                        continue;
                    }

                    // Retrieve farmland from pool
                    bool isRetrieved = RetrieveFarmlandFromPool(index);

                    // Update Farmland data
                    IfFarmlandItem itemAsp = rootAsp.GetFarmlandItem();
                    itemAsp.Setup(G.MainContext.GetFarmland(itemAsp.Farmland.FarmlandData.Id));

                    // Move farmland to pool
                    if (isRetrieved) {
                        MoveFarmlandToPool(index);
                    }
                }
            }
            UpdateEmptyFarmland();
            updateFarmlandCoroutine = StartCoroutine(UpdateFarmland());
        }

        private void OnGeAddFarmland(GameEvent arg) {
            var ev = arg as GeAddFarmland;
            // AddFarmland also refreshes empty slots here because isUpdateEmptyFarmland defaults
            // to true.
            StartCoroutine(AddFarmland(ev.Farmland, ev.ScrollDelay, ev.IsPageChange));
        }

        private void OnGeSoldFarmland(GameEvent arg) {
            var ev = arg as GeSoldFarmland;
            // RemoveFarmland treats the current page as the sold one; the event's farmland is not
            // used to locate it.
            RemoveFarmland(ev.Farmland);
        }

        private void OnGeEmptyFarmlandUnlocked(GameEvent arg) {
            var ev = arg as GeEmptyFarmlandUnlocked;
            // Empty slots are refreshed first; the dialog is suppressed before the tutorial
            // reaches TutorialUseGemStep. Arabic puts spaces inside the parentheses around the
            // reason. The move button jumps to the last page through Index -1.
            UpdateEmptyFarmland();

            if (G.MainContext.TutorialIndex < IfTutorial.TutorialUseGemStep) {
                return;
            }

            string unlockMessage = string.Format(G.MainContext.Language == Language.Arabic ? "{0}\n( {1} )" : "{0}\n({1})"
                , G.StringBag.Translate("#sb(UnlockedEmptyFarmland)"), ev.Reason);
            ShowUnlockDialog(IfUnlockDialog.Type.EmptyFarmlandUnlock, "Ui/Dialog/IconLock", G.StringBag.Translate("#sb(Unlocked)"), unlockMessage, () => {
                G.GameEventSystem.TriggerEvent(new GeFarmlandPageChange { Index = -1 });
            });
        }

        private void OnGeNewFarmlandUnlocked(GameEvent arg) {
            var ev = arg as GeNewFarmlandUnlocked;

            // The used tag makes the unlock dialog appear once per farmland id. It is recorded
            // even during the tutorial, so a farmland unlocked then never shows the dialog.
            string tag = G.MainContext.GetNewFarmlandUnlockConfirmedTag(ev.FarmlandId);
            if (!G.MainContext.IsExistUsedTag(tag)) {
                G.MainContext.AddUsedTag(tag);

                if (G.MainContext.IsTutorial) {
                    return;
                }
                ShowUnlockDialog(IfUnlockDialog.Type.FarmlandUnlock, string.Format("Ui/Farmland/{0}", ev.FarmlandId), G.StringBag.Translate("#sb(Unlocked)")
                    , G.StringBag.Translate("#sb(UnlockedNewFarmland)"), () => {
                        ShowNewFarmlandDialog(ev.FarmlandId);
                    });
            }
        }

        private void OnGeFarmlandPageChange(GameEvent arg) {
            var ev = arg as GeFarmlandPageChange;
            StartCoroutine(FarmlandPageChange(ev.Index));
        }

        /// <summary>
        /// Any buff change restarts auto tapping, because UpdateAutoTapping reads the buff only
        /// once at its start.
        /// </summary>
        private void OnGeBuffChanged(GameEvent arg) {
            Buff buff = G.MainContext.GetBuff();
            if (buff.IsActive == true && buff.IsAutoTap == true) {
                if (autoTappingCoroutine != null) {
                    StopCoroutine(autoTappingCoroutine);
                }
                autoTappingCoroutine = StartCoroutine(UpdateAutoTapping());
            } else if (autoTappingCoroutine != null) {
                StopCoroutine(autoTappingCoroutine);
                autoTappingCoroutine = null;
            }
        }

        /// <summary>
        /// Waits 0.2 s, then maps -1 to the last page. Every page between the current and target
        /// page gets its item back, so pages passed while scrolling are not blank; e.g. from page 1
        /// to 5, pages 1 through 5 are filled. The flag makes OnPageChange pool everything outside
        /// the new neighbourhood.
        /// </summary>
        private IEnumerator FarmlandPageChange(int page) {
            yield return new WaitForSeconds(0.2f);

            if (scrollSnap.TotalItemCount > 0) {
                if (page == -1) { // Last Page
                    page = scrollSnap.TotalItemCount - 1;
                }

                isPoolCheckForAllPageNeeded = true;

                // When currentPage is still -1, the range starts at -1, which
                // RetrieveFarmlandFromPool ignores as out of range.
                int startPage = Math.Min(currentPage, page);
                int endPage = Math.Max(currentPage, page);
                for (int index = startPage; index <= endPage; index++) {
                    RetrieveFarmlandFromPool(index);
                }

                scrollSnap.ChangePage(Mathf.Clamp(page, 0, scrollSnap.TotalItemCount - 1));
            }
        }

        private void OnClickAddFarmlandButton() {
            // Id 0 opens the dialog without scrolling it to any item.
            ShowNewFarmlandDialog(0);
        }

        /// <summary>
        /// Every 0.1 s, refreshes the items on currentPage - 1 through currentPage + 1. On page 0
        /// that is pages 0 and 1, since -1 is skipped; empty-slot children are ignored because they
        /// lack IfFarmlandItemRoot.
        /// </summary>
        private IEnumerator UpdateFarmland() {
            while (true) {
                    int startPage = currentPage - 1;
                    for (int iter = 0; iter < 3; iter++) {
                        int page = startPage + iter;
                        if ((page < 0) || (page >= content.transform.childCount)) {
                            continue;
                        }

                        Transform child = content.transform.GetChild(page);
                        if (child != null) {
                            UpdateFarmlandItem(child.gameObject);
                        }
                    }

                yield return new WaitForSeconds(0.1f);
            }
        }

        private void UpdateFarmlandItem(GameObject go) {
            IfFarmlandItemRoot itemRoot = go.GetComponent<IfFarmlandItemRoot>();
            if (itemRoot != null) {
                IfFarmlandItem item = itemRoot.GetFarmlandItem();
                if (item != null) {
                    item.UpdateFarmlandItem();
                }
            }
        }

        /// <summary>
        /// The farmland's position in the sorted list sets both its sibling index and its page
        /// number, so pages follow the sort order. That position must match the sibling layout when
        /// this runs.
        /// </summary>
        private IEnumerator AddFarmland(Farmland farmland, float delay, bool isPageChange, bool isUpdateEmptyFarmland = true) {
            var farmlandList = G.MainContext.GetSortedFarmlandList();
            int farmlandIndex = farmlandList.IndexOf(farmland);

            // Create Farmland GameObject
            GameObject farmlandRootGo = G.ResourceManager.Instantiate(FarmlandItemRootPrefab, content.transform);
            GameObject farmlandGo = G.ResourceManager.Instantiate(FarmlandItemPrefab, farmlandRootGo.transform);
            farmlandRootGo.GetComponent<IfFarmlandItemRoot>().FarmlandId = farmland.FarmlandData.Id;
            farmlandRootGo.transform.SetSiblingIndex(farmlandIndex);

            // Initialize Farmland
            IfFarmlandItem farmlandItem = farmlandGo.GetComponent<IfFarmlandItem>();
            farmlandItem.SetPage(farmlandIndex);
            farmlandItem.Setup(farmland);

            // Remove First Empty Farmland
            if (emptyFarmlandList.Count > 0) {
                Destroy(emptyFarmlandList[0].gameObject);
                emptyFarmlandList.RemoveAt(0);
                emptyFarmlandList.ForEach(go => {
                    go.transform.SetAsLastSibling();
                });
            }

            // Put Unlock Farmland Item to Last
            if (unlockFarmland != null) {
                unlockFarmland.transform.SetAsLastSibling();
            }

            // A farmland added more than one page away from the view is pooled at once. With
            // currentPage 2, index 5 is pooled while index 3 stays live.
            if (farmlandIndex < currentPage - 1 || farmlandIndex > currentPage + 1) {
                MoveFarmlandToPool(farmlandIndex);
            }

            if (isUpdateEmptyFarmland) {
                UpdateEmptyFarmland();
            }
            // The delay runs only after the layout has already changed, and it postpones the page
            // change and the finger hint.
            yield return new WaitForSeconds(delay);

            if (isPageChange) {
                StartCoroutine(FarmlandPageChange(farmlandIndex));
            }

            // The quick view finger hint appears once, the first time the farmland count reaches
            // 5.
            if (G.MainContext.GetFarmlandCount() >= 5 && !G.MainContext.IsExistUsedTag("QuickViewFingerTag")) {
                G.MainContext.AddUsedTag("QuickViewFingerTag");
                ShowQuickViewFingerImage();
            }
        }

        private void RemoveFarmland(Farmland farmland) {
            // The sold farmland must be on the current page; the page after it becomes the current
            // farmland, or null when that page is an empty or unlock item.
            GameObject sellFarmlandGo = content.transform.GetChild(currentPage).gameObject;
            IfFarmlandItemRoot sellFarmlandItemRootAsp = sellFarmlandGo.GetComponent<IfFarmlandItemRoot>();

            int nextPage = currentPage + 1;
            GameObject nextFarmlandGo = content.transform.GetChild(nextPage).gameObject;
            IfFarmlandItemRoot nextFarmlandItemRootAsp = nextFarmlandGo.GetComponent<IfFarmlandItemRoot>();
            if (nextFarmlandItemRootAsp != null) {
                IfFarmlandItem nextFarmlandItemAsp = nextFarmlandItemRootAsp.GetFarmlandItem();
                G.MainContext.CurrentFarmland = nextFarmlandItemAsp.Farmland;

                SetBuildSound(nextFarmlandItemAsp.Farmland);
            } else {
                G.MainContext.CurrentFarmland = null;

                SetBuildSound(null);
            }

            // Detaching before the deferred Destroy shifts the sibling indices immediately, so the
            // old next page now sits at currentPage. Retrieving nextPage then fills the new next
            // neighbour, which was two pages away.
            sellFarmlandItemRootAsp.transform.SetParent(null);
            Destroy(sellFarmlandGo);

            RetrieveFarmlandFromPool(nextPage);

            UpdateEmptyFarmland();
        }

        /// <summary>
        /// 빈 농장 갯수 업데이트 한다.
        /// </summary>
        public void UpdateEmptyFarmland() {
            // Empty slots needed equals total slots minus farmlands, e.g. 6 − 4 = 2. Missing slots
            // are created here, but extra ones are not removed here; AddFarmland removes them.
            int farmlandCount = G.MainContext.GetFarmlandCount();
            int totalEmptyFarmlandCount = G.MainContext.GetTotalEmptyFarmlandCount();
            int addEmptyFarmlandCount = totalEmptyFarmlandCount - farmlandCount;
            while (addEmptyFarmlandCount > emptyFarmlandList.Count) {
                if (unlockFarmland != null) {
                    Destroy(unlockFarmland);
                    unlockFarmland = null;
                }

                GameObject emptyFarmlandGo = G.ResourceManager.Instantiate(EmptyFarmlandItemPrefab, content.transform);
                emptyFarmlandList.Add(emptyFarmlandGo);

                Button addFarmlandButton = emptyFarmlandGo.transform.Find("Farmland/AddFarmlandButton").GetComponent<Button>();
                addFarmlandButton.onClick.AddListener(OnClickAddFarmlandButton);

                Transform addImage = addFarmlandButton.transform.Find("AddImage");
                addImage.DOScale(1.1f, 0.4f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);

                TextLocalizer tipMessage = emptyFarmlandGo.transform.Find("Tips/TipText").GetComponent<TextLocalizer>();
                // Random.Range with int bounds excludes the upper bound, so the tip key runs from
                // Tip1 to Tip10.
                tipMessage.Text = G.StringBag.Translate(string.Format("#sb(Tip{0})", UnityEngine.Random.Range(1, 11)));
            }

            // With no empty slots left, the trailing item either shows the next unlock condition,
            // or shows the full state when no unlock data exists and every slot holds a farmland.
            // An existing item is reused rather than created again.
            if (emptyFarmlandList.Count == 0) {
                var unlockEmptyFarmlandData = GameConst.Data.GetEmptyFarmlandUnlockData(G.MainContext.GetUnlockEmptyFarmlandCount());
                var farmlandFull = (unlockEmptyFarmlandData == null) && (totalEmptyFarmlandCount == farmlandCount);
                if (unlockEmptyFarmlandData != null || farmlandFull == true) {
                    if (this.unlockFarmland == null) {
                        this.unlockFarmland = G.ResourceManager.Instantiate(EmptyFarmlandItemPrefab, content.transform);
                    }
                    
                    GameObject emptyFarmland = this.unlockFarmland.transform.Find("Farmland/AddFarmlandButton").gameObject;
                    emptyFarmland.SetActive(false);

                    GameObject unlockFarmland = this.unlockFarmland.transform.Find("Farmland/UnlockFarmland").gameObject;
                    unlockFarmland.SetActive(farmlandFull == false);
                    GameObject fullFarmland = this.unlockFarmland.transform.Find("Farmland/FullFarmland").gameObject;
                    fullFarmland.SetActive(farmlandFull == true);

                    // Unlock
                    if (farmlandFull == false) {
                        TextLocalizer reasonTextLocalizer = unlockFarmland.transform.Find("ReasonText").GetComponent<TextLocalizer>();
                        reasonTextLocalizer.gameObject.SetActive(unlockEmptyFarmlandData != null);

                        if (unlockEmptyFarmlandData != null) {
                            reasonTextLocalizer.Text = G.MainContext.GetUnlockEmptyFarmlandMessage(unlockEmptyFarmlandData);

                            // My Asset
                            Image assetImage = unlockFarmland.transform.Find("ReasonText/AssetImage").GetComponent<Image>();
                            // For MyAsset, the icon sits to the left of the centred reason text: x
                            // = −(textWidth/2 + iconWidth/2). For a 200-wide text and a 40-wide
                            // icon, x = −120.
                            if (unlockEmptyFarmlandData.CheckType == EmptyFarmlandUnlockData.Type.MyAsset) {
                                assetImage.gameObject.SetActive(true);

                                RectTransform assetRectTransform = assetImage.GetComponent<RectTransform>();
                                float halfOfTextWidth = reasonTextLocalizer.TextUi.preferredWidth / 2;
                                float halfOfImageWidth = assetRectTransform.sizeDelta.x / 2;
                                assetRectTransform.localPosition = new Vector3(-(halfOfTextWidth + halfOfImageWidth), assetRectTransform.localPosition.y, assetRectTransform.localPosition.z);
                            }
                        }
                    }

                    TextLocalizer tipMessage = this.unlockFarmland.transform.Find("Tips/TipText").GetComponent<TextLocalizer>();
                    tipMessage.Text = G.StringBag.Translate(string.Format("#sb(Tip{0})", UnityEngine.Random.Range(1, 11)));
                }
            }
        }

        private void ShowNewFarmlandDialog(int farmlandId = 0) {
            var info = G.UiManager.ShowModalPrefabByName("NewFarmlandDialog", UiManager.ModalOption.BlackCurtain);
            if (info != null && farmlandId != 0) {
                var dialog = info.Dialog as IfNewFarmlandDialog;
                dialog.MoveItemPosition(farmlandId);
            }
        }

        private void ShowUnlockDialog(IfUnlockDialog.Type type, string spritePath, string mainMsg, string subMsg, Action clickMoveButton) {
            // Minimize is added only while the context reports jackpot-or-reserved.
            var option = UiManager.ModalOption.BlackCurtain | UiManager.ModalOption.MultiDialog;
            if (G.MainContext.IsJackpotOrReserved) {
                option = option | UiManager.ModalOption.Minimize;
            }

            var dialogInfo = G.UiManager.ShowModalPrefabByName("UnlockDialog", option);
            if (dialogInfo != null) {
                var dialog = dialogInfo.Dialog as IfUnlockDialog;
                dialog.Setup(type, spritePath, mainMsg, subMsg, clickMoveButton);
            }
        }

        /// <summary>
        /// Returns true only when it actually asked the pool to refill an empty root. It returns
        /// false for out-of-range pages, non-farmland items and roots that already hold an item;
        /// OnGeGameDataLoadFinished uses this result to decide whether to re-pool.
        /// </summary>
        private bool RetrieveFarmlandFromPool(int page) {
            if ((page < 0) || (page >= content.transform.childCount)) {
                return false;
            }

            IfFarmlandItemRoot itemRoot = content.transform.GetChild(page).GetComponent<IfFarmlandItemRoot>();
            if (itemRoot == null) {
                return false;
            }
            if (itemRoot.transform.childCount > 0) {
                return false;
            }

            GuiObjectPool pool = guiObjectPool.GetComponent<GuiObjectPool>();
            pool.GetFarmlandItemFromPool(itemRoot.FarmlandId, itemRoot.gameObject);

            return true;
        }

        /// <summary>
        /// Mirrors the retrieve step: only a farmland root holding an item releases its first child
        /// to the pool.
        /// </summary>
        private void MoveFarmlandToPool(int page) {
            if ((page < 0) || (page >= content.transform.childCount)) {
                return;
            }

            IfFarmlandItemRoot itemRoot = content.transform.GetChild(page).GetComponent<IfFarmlandItemRoot>();
            if (itemRoot == null) {
                return;
            }
            if (itemRoot.transform.childCount == 0) {
                return;
            }

            IfFarmlandItem item = itemRoot.transform.GetChild(0).GetComponent<IfFarmlandItem>();
            if (item != null) {
                GuiObjectPool pool = guiObjectPool.GetComponent<GuiObjectPool>();
                pool.ReleaseFarmlandItemToPool(item);
            }
        }

        /// <summary>
        /// Keeps live items on the new page and its two neighbours. Same-page calls and an empty
        /// list do nothing.
        /// </summary>
        private void OnPageChange(int page) {
            if (currentPage == page) {
                return;
            }

            if (content.transform.childCount == 0) {
                return;
            }

            var preCurrentPage = currentPage;
            currentPage = page;
            Farmland newCurrentFarmland = null;

            // New Current Page Farmland
            IfFarmlandItemRoot newCurrentItemRoot = content.transform.GetChild(currentPage).GetComponent<IfFarmlandItemRoot>();
            if (newCurrentItemRoot != null) {
                RetrieveFarmlandFromPool(currentPage);

                IfFarmlandItem newCurrentItem = newCurrentItemRoot.GetFarmlandItem();
                newCurrentFarmland = newCurrentItem.Farmland;
            }

            // After a FarmlandPageChange jump, every page is checked, because many pages may have
            // been filled on the way.
            if (isPoolCheckForAllPageNeeded) {
                for (int index = 0; index < content.transform.childCount; index++) {
                    if (index == (currentPage - 1) || index == currentPage || index == (currentPage + 1)) {
                        RetrieveFarmlandFromPool(index);
                    } else {
                        MoveFarmlandToPool(index);
                    }
                }
            } else {
                // Old Current Page Farmland
                if (preCurrentPage < (currentPage - 1) || preCurrentPage > (currentPage + 1))
                    MoveFarmlandToPool(preCurrentPage);

                // Old Prev Page Farmland
                if ((preCurrentPage - 1) < (currentPage - 1) || (preCurrentPage - 1) > (currentPage + 1))
                    MoveFarmlandToPool(preCurrentPage - 1);

                // Old Next Page Farmland
                if ((preCurrentPage + 1) < (currentPage - 1) || (preCurrentPage + 1) > (currentPage + 1))
                    MoveFarmlandToPool(preCurrentPage + 1);

                // New Prev Page Farmland
                RetrieveFarmlandFromPool(currentPage - 1);

                // New Next Page Farmland
                RetrieveFarmlandFromPool(currentPage + 1);
            }

            SetBuildSound(newCurrentFarmland);

            // Pages reached before the game has started are not saved as LastFarmlandPage.
            if (G.MainContext.IsGameStarted) {
                G.MainContext.LastFarmlandPage = currentPage;
            }
            G.MainContext.CurrentFarmland = newCurrentFarmland;

            // One-time profile hint when landing on a non-farmland page with exactly 2 farmlands
            // and at least 2 unlocked empty slots.
            if (!G.MainContext.IsExistUsedTag("UserProfileFingerTag") && G.MainContext.CurrentFarmland == null && G.MainContext.GetFarmlandCount() == 2 && G.MainContext.GetUnlockEmptyFarmlandCount() >= 2) {
                G.MainContext.AddUsedTag("UserProfileFingerTag");
                Windler.Find<IfUser>().ShowUserProfileFingerImage();
            }
        }

        /// <summary>
        /// The buff object is captured once; the loop ends when that object stops reporting an
        /// active auto tap. Before the game starts it waits one frame at a time. Each tick cuts
        /// work time on every farmland, then speeds the saw and plays a tap effect 100 px below the
        /// band centre for the current page, waiting buff.Data.F1 seconds between ticks.
        /// </summary>
        private IEnumerator UpdateAutoTapping() {
            Buff buff = G.MainContext.GetBuff();
            while ((buff.IsActive == true) && (buff.IsAutoTap == true)) {
                if (!G.MainContext.IsGameStarted) {
                    yield return null;
                    continue;
                }

                // All Farmland Reduce Time Update
                float reduceTime = G.MainContext.GetTappingReduceTime();
                var farmlandList = G.MainContext.GetFarmlandList();
                for (int index = 0; index < farmlandList.Count; index++) {
                    Farmland farmland = farmlandList[index];
                    farmland.ReduceWorkTimeByState(reduceTime);
                }

                // Current Page Farmland
                IfFarmlandItemRoot farmlandItemRoot = content.transform.GetChild(currentPage).GetComponent<IfFarmlandItemRoot>();
                if (farmlandItemRoot != null) {
                    IfFarmlandItem item = farmlandItemRoot.GetFarmlandItem();
                    Farmland farmland = item.Farmland;
                    if (G.MainContext.CurrentFarmland == farmland) {
                        if (farmland.GetWorkData().IsBuildOrUpgradeState) {
                            item.SetBuildSawTimeScale(1f + (reduceTime / GameConst.Data.TappingReduceSecond));
                        }

                        if (farmland.GetWorkData().State != Farmland.WorkState.WarehouseFull) {
                            PlayTapFx(tapRect.center + (Vector2.down * 100f));
                        }
                    }
                }

                yield return new WaitForSeconds(buff.Data.F1);
            }
        }

        private void PlayTapFx(Vector3 pos) {
            ParticleSystem tapParticle = ParticleUtil.Spawn("TapFx", transform);
            // The screen position, whose z is 0, is converted through the main camera into world
            // space for the particle.
            tapParticle.transform.position = Camera.main.ScreenToWorldPoint(pos);
        }

        private void SetBuildSound(Farmland farmland) {
            // The looping build sound starts only if it is not already playing, so it is not
            // restarted on each page change; otherwise it stops.
            if ((farmland != null) && (farmland.GetWorkData().IsBuildOrUpgradeState)) {
                if (!G.SoundManager.IsPlaying("build"))
                    G.SoundManager.Play("build", loop: true);
            } else {
                G.SoundManager.Stop("build");
            }
        }

        public void ShowQuickViewFingerImage() {
            if (quickViewFinger.activeSelf) {
                return;
            }
            quickViewFinger.SetActive(true);
            TweenHelper.PlayShow(quickViewFinger.transform);

            quickViewFingerImage.transform.localScale = Vector3.one * 2f;
            quickViewFingerImage.color = new Color(1f, 1f, 1f, 0f);
            // The sequence targets the finger transform, so the DOKill in HideQuickViewFingerImage
            // stops it. Each loop lasts 2.2 s: a 0.3 s wait, 0.3 s shrinking from 2× to 1× while
            // fading in, a tap effect, a 1 s hold, 0.3 s growing and fading out, and a final 0.3 s
            // wait.
            Sequence sq = DOTween.Sequence()
                .SetTarget(quickViewFinger.transform)
                .SetLoops(-1)
                .AppendInterval(0.3f)
                .Append(quickViewFingerImage.transform.DOScale(1f, 0.3f))
                .Join(DOTween.ToAlpha(() => quickViewFingerImage.color, c => quickViewFingerImage.color = c, 1f, 0.3f))
                .AppendCallback(delegate() {
                    PlayTapFx(tapRect.center + (Vector2.down * 20f));
                })
                .AppendInterval(1f)
                .Append(quickViewFingerImage.transform.DOScale(2f, 0.3f))
                .Join(DOTween.ToAlpha(() => quickViewFingerImage.color, c => quickViewFingerImage.color = c, 0f, 0.3f))
                .AppendInterval(0.3f);

            StartCoroutine(CheckQuickViewDialogOpen());
        }

        private IEnumerator CheckQuickViewDialogOpen() {
            // The hint stays on until a quick view dialog exists, e.g. after a long press opens
            // it.
            yield return new WaitUntil(() => Windler.Find<IfQuickViewDialog>() != null);

            HideQuickViewFingerImage();
        }

        private void HideQuickViewFingerImage() {
            if (!quickViewFinger.activeSelf) {
                return;
            }
            // DOKill with complete set to true finishes the looping sequence. The object is
            // deactivated 0.5 s later so the hide animation can play.
            quickViewFinger.transform.DOKill(true);
            TweenHelper.PlayHide(quickViewFinger.transform);

            DOTween.Sequence().AppendInterval(0.5f).AppendCallback(delegate() {
                quickViewFinger.SetActive(false);
            });
        }
    }
}
