/*
 * Shows one farmland's management screen: its picture, name, level, earnings per minute, customer
 * price range and maximum level, a side-by-side of current and next-level stats, the upgrade cost
 * and the sell price. It also lets the player upgrade, sell or page to a neighbouring farmland.
 * Awake looks up every child widget by a fixed path and wires the buttons, and Setup fills those
 * widgets from a Farmland using GameCalculator. Paging, by the arrow buttons or a horizontal swipe
 * in Update, never calls Setup directly: it raises GeFarmlandPageChange with the neighbour's
 * index. While enabled, the dialog waits for GeCurrentFarmlandChanged and re-runs Setup with the
 * farmland that event carries.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace Britevex
{
    // 관리 화면. 농장지 정보를 표현하고 업그레이드 및 팔기가 가능
	public class IfManagementDialog : UiDialog
    {
        private Image farmlandImage;
        private TextLocalizer levelText;
        private TextLocalizer nameText;
        private TextLocalizer efficiencyText;
        private TextLocalizer customerPriceText;
        private TextLocalizer maxLevelText;
        private TextLocalizer currentLevelText;
        private GameObject arrow;
        private TextLocalizer upgradeLevelText;
        private TextLocalizer currentMaxStoragePriceText;
        private TextLocalizer upgradeMaxStoragePriceText;
        private TextLocalizer currentProductFullTimeText;
        private TextLocalizer upgradeProductFullTimeText;
        private TextLocalizer currentEfficiencyText;
        private TextLocalizer upgradeEfficiencyText;
        private TextLocalizer buildTimeText;
        private GameObject farmlandLeftMove;
        private GameObject farmlandRightMove;
        private GameObject maxLevelGo;
        private Button upgradeButton;
        private TextLocalizer upgradeCostText;
        private Button sellButton;
        private TextLocalizer sellPriceText;

        /// <summary>
        /// Farmland last passed to Setup. The upgrade and sell handlers act on it, so Setup must
        /// run before either button is pressed.
        /// </summary>
        private Farmland farmland;
        private Vector2 pressMousePos;

        public IfManagementDialog()
        {
        }

        protected override void Awake()
        {
            base.Awake();

            // Every path below must match the prefab hierarchy. If a child is missing, Find
            // returns null and the chained GetComponent call throws, which ends Awake early.
            var closeButton = transform.Find("CloseButton").GetComponent<Button>();
            closeButton.onClick.AddListener(OnClickCloseButton);

            farmlandImage = transform.Find("DetailInfo/FarmlandImage/Image").GetComponent<Image>();
            levelText = transform.Find("DetailInfo/LevelText").GetComponent<TextLocalizer>();

            // Arabic has its own name label. Exactly one of the two labels is left active, and
            // nameText points to that one, so Setup always writes to the visible label.
            if (G.MainContext.Language == Language.Arabic)
            {
                nameText = transform.Find("DetailInfo/ArabicNameText").GetComponent<TextLocalizer>();
                nameText.gameObject.SetActive(true);
                transform.Find("DetailInfo/NameText").gameObject.SetActive(false);
            }
            else
            {
                nameText = transform.Find("DetailInfo/NameText").GetComponent<TextLocalizer>();
                nameText.gameObject.SetActive(true);
                transform.Find("DetailInfo/ArabicNameText").gameObject.SetActive(false);
            }

            efficiencyText = transform.Find("DetailInfo/Info/Efficiency/ValueText").GetComponent<TextLocalizer>();
            customerPriceText = transform.Find("DetailInfo/Info/CustomerPrice/ValueText").GetComponent<TextLocalizer>();
            maxLevelText = transform.Find("DetailInfo/Info/MaxLevel/ValueText").GetComponent<TextLocalizer>();

            currentLevelText = transform.Find("Upgrade/Level/CurrentText").GetComponent<TextLocalizer>();
            arrow = transform.Find("Upgrade/Level/ArrowImage").gameObject;
            upgradeLevelText = transform.Find("Upgrade/Level/UpgradeText").GetComponent<TextLocalizer>();
            currentMaxStoragePriceText = transform.Find("Upgrade/MaxStoragePrice/CurrentText").GetComponent<TextLocalizer>();
            upgradeMaxStoragePriceText = transform.Find("Upgrade/MaxStoragePrice/UpgradeText").GetComponent<TextLocalizer>();
            currentProductFullTimeText = transform.Find("Upgrade/ProductFullTime/CurrentText").GetComponent<TextLocalizer>();
            upgradeProductFullTimeText = transform.Find("Upgrade/ProductFullTime/UpgradeText").GetComponent<TextLocalizer>();
            currentEfficiencyText = transform.Find("Upgrade/Efficiency/CurrentText").GetComponent<TextLocalizer>();
            upgradeEfficiencyText = transform.Find("Upgrade/Efficiency/UpgradeText").GetComponent<TextLocalizer>();
            buildTimeText = transform.Find("Upgrade/BuildTime/TimeText").GetComponent<TextLocalizer>();

            // The arrow GameObjects are kept so Update can hide the left one on the first farmland
            // and the right one on the last.
            farmlandLeftMove = transform.Find("FarmlandMove/LeftButton").gameObject;
            var farmlandLeftMoveButton = transform.Find("FarmlandMove/LeftButton").GetComponent<Button>();
            farmlandLeftMoveButton.onClick.AddListener(OnClickFarmlandLeftMove);
            farmlandRightMove = transform.Find("FarmlandMove/RightButton").gameObject;
            var farmlandRightMoveButton = transform.Find("FarmlandMove/RightButton").GetComponent<Button>();
            farmlandRightMoveButton.onClick.AddListener(OnClickFarmlandRightMove);

            maxLevelGo = transform.Find("MaxLevel").gameObject;
            upgradeButton = transform.Find("UpgradeButton").GetComponent<Button>();
            upgradeButton.onClick.AddListener(OnClickUpgradeButton);
            upgradeCostText = transform.Find("UpgradeButton/ValueText").GetComponent<TextLocalizer>();

            sellButton = transform.Find("SellButton").GetComponent<Button>();
            sellButton.onClick.AddListener(OnClickSellButton);
            sellPriceText = transform.Find("SellButton/ValueText").GetComponent<TextLocalizer>();
        }

        private void OnEnable()
        {
            // The handler is registered here and removed in OnDisable, so the dialog only reacts
            // to farmland changes while it is shown. The two calls must stay paired so that
            // re-enabling does not add a second handler.
            G.GameEventSystem.RegisterHandler(typeof(GeCurrentFarmlandChanged), OnGeCurrentFarmlandChanged);
        }

        private void Update()
        {
            // When more than one modal is counted, for example the sell dialog opened by
            // ProcessSellFarmland on top of this one, arrow updates and swipes are skipped.
            if (G.UiManager.GetModalCount(false) > 1)
            {
                return;
            }

            if (G.MainContext.CurrentFarmland != null)
            {
                // The position comes from the sorted list, so left and right follow that order.
                // FindIndex gives -1 if the current farmland is not in the list.
                var index = G.MainContext.GetSortedFarmlandList().FindIndex(f => f == G.MainContext.CurrentFarmland);

                // With 3 farmlands, index 0 shows only the right arrow, index 2 shows only the
                // left, and index 1 shows both.
                farmlandLeftMove.SetActive(index != 0);
                farmlandRightMove.SetActive(index != G.MainContext.GetFarmlandCount() - 1);

                if (Input.touchCount > 0)
                {
                    // deltaPosition is the first touch's movement since the previous frame. A
                    // rightward drag faster than 10 units per frame, for example +15, pages to the
                    // previous farmland, like pulling a page across; a leftward one pages to the
                    // next.
                    if (Input.touches[0].deltaPosition.x > 10)
                    {
                        FarmlandMove(true);
                        return;
                    }
                }

                if (Input.touchCount > 0)
                {
                    if (Input.touches[0].deltaPosition.x < -10)
                    {
                        FarmlandMove(false);
                    }
                }
            }
        }

        private void OnDisable()
        {
            G.GameEventSystem.UnregisterHandler(typeof(GeCurrentFarmlandChanged), OnGeCurrentFarmlandChanged);
        }

        private void OnClickFarmlandLeftMove()
        {
            FarmlandMove(true);
        }

        private void OnClickFarmlandRightMove()
        {
            FarmlandMove(false);
        }

        /// <summary>
        /// Computes the neighbour's index and raises GeFarmlandPageChange only when that index
        /// exists. With 3 farmlands, moving left from 0 gives -1 and moving right from 2 gives 3,
        /// and both are dropped. The display changes only after GeCurrentFarmlandChanged arrives.
        /// </summary>
        private void FarmlandMove(bool isLeft)
        {
            if (G.MainContext.CurrentFarmland == null)
            {
                return;
            }

            var index = G.MainContext.GetSortedFarmlandList().FindIndex(f => f == G.MainContext.CurrentFarmland);

            if (isLeft)
            {
                var next = index - 1;

                if (next >= 0)
                {
                    G.GameEventSystem.TriggerEvent(new GeFarmlandPageChange { Index = next });
                }
            }
            else
            {
                var next = index + 1;

                if (next < G.MainContext.GetFarmlandCount())
                {
                    G.GameEventSystem.TriggerEvent(new GeFarmlandPageChange { Index = next });
                }
            }
        }

        private void OnGeCurrentFarmlandChanged(GameEvent arg)
        {
            // The cast relies on this handler being registered only for GeCurrentFarmlandChanged.
            // A null Farmland is ignored, so the previous farmland stays on screen.
            var ev = arg as GeCurrentFarmlandChanged;

            if (ev.Farmland != null)
            {
                Setup(ev.Farmland);
            }
        }

        /// <summary>
        /// Stores the farmland and rewrites every label from it. Current-level values come from
        /// CurrentLevel and the warehouse, and next-level values come from NextLevel through
        /// GameCalculator. The upgrade column, arrow, max-level marker and upgrade button depend on
        /// whether NextLevel is above CurrentLevel.
        /// </summary>
        public void Setup(Farmland farmland)
        {
            this.farmland = farmland;

            var fd = farmland.FarmlandData; // 기본 농장 정보
            var wh = farmland.GetWarehouse();

            // The sprite is chosen by the farmland data's Id under Ui/Farmland.
            farmlandImage.sprite = G.ResourceManager.LoadSprite(string.Format("Ui/Farmland/{0}", fd.Id));
            farmlandImage.SetNativeSize();
            var parentSize = farmlandImage.transform.parent.GetComponent<RectTransform>().sizeDelta;
            var imageSize = farmlandImage.rectTransform.sizeDelta;
            // Stretches the image to the parent's width and keeps its aspect ratio. For example, a
            // native size of 200x100 inside a parent 400 wide becomes 400x200.
            farmlandImage.rectTransform.sizeDelta = new Vector2(parentSize.x, imageSize.y * parentSize.x / imageSize.x);
            // The header shows VisualLevel, while every calculation below uses CurrentLevel.
            levelText.Text = G.StringBag.TranslateFormat("#sb(Level_d)", farmland.VisualLevel);
            nameText.Text = string.Format("#sb({0})", fd.Name);

            var defaultPrice = GameCalculator.CalcProductDefaultPrice(fd, farmland.CurrentLevel);
            var productSecond = GameCalculator.CalcProductSecond(fd, farmland.CurrentLevel);
            // Earnings per minute are the default price times 60, divided by the seconds needed
            // per product, then rounded. A price of 5 at 10 seconds per product gives 30 per
            // minute. The same string is reused for the current efficiency column.
            var currentEfficiency = G.StringBag.TranslateFormat("#sb(PerMinute_d)", StringHelper.NumberToUnitFormat(System.Math.Round(defaultPrice * 60 / (decimal)productSecond), 7, 4, true));
            efficiencyText.Text = currentEfficiency;
            // PriceVariationMaxRate is a fraction shown as a percentage, so 0.25 displays as 25.
            customerPriceText.Text = G.StringBag.TranslateFormat("#sb(MaxPercent_d)", Mathf.RoundToInt(fd.PriceVariationMaxRate * 100));
            maxLevelText.Text = G.StringBag.TranslateFormat("#sb(Level_d)", fd.MaxLevel);

            // 현재 업그레이드 정보
            currentLevelText.Text = G.StringBag.TranslateFormat("#sb(Level_d)", farmland.CurrentLevel);
            // A full warehouse is worth the default price times the storage size. It takes the
            // seconds per product times the storage size to fill, rounded to whole seconds; at 10
            // seconds and a size of 30, that is 300 seconds.
            currentMaxStoragePriceText.Text = string.Format("${0}", StringHelper.NumberToUnitFormat(defaultPrice * wh.StorageSize, 7, 4, true));
            currentProductFullTimeText.Text = StringHelper.TimeSpanToString(new System.TimeSpan(0, 0, Mathf.RoundToInt(productSecond * wh.StorageSize)));
            currentEfficiencyText.Text = currentEfficiency;

            // 업그레이드 정보
            var level = farmland.NextLevel;
            // NextLevel not above CurrentLevel means the farmland is at its top level. That hides
            // the arrow and the upgrade button, clears the next-level column and shows the
            // max-level marker.
            var canUpgrade = level > farmland.CurrentLevel;
            arrow.SetActive(canUpgrade);

            if (canUpgrade)
            {
                upgradeLevelText.Text = G.StringBag.TranslateFormat("#sb(Level_d)", level);

                var nextDefaultPrice = GameCalculator.CalcProductDefaultPrice(fd, level);
                var nextProductSecond = GameCalculator.CalcProductSecond(fd, level);
                // The next level's storage size is computed here, while the current column uses
                // the warehouse's own StorageSize.
                var nextStorageSize = GameCalculator.CalcStorageSize(fd, level);
                upgradeMaxStoragePriceText.Text = string.Format("${0}", StringHelper.NumberToUnitFormat(nextDefaultPrice * nextStorageSize, 7, 4, true));
                upgradeProductFullTimeText.Text = StringHelper.TimeSpanToString(new System.TimeSpan(0, 0, Mathf.RoundToInt(nextProductSecond * nextStorageSize)));
                upgradeEfficiencyText.Text = G.StringBag.TranslateFormat("#sb(PerMinute_d)", StringHelper.NumberToUnitFormat(System.Math.Round(nextDefaultPrice * 60 / (decimal)nextProductSecond), 7, 4, true));

                buildTimeText.Text = StringHelper.TimeSpanToString(new System.TimeSpan(0, 0, GameCalculator.CalcFarmlandBuildSecond(fd, level)));
                upgradeCostText.Text = StringHelper.NumberToUnitFormat(GameCalculator.CalcFarmlandBuildCost(fd, level), 7, 4, true);
                maxLevelGo.SetActive(false);
                upgradeButton.gameObject.SetActive(true);
                // During a build or upgrade, the button stays visible but cannot be pressed.
                upgradeButton.interactable = !farmland.GetWorkData().IsBuildOrUpgradeState;
            }
            else
            {
                upgradeLevelText.Text = string.Empty;
                upgradeMaxStoragePriceText.Text = string.Empty;
                upgradeProductFullTimeText.Text = string.Empty;
                upgradeEfficiencyText.Text = string.Empty;
                buildTimeText.Text = string.Empty;

                upgradeCostText.Text = "#sb(UpgradeMax)";
                maxLevelGo.SetActive(true);
                upgradeButton.gameObject.SetActive(false);
            }

            // 팔기 정보
            sellPriceText.Text = StringHelper.NumberToUnitFormat(GameCalculator.CalcFarmlandSellPrice(fd, farmland.CurrentLevel), 7, 4, true);
        }

        private void OnClickCloseButton()
        {
            Hide(null);
        }

        private void OnClickUpgradeButton()
        {
            G.SoundManager.Play("button", false);

            // The cost is recomputed from NextLevel at click time. A lack of cash or a failed
            // UpgradeFarmland shows a notice and leaves this dialog open; only a successful
            // upgrade closes it.
            var nextUpgradeCost = GameCalculator.CalcFarmlandBuildCost(farmland.FarmlandData, farmland.NextLevel);

            if (G.MainContext.GetReadyMoney() < nextUpgradeCost)
            {
                IfConfirmDialog.ShowConfirmDialog("#sb(Confirm)", "#sb(NeedMoreCash)", "#sb(OK)", null);
                return;
            }

            if (G.MainContext.UpgradeFarmland(farmland) == false)
            {
                IfConfirmDialog.ShowConfirmDialog("#sb(Confirm)", "#sb(FailedUpgrade)", "#sb(OK)", null);
                return;
            }

            // 현재는 바로 닫아버림. 괜히 정보 바뀌고 그런거 보기 싫어서.
            Hide(null);
        }

        private void OnClickSellButton()
        {
            StartCoroutine(ProcessSellFarmland());
            G.SoundManager.Play("button", false);
        }

        private IEnumerator ProcessSellFarmland()
        {
            // Opens the sell confirmation as a modal behind a black curtain. If no handle comes
            // back, nothing further happens.
            var handle = G.UiManager.ShowModalPrefabByName("SellFarmlandDialog", UiManager.ModalOption.BlackCurtain, null);

            if (handle != null)
            {
                // The cast assumes the SellFarmlandDialog prefab carries an IfSellFarmlandDialog.
                // That dialog is given the same farmland this screen shows.
                var sellFarmlandDialog = handle.Dialog as IfSellFarmlandDialog;
                sellFarmlandDialog.Setup(farmland);
                // Waits until the sell dialog hides. A non-null ReturnValue closes this dialog
                // too; null leaves it open on the same farmland.
                yield return StartCoroutine(handle.WaitForHide());

                if (handle.ReturnValue != null)
                {
                    Hide(null);
                }
            }
        }
    }
}
