/*
 * Lists every farmland from the data table in a scrolling dialog. It creates one empty placeholder
 * row per entry and fills only the rows that overlap the viewport with a pooled item. OnShow
 * reuses or rebuilds each item through the pool, choosing its prefab from GetItemType, then
 * releases them all back so AdjustItemVisibility can pull them into their rows one frame later and
 * again on every scroll. Items scrolled out of view, and on OnHide any still held by a row, are
 * returned to the pool, and the scroll offset is kept in a static so the next show restores it.
 * Buy buttons on purchasable items run balance, empty-land and purchase checks before closing
 * every open instance of the dialog.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
    public class IfNewFarmlandDialog : UiDialog
    {
        public GameObject FarmlandDialogItemRootPrefab;

        public GameObject FarmlandDialogItemPrefab;

        /// <summary>
        /// Vertical anchored position of the content, saved in OnHide and applied at the end of
        /// OnShow; being static, it carries over between dialog instances.
        /// </summary>
        public static float LastScrollPos;

        private GameObject guiObjectPool;

        private GameObject viewport;

        private ScrollRect scrollRect;

        private RectTransform scrollRectRt;

        /// <summary>
        /// Most recent item object per farmland id from OnShow; a later pass with the same id
        /// overwrites the entry, and OnHide walks this table to return items to the pool.
        /// </summary>
        private Dictionary<int, GameObject> farmlandDialogItemGoTable = new Dictionary<int, GameObject>();

        /// <summary>
        /// Placeholder rows in table order; AdjustItemVisibility fills or empties each one
        /// depending on whether it overlaps the viewport.
        /// </summary>
        private List<GameObject> farmlandDialogRootItems = new List<GameObject>();

        private float contentSpacing;

        private float itemMinHeight;

        protected override void Awake()
        {
            base.Awake();

            var closeButton = transform.Find("CloseButton").GetComponent<Button>();
            closeButton.onClick.AddListener(OnClickCloseButton);

            guiObjectPool = GameObject.Find("GuiObjectPool");

            viewport = transform.Find("ItemList/Viewport").gameObject;
            scrollRect = transform.Find("ItemList").GetComponent<ScrollRect>();
            // Every scroll change re-evaluates which rows are visible, so items are attached and
            // released continuously while the user drags.
            scrollRect.onValueChanged.AddListener(OnItemListScrollRectValueChanged);
            scrollRectRt = scrollRect.content.GetComponent<RectTransform>();
            // Spacing and the root prefab's minimum height are cached here because
            // MoveItemPosition computes row offsets from them.
            contentSpacing = scrollRect.content.GetComponent<VerticalLayoutGroup>().spacing;
            itemMinHeight = FarmlandDialogItemRootPrefab.GetComponent<LayoutElement>().minHeight;
        }

        /// <summary>
        /// show 되면서 불립니다.
        /// </summary>
        public override void OnShow(object param)
        {
            var poolComponent = guiObjectPool.GetComponent<GuiObjectPool>();

            poolComponent.IsNewFarmlandDialogItemPrepareStop = true;

            // Rows are created in table order, which MoveItemPosition relies on when it turns a
            // farmland id into a list index.
            foreach (var farmlandData in FarmlandData.Table.DataList)
            {     
                {
                    // The root is only a layout placeholder; its child item is attached later from
                    // the pool when it becomes visible, so rows keep their place in the
                    // VerticalLayoutGroup even while empty.
                    var rootGo = G.ResourceManager.Instantiate(FarmlandDialogItemRootPrefab, scrollRect.content.transform);
                    rootGo.GetComponent<IfNewFarmlandDialogRootItem>().FarmlandId = farmlandData.Id;
                    farmlandDialogRootItems.Add(rootGo);
                }

                // 아이템을 만들기전 풀에서 각 itemType에 맞는 금괏속 항목을 찾는다.
                var go = poolComponent.PeekNewFarmlandDialogItem(farmlandData.Id);

                // null인 경우 새로 금괏속 항목을 만든다.
                if (go == null)
                {
                    go = InstantiateFarmlandItem(farmlandData);
                }
                else // null이 아닌경우 비교해서 어짜피 들어갈 아이템이 다르면 그냥 새로 생성한다. Lock이 Normal로 바뀌는 경우 주로 발생한다.
                {
                    var itemType = GetItemType(farmlandData);
                    var exitItemType = go.GetComponent<IfNewFarmlandDialogItem>().Type;
                    if (itemType != exitItemType)
                    {
                        // The replacement is built from the current state, so its Type now equals
                        // itemType and later reuse comparisons match.
                        go = InstantiateFarmlandItem(farmlandData);

                        // 풀에서 찾은 항목이 어짜피 다른 항목이므로 필요없어서 풀에서 제거한다.
                        poolComponent.RemoveNewFarmlandDialogItem(farmlandData.Id);
                    }
                }

                // 구매 가능한 항목에 버튼 핸들러를 연결한다. IsBuyButtonHandlerAttached 체크로 한번만 연결한다.
                var itemComponent = go.GetComponent<IfNewFarmlandDialogItem>();
                // Without the flag, a pooled Normal item reused on a later show would gain a
                // second listener, and one click would run the purchase logic twice; a freshly
                // instantiated item starts with the flag cleared.
                if (itemComponent.Type == NewFarmlandDialogItemType.Normal && !itemComponent.IsBuyButtonHandlerAttached)
                {
                    AddBuyButtonHandler(go, farmlandData.Id);
                    itemComponent.IsBuyButtonHandlerAttached = true;
                }

                farmlandDialogItemGoTable[farmlandData.Id] = go;

                // Every item, new or reused, goes back to the pool right away; rows receive
                // content only through AdjustItemVisibility, which takes items out of the pool by
                // farmland id.
                poolComponent.ReleaseNewFarmlandDialogItemToPool(go.GetComponent<IfNewFarmlandDialogItem>());

                // The coroutine waits one frame so the layout has positioned the new rows before
                // their rectangles are tested against the viewport.
                StartCoroutine(ProcessAdjustItemVisibility());
            }

            // 마지막 스크롤 위치 복원
            scrollRectRt.anchoredPosition = new Vector2(scrollRectRt.anchoredPosition.x, LastScrollPos);
        }

        /// <summary>
        /// Checks are ordered: an owned farmland is Exist even if its unlock condition now fails,
        /// Lock needs both a non-None unlock type and a failed unlock check, and everything else is
        /// Normal. OnShow compares this result with a pooled item's stored Type to decide whether
        /// the item can be reused.
        /// </summary>
        public static NewFarmlandDialogItemType GetItemType(FarmlandData farmlandData)
        {
            // History에 남아있다면 기존에 보유한 적이 있으므로 Exist
            if (G.MainContext.IsExistFarmland(farmlandData.Id))
            {
                return NewFarmlandDialogItemType.Exist;
            }
            // 언락 체크
            else if (farmlandData.UnlockType != FarmlandUnlockType.None && !G.MainContext.CheckUnlockNewFarmland(farmlandData))
            {
                return NewFarmlandDialogItemType.Lock;
            }
            else
            {
                return NewFarmlandDialogItemType.Normal;
            }
        }

        /// <summary>
        /// Builds a fresh item from one of three prefabs chosen by GetItemType, stamps it with the
        /// farmland id, the type and a cleared handler flag, and fills its labels; every figure on
        /// the Normal item is computed for level 1. The buy listener is not attached here; OnShow
        /// does that.
        /// </summary>
        public static GameObject InstantiateFarmlandItem(FarmlandData farmlandData)
        {
            GameObject go;

            var itemType = GetItemType(farmlandData);
            if (itemType == NewFarmlandDialogItemType.Exist)
            {
                ////////////////////////////////////////////////////  이미 가지고 있는 자원
                go = G.ResourceManager.Instantiate("Prefab/Ui/Dialog/NewFarmlandDialogExistItem");

                go.name = farmlandData.Name;

                {
                    var itemComponent = go.GetComponent<IfNewFarmlandDialogItem>();
                    itemComponent.FarmlandId = farmlandData.Id;
                    itemComponent.IsBuyButtonHandlerAttached = false;
                    itemComponent.Type = NewFarmlandDialogItemType.Exist;
                }

                // 자원 이미지
                var farmlandImage = go.transform.Find("FarmlandImage").GetComponent<Image>();
                // The sprite path is built from the farmland id, and the same lookup is repeated
                // in each branch.
                farmlandImage.sprite = G.ResourceManager.LoadSprite(string.Format("Ui/Farmland/{0}", farmlandData.Id));

                // 가격 변동
                var priceVariationGo = go.transform.Find("VariationPrice/Text");
                // PriceVariationMaxRate is a fraction shown as a percent, e.g. 0.5 becomes "50%".
                priceVariationGo.GetComponent<TextLocalizer>().Text = string.Format("{0}%", farmlandData.PriceVariationMaxRate * 100.0f);

                // 이름
                var marketShopNameGo = go.transform.Find("ProductNameText");
                var marketShopNameTextLocalizer = marketShopNameGo.GetComponent<TextLocalizer>();
                // The name is wrapped in the same #sb(...) form that StringBag.Translate receives
                // elsewhere in this class.
                marketShopNameTextLocalizer.Text = string.Format("#sb({0})", farmlandData.Name);
            }
            else if (itemType == NewFarmlandDialogItemType.Lock)
            {
                ////////////////////////////////////////////////////  잠김 상태
                go = G.ResourceManager.Instantiate("Prefab/Ui/Dialog/NewFarmlandDialogLockItem");

                go.name = farmlandData.Name;

                {
                    var itemComponent = go.GetComponent<IfNewFarmlandDialogItem>();
                    itemComponent.FarmlandId = farmlandData.Id;
                    itemComponent.IsBuyButtonHandlerAttached = false;
                    itemComponent.Type = NewFarmlandDialogItemType.Lock;
                }

                // 자원 이미지
                var farmlandImage = go.transform.Find("FarmlandImage").GetComponent<Image>();
                farmlandImage.sprite = G.ResourceManager.LoadSprite(string.Format("Ui/Farmland/{0}", farmlandData.Id));

                // 가격 변동
                var priceVariationGo = go.transform.Find("VariationPrice/Text");
                priceVariationGo.GetComponent<TextLocalizer>().Text = string.Format("{0}%", farmlandData.PriceVariationMaxRate * 100.0f);

                // 잠김 텍스트
                var lockTextGo = go.transform.Find("LockText");
                var lockTextlocalizer = lockTextGo.GetComponent<TextLocalizer>();
                // For Arabic the regular lock text is hidden and ArabicLockText is shown instead;
                // lockTextlocalizer is repointed so the switch below writes into whichever object
                // is visible.
                if (G.MainContext.Language == Language.Arabic)
                {
                    lockTextGo.gameObject.SetActive(false);

                    lockTextGo = go.transform.Find("ArabicLockText");
                    lockTextlocalizer = lockTextGo.GetComponent<TextLocalizer>();
                    lockTextGo.gameObject.SetActive(true);
                }

                // Unlock types without a case here leave the lock text as the prefab provides it.
                switch (farmlandData.UnlockType)
                {
                    case FarmlandUnlockType.MyAsset:
                        lockTextlocalizer.Text = G.StringBag.TranslateFormat("#sb(NeedMyAssetMent_s)", StringHelper.NumberToUnitFormat(farmlandData.UnlockValueDec, 7, 4, true));
                        break;
                    case FarmlandUnlockType.LowGradeLevel:
                        // The message names the previous grade's farmland in the same family,
                        // found through the representative id; at grade 1 or below there is no
                        // previous grade, so the text is left untouched.
                        var grade1 = G.MainContext.GetFarmlandGrade(farmlandData.Id);
                        if (grade1 > 1)
                        {
                            var farmlandReprId = G.MainContext.GetFarmlandReprId(farmlandData.Id);
                            var prevFarmlandData = FarmlandData.Table.GetFarmlandDataByGrade(farmlandReprId, grade1 - 1);
                            lockTextlocalizer.Text = G.StringBag.TranslateFormat("#sb(NeedUpgradeMent_sd)", G.StringBag.Translate(string.Format("#sb({0})", prevFarmlandData.Name)), farmlandData.UnlockValueDec);
                        }
                        break;
                    // The four SellFarmland cases differ only in the level number passed as the
                    // first format argument.
                    case FarmlandUnlockType.SellFarmlandLv10:
                        lockTextlocalizer.Text = G.StringBag.TranslateFormat("#sb(NeedSellFarmland_dd)", 10, farmlandData.UnlockValueDec);
                        break;
                    case FarmlandUnlockType.SellFarmlandLv20:
                        lockTextlocalizer.Text = G.StringBag.TranslateFormat("#sb(NeedSellFarmland_dd)", 20, farmlandData.UnlockValueDec);
                        break;
                    case FarmlandUnlockType.SellFarmlandLv30:
                        lockTextlocalizer.Text = G.StringBag.TranslateFormat("#sb(NeedSellFarmland_dd)", 30, farmlandData.UnlockValueDec);
                        break;
                    case FarmlandUnlockType.SellFarmlandLv40:
                        lockTextlocalizer.Text = G.StringBag.TranslateFormat("#sb(NeedSellFarmland_dd)", 40, farmlandData.UnlockValueDec);
                        break;
                    case FarmlandUnlockType.Jackpot:
                        // {0:N0} gives group separators and no decimals, e.g. 12345 as "12,345"
                        // under an English-style culture.
                        lockTextlocalizer.Text = G.StringBag.TranslateFormat("#sb(NeedJackpot_d)", string.Format("{0:N0}", farmlandData.UnlockValueDec));
                        break;
                    case FarmlandUnlockType.AdWatch:
                        lockTextlocalizer.Text = G.StringBag.TranslateFormat("#sb(NeedAdWatch_d)", string.Format("{0:N0}", farmlandData.UnlockValueDec));
                        break;
                    case FarmlandUnlockType.MaxLevel:
                        lockTextlocalizer.Text = G.StringBag.TranslateFormat("#sb(NeedMaxLevel_d)", string.Format("{0:N0}", farmlandData.UnlockValueDec));
                        break;
                }
            }
            else
            {
                ////////////////////////////////////////////////////  일반 상태
                go = G.ResourceManager.Instantiate("Prefab/Ui/Dialog/NewFarmlandDialogNormalItem");

                go.name = farmlandData.Name;

                {
                    var itemComponent = go.GetComponent<IfNewFarmlandDialogItem>();
                    itemComponent.FarmlandId = farmlandData.Id;
                    itemComponent.IsBuyButtonHandlerAttached = false;
                    itemComponent.Type = NewFarmlandDialogItemType.Normal;
                }

                // 자원 이미지
                var farmlandImage = go.transform.Find("FarmlandImage").GetComponent<Image>();
                farmlandImage.sprite = G.ResourceManager.LoadSprite(string.Format("Ui/Farmland/{0}", farmlandData.Id));

                // 가격 변동
                var priceVariationGo = go.transform.Find("VariationPrice/Text");
                priceVariationGo.GetComponent<TextLocalizer>().Text = string.Format("{0}%", farmlandData.PriceVariationMaxRate * 100.0f);

                // 이름
                var marketShopNameGo = go.transform.Find("ProductNameText");
                var marketShopNameTextLocalizer = marketShopNameGo.GetComponent<TextLocalizer>();
                marketShopNameTextLocalizer.Text = string.Format("#sb({0})", farmlandData.Name);

                // All three values are for level 1 and feed the labels below.
                var calProductPrice = GameCalculator.CalcProductDefaultPrice(farmlandData, 1);
                var calProductSecond = GameCalculator.CalcProductSecond(farmlandData, 1);
                var calStorageSize = GameCalculator.CalcStorageSize(farmlandData, 1);

                // 창고 모두 채우는 시간
                var productFullTimeGo = go.transform.Find("ProductFullTimeText").gameObject;
                // Time to fill storage is seconds per product times storage size, rounded to whole
                // seconds; e.g. 2.5 s and a size of 40 give 100 s.
                productFullTimeGo.GetComponent<TextLocalizer>().Text = StringHelper.TimeSpanToString(new TimeSpan(0, 0, Mathf.RoundToInt(calProductSecond * calStorageSize)));

                // 창고 모두 채우는 가격
                var maxStoragePriceGo = go.transform.Find("MaxStoragePriceText").gameObject;
                // Full-storage value is the level-1 unit price times storage size, prefixed with a
                // dollar sign.
                maxStoragePriceGo.GetComponent<TextLocalizer>().Text = string.Format("${0}", StringHelper.NumberToUnitFormat(calProductPrice * calStorageSize, 7, 4, true));

                // 시간당 가격
                var marketPriceGo = go.transform.Find("MarketPriceText").gameObject;
                // Per-minute income is price × 60 / seconds per product, rounded by Math.Round's
                // default to-even rule; e.g. price 3 and 2.5 s give 72.
                marketPriceGo.GetComponent<TextLocalizer>().Text = G.StringBag.TranslateFormat("#sb(PerMinute_d)", StringHelper.NumberToUnitFormat(Math.Round(calProductPrice * 60 / (decimal)calProductSecond), 7, 4, true));

                // 건설하는데 필요한 시간
                var buildTimeGo = go.transform.Find("BuildTimeText").gameObject;
                buildTimeGo.GetComponent<TextLocalizer>().Text = StringHelper.TimeSpanToString(new TimeSpan(0, 0, GameCalculator.CalcFarmlandBuildSecond(farmlandData, 1)));

                // 구매버튼
                var buyButtonGo = go.transform.Find("BuyButton").gameObject;
                var buyButtonComponent = buyButtonGo.GetComponent<Button>();
                buyButtonComponent.interactable = true;

                // 구매 가격
                var isPurchaseGem = farmlandData.PurchaseGemValue > 0;
                // A positive PurchaseGemValue makes this a gem purchase: the gem count is shown as
                // a whole number with the gem icon. Otherwise the level-1 cash cost is shown in
                // unit format with the icon hidden; the click handler applies the same test.
                var buildCost = isPurchaseGem ? farmlandData.PurchaseGemValue : GameCalculator.CalcFarmlandBuildCost(farmlandData, 1);
                var buyValueGo = buyButtonComponent.transform.Find("Text").gameObject;
                var buyValueGoTextLocalizer = buyValueGo.GetComponent<TextLocalizer>();
                buyValueGoTextLocalizer.Text = isPurchaseGem ? decimal.ToInt32(buildCost).ToString() : StringHelper.NumberToUnitFormat(buildCost, 7, 4, true);
                var gemImageGo = buyButtonComponent.transform.Find("GemImage").gameObject;
                gemImageGo.SetActive(isPurchaseGem);
            }

            return go;
        }

        /// <summary>
        /// Returns every item not already sitting in the pool, meaning those currently parented
        /// into visible rows, then records the scroll offset.
        /// </summary>
        public override void OnHide()
        {
            base.OnHide();

            var poolComponent = guiObjectPool.GetComponent<GuiObjectPool>();

            foreach (var kv in farmlandDialogItemGoTable)
            {
                var itemComponent = kv.Value.GetComponent<IfNewFarmlandDialogItem>();

                // 풀에 이미 release 되어 있다면 하지 않는다.
                if (poolComponent.PeekNewFarmlandDialogItem(itemComponent.FarmlandId) != null)
                {
                    continue;
                }

                poolComponent.ReleaseNewFarmlandDialogItemToPool(itemComponent);
            }

            // Read after the items are returned so the next OnShow restores the same offset.
            LastScrollPos = scrollRectRt.anchoredPosition.y;
        }

        private void OnClickCloseButton()
        {
            this.Hide();
        }

        /// <summary>
        /// Attaches a click listener that captures only the farmland id, so the data and cost are
        /// looked up again at click time. Checks run in order: gem or cash balance, then free land,
        /// then the purchase itself; each failure shows a confirm dialog and stops.
        /// </summary>
        private void AddBuyButtonHandler(GameObject item, int farmlandId)
        {
            // 농장 신축 다이얼 로그를 모두 숨기는 액션
            Action newFarmlandDialogHide = () =>
            {
                // The loop covers every child of the dialog root, so closing does not depend on
                // which instance owns the clicked item.
                for (int i = 0; i < G.UiManager.GuiDialogRoot.transform.childCount; ++i)
                {
                    var child = G.UiManager.GuiDialogRoot.transform.GetChild(i);
                    var dialog = child.GetComponent<IfNewFarmlandDialog>();
                    if (dialog)
                    {
                        dialog.Hide();
                    }
                }
            };

            var buyButtonGo = item.transform.Find("BuyButton").gameObject;
            var buyButton = buyButtonGo.GetComponent<Button>();
            if (buyButton != null)
            {
                buyButton.onClick.AddListener(() =>
                {
                    var farmlandData = FarmlandData.Table.Get(farmlandId);

                    // 가격 체크
                    if (farmlandData.PurchaseGemValue > 0)
                    {
                        var needGem = farmlandData.PurchaseGemValue;
                        if (G.MainContext.GetGem() < needGem)
                        {
                            IfConfirmDialog.ShowConfirmDialog("#sb(Confirm)", "#sb(NotEnoughGem1)", "#sb(OK)");
                            return;
                        }
                    }
                    else
                    {
                        var needCash = GameCalculator.CalcFarmlandBuildCost(farmlandData, 1);
                        if (G.MainContext.GetReadyMoney() < needCash)
                        {
                            IfConfirmDialog.ShowConfirmDialog("#sb(Confirm)", "#sb(NeedMoreCash)", "#sb(OK)");
                            return;
                        }
                    }

                    // 빈땅 있는지 체크
                    if (G.MainContext.GetTotalEmptyFarmlandCount() <= G.MainContext.GetFarmlandCount())
                    {
                        // Land counts as full when GetTotalEmptyFarmlandCount is at most
                        // GetFarmlandCount, e.g. 5 and 5. The Move button closes the dialogs and
                        // raises a page change with Index -1.
                        IfConfirmDialog.ShowConfirmDialog("#sb(Confirm)", "#sb(NotEnoughEmptyFarmland)", "#sb(Move)", () =>
                        {
                            newFarmlandDialogHide();
                            G.GameEventSystem.TriggerEvent(new GeFarmlandPageChange { Index = -1 });
                        });
                        return;
                    }

                    // BuyFarmland runs only after every check has passed; the dialogs close only
                    // on success, and a false result leaves them open under the failure message.
                    if (!G.MainContext.BuyFarmland(farmlandData))
                    {
                        IfConfirmDialog.ShowConfirmDialog("#sb(Confirm)", "#sb(FailedFarmlandBuy)", "#sb(OK)");
                        return;
                    }
                    else
                    {
                        // 창을 닫는다.
                        newFarmlandDialogHide();
                    }
                });
            }
        }

        private void OnItemListScrollRectValueChanged(Vector2 pos)
        {
            AdjustItemVisibility();
        }

        /// <summary>
        /// Defers one frame so freshly created rows have their layout positions before visibility
        /// is measured.
        /// </summary>
        private IEnumerator ProcessAdjustItemVisibility()
        {
            yield return null;
            AdjustItemVisibility();
        }

        /// <summary>
        /// Compares each row's world-space rectangle with the viewport's. An overlapping empty row
        /// takes its item from the pool by farmland id, and a row outside the view hands its child
        /// back. Rows already filled or already empty are left alone, so repeated calls while
        /// scrolling do no extra work.
        /// </summary>
        private void AdjustItemVisibility()
        {
            var poolComponent = guiObjectPool.GetComponent<GuiObjectPool>();

            var viewRect = MathHelper.CalcNaiveRectInWorldSpace(viewport.GetComponent<RectTransform>());

            foreach (var rootGo in farmlandDialogRootItems)
            {
                var rootItemComponent = rootGo.GetComponent<IfNewFarmlandDialogRootItem>();
                var itemRect = MathHelper.CalcNaiveRectInWorldSpace(rootGo.GetComponent<RectTransform>());

                if (viewRect.Overlaps(itemRect))
                {
                    if (rootGo.transform.childCount == 0)
                    {
                        var newFarmlandDialogItemGo = poolComponent.GetNewFarmlandDialogItemFromPool(rootItemComponent.FarmlandId, rootGo);

                        // FarmlandImage 는 크기를 강제 조정해준다.
                        var farmlandImage = newFarmlandDialogItemGo.transform.Find("FarmlandImage").GetComponent<Image>();
                        farmlandImage.SetNativeSize();
                        var farmlandSize = farmlandImage.rectTransform.sizeDelta;
                        // Width is fixed at 120 and height scaled to keep the sprite's aspect;
                        // e.g. a native 240×180 sprite becomes 120×90.
                        farmlandImage.rectTransform.sizeDelta = new Vector2(120, farmlandSize.y * 120 / farmlandSize.x);
                    }
                }
                else
                {
                    if (rootGo.transform.childCount > 0)
                    {
                        // Only the first child is treated as the row's item.
                        var itemGoInRoot = rootGo.transform.GetChild(0).GetComponent<IfNewFarmlandDialogItem>();
                        poolComponent.ReleaseNewFarmlandDialogItemToPool(itemGoInRoot);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the content offset to the row's position at the farmland's table index, assuming
        /// every row is at its minimum height; e.g. min height 200, spacing 10 and index 3 give a y
        /// of 630. An id of 0 leaves the scroll untouched.
        /// </summary>
        public void MoveItemPosition(int farmlandId)
        {
            if (farmlandId == 0)
            {
                return;
            }

            var index = FarmlandData.Table.DataList.FindIndex(data => data.Id == farmlandId);
            scrollRectRt.anchoredPosition = new Vector2(scrollRectRt.anchoredPosition.x, (itemMinHeight + contentSpacing) * index);
        }
    }
}
