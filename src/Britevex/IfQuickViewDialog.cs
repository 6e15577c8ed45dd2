/*
 * Fills a scrollable list with one item per farmland slot each time the dialog is shown, and keeps
 * those items in step with game events while the dialog is enabled. OnShow builds built-farmland
 * items first, in the order of the sorted list, then empty or locked slots. It records each built
 * item by farmland id. The four event handlers look up the item by that id and pass an icon and a
 * show flag to IconAnimation. A slot's GoButton sends a page-change event with the slot index and
 * closes the dialog.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Britevex
{
    public class IfQuickViewDialog : UiDialog
    {
        public GameObject QuickViewDialogItemPrefab;
        private ScrollRect scrollRect;
        /// <summary>
        /// Filled only by OnShow and only for built farmlands; events for ids not in it are
        /// ignored.
        /// </summary>
        private Dictionary<int, GameObject> farmlandIdToGameObject = new Dictionary<int, GameObject>();

        protected override void Awake()
        {
            base.Awake();

            var closeButton = transform.Find("CloseButton").GetComponent<Button>();
            closeButton.onClick.AddListener(OnClickCloseButton);

            scrollRect = transform.Find("FarmlandList").GetComponent<ScrollRect>();
        }

        private void OnEnable()
        {
            // Each registration is undone by the matching call in OnDisable, so events only reach
            // the dialog while it is enabled.
            G.GameEventSystem.RegisterHandler(typeof(GeBuildedFarmland), OnGeBuildedFarmland);
            G.GameEventSystem.RegisterHandler(typeof(GeUpgradeFarmland), OnGeUpgradeFarmland);
            G.GameEventSystem.RegisterHandler(typeof(GeProductHarvested), OnGeProductHarvested);
            G.GameEventSystem.RegisterHandler(typeof(GeRegularCustomerNotify), OnGeRegularCustomerNotify);
        }

        private void OnDisable()
        {
            G.GameEventSystem.UnregisterHandler(typeof(GeBuildedFarmland), OnGeBuildedFarmland);
            G.GameEventSystem.UnregisterHandler(typeof(GeUpgradeFarmland), OnGeUpgradeFarmland);
            G.GameEventSystem.UnregisterHandler(typeof(GeProductHarvested), OnGeProductHarvested);
            G.GameEventSystem.UnregisterHandler(typeof(GeRegularCustomerNotify), OnGeRegularCustomerNotify);
        }

        private void OnClickCloseButton()
        {
            Hide();
        }

        private void OnGeBuildedFarmland(GameEvent arg)
        {
            var e = arg as GeBuildedFarmland;

            GameObject goObj;
            // Only farmlands that already have a list item react; the icon shows while the
            // farmland is in the Build state and hides otherwise.
            if (farmlandIdToGameObject.TryGetValue(e.Farmland.FarmlandData.Id, out goObj))
            {
                IconAnimation(goObj.transform.Find("UpgradeIcon").gameObject,
                              e.Farmland.GetWorkData().State == Farmland.WorkState.Build);
            }
        }

        private void OnGeUpgradeFarmland(GameEvent arg)
        {
            var e = arg as GeUpgradeFarmland;

            GameObject goObj;
            if (farmlandIdToGameObject.TryGetValue(e.Farmland.FarmlandData.Id, out goObj))
            {
                // Same lookup as the build handler, but the icon shows only while the work state
                // is Upgrade.
                IconAnimation(goObj.transform.Find("UpgradeIcon").gameObject,
                              e.Farmland.GetWorkData().State == Farmland.WorkState.Upgrade);
            }
        }

        private void OnGeProductHarvested(GameEvent arg)
        {
            var e = arg as GeProductHarvested;

            GameObject goObj;
            if (farmlandIdToGameObject.TryGetValue(e.Farmland.FarmlandData.Id, out goObj))
            {
                // The warehouse icon follows the warehouse's full flag after each harvest.
                IconAnimation(goObj.transform.Find("WarehouseIcon").gameObject,
                              e.Farmland.GetWarehouse().IsFull);
            }
        }

        private void OnGeRegularCustomerNotify(GameEvent arg)
        {
            var e = arg as GeRegularCustomerNotify;

            GameObject goObj;
            if (farmlandIdToGameObject.TryGetValue(e.Farmland.FarmlandData.Id, out goObj))
            {
                // The customer icon follows whether the regular customer is currently appearing.
                IconAnimation(goObj.transform.Find("CustomerIcon").gameObject,
                              e.Farmland.GetRegularCustomer().IsAppear);
            }
        }

        public override void OnShow(object param)
        {
            //농토 목록
            var farmlandList = G.MainContext.GetSortedFarmlandList();

            //비어있는 농토 수.
            var totalEmptyFarmlandCount = G.MainContext.GetTotalEmptyFarmlandCount();

            //농토 토지 갯수에 맞게 추가.
            for (var i = 0; i < GameConst.Data.FarmlandMaxCount + G.MainContext.GetPurchaseEmptyFarmlandCount(); i++)
            {
                // Slot count example: with a maximum of 5 and 2 purchased empty slots the loop
                // creates 7 items, and the first farmlandList.Count of them are built farmlands.
                var goObj = G.ResourceManager.Instantiate(QuickViewDialogItemPrefab, scrollRect.content);

                if (i < farmlandList.Count) //빌드된 농토라면...
                {
                    var farmland = farmlandList[i];

                    // Dictionary.Add throws if an id is already mapped, so each farmland id can be
                    // added only once.
                    farmlandIdToGameObject.Add(farmland.FarmlandData.Id, goObj);
                    
                    var image = goObj.transform.Find("Farmland/Image").GetComponent<Image>();
                    image.sprite = G.ResourceManager.LoadSprite(string.Format("Ui/Farmland/{0}",farmland.FarmlandData.Id));
                    image.SetNativeSize();
                    // Applied after SetNativeSize, so every farmland sprite is shrunk by the same
                    // factor from its own pixel size.
                    image.rectTransform.localScale = Vector3.one * 0.36f;
                    
                    var levelText = goObj.transform.Find("Farmland/LevelText").GetComponent<TextLocalizer>();
                    levelText.Text = G.StringBag.TranslateFormat("#sb(Level_d)", farmland.CurrentLevel);

                    // Text turns red once the farmland has reached its data's maximum level.
                    if (farmland.CurrentLevel == farmland.FarmlandData.MaxLevel)
                    {
                        levelText.TextUi.color = Color.red;
                    }

                    // While building or upgrading, only the upgrade icon is shown; the customer
                    // and warehouse icons are suppressed.
                    var isBuildOrUpgradeState = farmland.GetWorkData().IsBuildOrUpgradeState;
                    goObj.transform.Find("UpgradeIcon").gameObject.SetActive(isBuildOrUpgradeState);
                    goObj.transform.Find("CustomerIcon").gameObject.SetActive(!isBuildOrUpgradeState && farmland.GetRegularCustomer().IsAppear);
                    goObj.transform.Find("WarehouseIcon").gameObject.SetActive(!isBuildOrUpgradeState && farmland.GetWarehouse().IsFull);
                }
                else //비어있는 농토라면...
                {
                    goObj.transform.Find("Farmland").gameObject.SetActive(false);
                    goObj.transform.Find("UpgradeIcon").gameObject.SetActive(false);
                    goObj.transform.Find("CustomerIcon").gameObject.SetActive(false);
                    goObj.transform.Find("WarehouseIcon").gameObject.SetActive(false);
                    
                    var emptyFarmlandGo = goObj.transform.Find("EmptyFarmland");
                    emptyFarmlandGo.gameObject.SetActive(true);

                    // i counts from zero across built slots too. With 3 built,
                    // totalEmptyFarmlandCount 5 and 7 slots, slots 3 and 4 show AddImage and slots
                    // 5 and 6 show LockImage.
                    emptyFarmlandGo.Find("AddImage").gameObject.SetActive(i < totalEmptyFarmlandCount);
                    emptyFarmlandGo.Find("LockImage").gameObject.SetActive(i >= totalEmptyFarmlandCount);
                }

                // A fresh copy per iteration gives each button's lambda its own index rather than
                // the loop variable's final value.
                var capturedIdx = i;
                // Only slots below totalEmptyFarmlandCount get a click listener; built slots get
                // one too when their index is below that count.
                if (i < totalEmptyFarmlandCount)
                {
                    //이동 버튼.
                    var goButton = goObj.transform.Find("GoButton").GetComponent<Button>();
                    goButton.onClick.AddListener(() => OnClickGoButton(capturedIdx));
                }
            }
        }
        
        private void OnClickGoButton(int index)
        {
            // The slot index is sent as the page index, then the dialog closes.
            G.GameEventSystem.TriggerEvent(
                new GeFarmlandPageChange {Index = index}
            );

            Hide();
        }

        /// <summary>
        /// Acts only when the icon's active state must change. Showing activates the icon and grows
        /// it from zero to full scale over 0.5 seconds with an elastic ease. Hiding shrinks it to
        /// zero over 0.5 seconds and deactivates it in a callback, so the icon stays active while
        /// it shrinks.
        /// </summary>
        private void IconAnimation(GameObject iconGo, bool isShow)
        {
            if (isShow)
            {
                if (!iconGo.activeSelf)
                {
                    iconGo.SetActive(true);

                    iconGo.transform.localScale = Vector3.zero;
                    iconGo.transform.DOScale(1f, 0.5f).SetEase(Ease.OutElastic);
                }
            }
            else
            {
                if (iconGo.activeSelf)
                {
                    var seq = DOTween.Sequence();
                    seq.Append(iconGo.transform.DOScale(0f, 0.5f)).AppendCallback(delegate() { iconGo.SetActive(false); });
                }
            }
        }
    }
}
