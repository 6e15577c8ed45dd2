// Farm tests: building, production, customers and selling, spoilage, upgrade, selling a farmland and
// unlocks, driven through the menu, the dialogs' buttons and the farmland items on the
// running GameScene; then the rules these rest on.
using System;
using System.Diagnostics;
using System.Linq;
using Britevex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using WS = Britevex.Farmland.WorkState;

/// <summary>
/// Each [Fact] passes one of the private static methods below to Game.Run, which runs it in a fresh
/// load of the game. The helpers share nothing between tests. Within one run they all read and
/// drive the same static G.MainContext and G.UiManager.
/// </summary>
public class FarmTests
{
    /// <summary>
    /// Data ids of the three farmland kinds these tests build. Each id serves both as the
    /// FarmlandData.Table key and as the id MainContext.GetFarmland and the farmland list items
    /// match on.
    /// </summary>
    const int Wheat = 100101001, Orchard = 100102001, Ranch = 100103001;

    /// <summary>
    /// Looked up by name on every use, so it always finds the canvas of the scene that is loaded at
    /// that moment. It throws if GUI is not present.
    /// </summary>
    static Transform Canvas => GameObject.Find("GUI").transform.Find("GUICanvas");

    /// <summary>
    /// Invokes the button's onClick listeners directly, in the current frame, so their effects can
    /// be asserted without running a frame. It throws if the path does not resolve.
    /// </summary>
    static void Click(Transform t, string path) => t.Find(path).GetComponent<Button>().onClick.Invoke();

    // A direct child by name (Transform.Find would make a blank one on a prefab object).
    static Transform Child(Transform t, string name) => t.Cast<Transform>().FirstOrDefault(c => c.name == name);

    /// <summary>
    /// Returns null when no dialog of type T is under the dialog root. Tests use this both to wait
    /// for a dialog to open and to assert that one has closed.
    /// </summary>
    static Transform Dialog<T>() where T : UiDialog => G.UiManager.FindFromDialogRoot<T>()?.transform;

    /// <summary>
    /// The assertions compare the raw "#sb(...)" key form this Text holds, not translated wording.
    /// Returns null when no confirm dialog is open.
    /// </summary>
    static string ConfirmMessage() =>
        Dialog<IfConfirmDialog>()?.Find("MessageText").GetComponent<TextLocalizer>().Text;

    // A booted game past its tutorial.
    static void Start()
    {
        Game.Boot();
        G.MainContext.TutorialIndex = IfTutorial.TutorialMaxStep;
    }

    // Menu -> NewFarmlandDialog -> the kind's buy button (the dialog keeps its items in GuiObjectPool off screen).
    static void Buy(string kind)
    {
        Click(Canvas, "Menu/RightMenu/NewFarmlandButton");
        // The dialog opens over frames. Buy may also be called while the dialog is already open,
        // as Unlocks does after its MoveButton, and then this passes at once.
        Game.Until(() => Dialog<IfNewFarmlandDialog>() != null);
        Game.Frames(1);
        // The buy button is found under GuiObjectPool by the kind's object name, not under the
        // dialog. When the purchase is refused, an IfConfirmDialog opens instead, which
        // ConfirmMessage reads.
        Click(GameObject.Find("GuiObjectPool").transform, kind + "/BuyButton");
        // After a successful purchase the dialog is closed by the time these frames end.
        // BuildFarmland asserts this.
        Game.Frames(2);
    }

    static Farmland Built(int id)
    {
        var f = G.MainContext.GetFarmland(id);
        // BuildTimeSpanSecond counts elapsed build time upward, as the ad step in BuildFarmland
        // shows. A value this large passes every build time in the Calculator table, so the build
        // completes within the next frames.
        f.GetWorkData().BuildTimeSpanSecond = 1e6f;
        // Uses Until's default limit of 1000 frames.
        Game.Until(() => f.GetWorkData().State == WS.Working);
        return f;
    }

    // A booted game past its tutorial with a working wheat farmland.
    static Farmland BuiltWheat()
    {
        Start();
        // A level-1 wheat farmland costs 100, so ready money drops from the start's 500 to 400.
        // The asset stays at 500, as Customers later shows.
        Buy("FarmlandWheat");
        return Built(Wheat);
    }

    // A built wheat farmland, then a ranch on the second slot, shown as the current farmland.
    static Farmland WheatThenRanch()
    {
        var wheat = BuiltWheat();
        // This raises the asset from 500 to 600, which opens the second slot the ranch needs.
        G.MainContext.IncReadyMoneyAndMyAsset(100m);
        Buy("FarmlandRanch");
        // A successful purchase makes the new farmland current. The wait allows up to 20 frames
        // for that to happen.
        Game.Until(() => G.MainContext.CurrentFarmland?.FarmlandData.Id == Ranch, 20);
        return wheat;
    }

    static Transform Item(int id)
    {
        Transform item = null;
        // Only roots named FarmlandItemRoot that have a child hold an item, and the item is that
        // first child. The assignment inside the lambda keeps the match, and the retries cover a
        // list that fills in over frames.
        Game.Until(() => (item = Canvas.Find("Farmland/FarmlandList/Content").Cast<Transform>()
            .Where(r => r.name.StartsWith("FarmlandItemRoot") && r.childCount > 0).Select(r => r.GetChild(0))
            .FirstOrDefault(i => i.GetComponent<IfFarmlandItem>().Farmland?.FarmlandData.Id == id)) != null, 20);
        return item;
    }

    /// <summary>
    /// A screen point that the tap, long-press and swipe tests use as lying over the farmland view.
    /// </summary>
    static readonly Vector2 OnFarmland = new Vector2(360f, 640f);

    // One frame with touches at a screen position.
    static void Touch(TouchPhase phase, Vector2 position, Vector2 delta = default(Vector2), int fingers = 1)
    {
        // Each call queues one touch for the coming frame, so `fingers` touches arrive together in
        // a single frame.
        for (var i = 0; i < fingers; i++) Input.SimulateTouch(position, phase, delta);
        Game.Frames(1);
    }

    static void ShowCustomer(Farmland f)
    {
        // Setting the wait to the full appear interval makes the next frames bring the regular
        // customer in.
        f.GetRegularCustomer().AppearWaitTimeSpanSecond = f.CustomerAppearIntervalSecond;
        Game.Until(() => f.GetRegularCustomer().IsAppear, 20);
    }

    // Build a farmland
    [Fact]
    public void BuildFarmlandWithMoneyOrGemsAndCutItsBuildTimeByAdAndGems() => Game.Run(BuildFarmland);

    static void BuildFarmland()
    {
        Start();
        Buy("FarmlandWheat");
        // Wheat is looked up by id right after purchase, while it is still in the Build state.
        var wheat = G.MainContext.GetFarmland(Wheat);
        Assert.Equal(WS.Build, wheat.GetWorkData().State);
        // 500 starting money minus the level-1 wheat cost of 100.
        Assert.Equal(400m, G.MainContext.GetReadyMoney());
        Assert.Null(Dialog<IfNewFarmlandDialog>());
        // Sets the elapsed time to the level-1 build time, which is 12 s for wheat by the
        // Calculator table. The next few 0.1 s frames then finish the build.
        wheat.GetWorkData().BuildTimeSpanSecond = GameCalculator.CalcFarmlandBuildSecond(wheat.FarmlandData);
        Game.Until(() => wheat.GetWorkData().State == WS.Working, 20);

        G.MainContext.IncReadyMoneyAndMyAsset(100m); // asset 600 opens a second slot
        Buy("FarmlandRanch");
        // The ranch is paid in gems: the starting 30 minus 5. Ready money stays at 500.
        Assert.Equal(25m, G.MainContext.GetGem());
        Assert.Equal(500m, G.MainContext.GetReadyMoney());
        Click(Item(Ranch), "Farmland/Build/ReduceBuild/ADButton"); // the ad takes 30% of the 240 s left
        // The ad completes over frames, so this allows up to 100 of them. The 72 is 30% of the
        // ranch's 240 s build time, added to the elapsed span.
        Game.Until(() => G.MainContext.GetFarmland(Ranch).GetWorkData().BuildTimeSpanSecond >= 72f, 100);
        Game.Frames(2);
        // The gem count is read after the ad step, so the check at 122 counts only the gem
        // button's charge.
        var gems = G.MainContext.GetGem();
        Click(Item(Ranch), "Farmland/Build/ReduceBuild/GemButton"); // 168 s left: 3 gems finish it
        Game.Until(() => G.MainContext.GetFarmland(Ranch).GetWorkData().State == WS.Working, 20);
        Assert.Equal(gems - 3, G.MainContext.GetGem());
    }

    // Production
    [Fact]
    public void ProductionFillsTheWarehouseStopsWhenFullAndTappingSpeedsIt() => Game.Run(Production);

    static void Production()
    {
        var f = BuiltWheat();
        var work = f.GetWorkData();
        var w = f.GetWarehouse();
        // Wheat at level 1 takes 6 s per product, by the Calculator table. Reaching that time
        // yields one product and restarts the timer, and both conditions are checked together.
        work.ProductTimeSpanSecond = GameCalculator.CalcProductSecond(f.FarmlandData);
        Game.Until(() => w.CurrentCount == 1 && work.ProductTimeSpanSecond < 1f, 20);
        // Adds 8 goods with one day before they spoil, bringing the count to 9 of the 10 level-1
        // slots. One more product then fills the warehouse.
        w.AddProduct(1, 8);
        work.ProductTimeSpanSecond = 6f;
        Game.Until(() => work.State == WS.WarehouseFull, 20);
        // Five more frames show that production stays stopped and the count stays at 10 once the
        // warehouse is full.
        Game.Frames(5);
        Assert.Equal(10, w.CurrentCount);
        Assert.Equal(WS.WarehouseFull, work.State);
        w.RemoveProduct(1);
        Game.Until(() => work.State == WS.Working, 20);

        // Six fingers tap in each of two frames 0.1 s apart: the first ten taps take 0.5 s off each.
        var taps = G.MainContext.GetAchievementValue(AchievementType.Tap);
        // The timer starts from 0. Twelve touches over two frames then yield 10 counted taps at
        // 0.5 s each, giving 5 s. The upper bound allows the frames' own elapsed time on top of
        // that.
        work.ProductTimeSpanSecond = 0f;
        var clock = Stopwatch.StartNew();
        Touch(TouchPhase.Began, OnFarmland, fingers: 6);
        Touch(TouchPhase.Began, OnFarmland, fingers: 6);
        Assert.InRange(work.ProductTimeSpanSecond, 5f, 5f + clock.Elapsed.TotalSeconds + 0.1);
        Assert.Equal(taps + 10, G.MainContext.GetAchievementValue(AchievementType.Tap));

        // Past the continuous-tapping window, a tap above the farmland or while a dialog is open does nothing.
        Game.Frames(2);
        // This touch is off the farmland view, and the next one comes while ManagementDialog is
        // open. Neither raises the Tap count.
        Touch(TouchPhase.Began, new Vector2(360f, 100f));
        Click(Canvas, "Menu/RightMenu/ManagementButton");
        Touch(TouchPhase.Began, OnFarmland);
        Assert.Equal(taps + 10, G.MainContext.GetAchievementValue(AchievementType.Tap));
    }

    // QuickViewDialog and moving between farmlands, by touch: a press held still over the farmland opens
    // the quick view, and a swipe in ManagementDialog moves to the previous or the next farmland.
    [Fact]
    public void LongPressOpensTheQuickViewAndSwipesMoveBetweenFarmlands() => Game.Run(Gestures);

    static void Gestures()
    {
        var wheat = WheatThenRanch();
        G.UiManager.HideModalAll(); // the unlock and achievement dialogs the purchase brought
        // One Began frame plus four Stationary frames, 0.5 s at 0.1 s each, is not enough to open
        // the quick view. It is open after the sixth Stationary frame.
        Touch(TouchPhase.Began, OnFarmland);
        for (var i = 0; i < 4; i++) Touch(TouchPhase.Stationary, OnFarmland);
        Assert.Null(Dialog<IfQuickViewDialog>());
        Touch(TouchPhase.Stationary, OnFarmland);
        Touch(TouchPhase.Stationary, OnFarmland);
        var items = Dialog<IfQuickViewDialog>().Find("FarmlandList").GetComponent<ScrollRect>().content;
        // The list holds one entry per slot up to FarmlandMaxCount, including the empty slots.
        Assert.Equal(GameConst.Data.FarmlandMaxCount, items.childCount);
        // The first entry is the wheat farmland. Its GoButton closes the dialog at once and
        // switches farmlands over the next frames.
        Click(items.GetChild(0), "GoButton");
        Assert.Null(Dialog<IfQuickViewDialog>());
        Game.Until(() => G.MainContext.CurrentFarmland == wheat, 20);

        Click(Canvas, "Menu/RightMenu/ManagementButton");
        // A leftward drag of -30 moves to the next farmland, the ranch. The rightward drag at 185
        // moves back to the wheat farmland.
        Touch(TouchPhase.Moved, OnFarmland, new Vector2(-30f, 0f));
        Game.Until(() => G.MainContext.CurrentFarmland?.FarmlandData.Id == Ranch, 20);
        Touch(TouchPhase.Moved, OnFarmland, new Vector2(30f, 0f));
        Game.Until(() => G.MainContext.CurrentFarmland == wheat, 20);
    }

    // Regular customers and selling
    [Fact]
    public void RegularCustomerComesWithAVariedPriceAndSellingOneOrAllRaisesMoneyAndAsset() => Game.Run(Customers);

    static void Customers()
    {
        var f = BuiltWheat();
        f.GetWarehouse().AddProduct(1, 5);
        ShowCustomer(f);
        var c = f.GetRegularCustomer();
        Assert.InRange(c.CurrentPrice, 11m, 15m); // default 10 raised by 10-50%
        // The price is the default 10 plus VariationPercent/10, rounded by decimal Math.Round,
        // which rounds halves to even. For example, 30% gives 13 and 25% gives 12.
        Assert.Equal(10m + Math.Round((decimal)c.VariationPercent / 10m), c.CurrentPrice);
        // Two frames let the list item show the customer before its sell buttons are clicked.
        Game.Frames(2);
        var item = Item(Wheat);
        Click(item, "Market/Working/SellEachButton");
        // One unit sold on top of the 400 left after the purchase.
        Assert.Equal(400m + c.CurrentPrice, G.MainContext.GetReadyMoney());
        Assert.Equal(4, f.GetWarehouse().CurrentCount);
        Click(item, "Market/Working/SellAllButton");
        Assert.Equal(0, f.GetWarehouse().CurrentCount);
        Assert.Equal(400m + 5 * c.CurrentPrice, G.MainContext.GetReadyMoney());
        // The asset rises by the same sale money on top of its 500. Buying the farmland did not
        // lower the asset.
        Assert.Equal(500m + 5 * c.CurrentPrice, G.MainContext.GetMyAsset());

        // Setting the wait to the full appear period sends the customer away on the following
        // frames.
        c.DisappearWaitTimeSpanSecond = f.CustomerAppearPeriodSecond;
        Game.Until(() => !c.IsAppear, 20);
    }

    // Spoilage
    [Fact]
    public void SpoiledGoodsBringTheCleanerWhoRevivesThemForMoney() => Game.Run(Spoilage);

    static void Spoilage()
    {
        var f = BuiltWheat();
        // A date three days back with one day to spoil means all 4 goods are already spoiled.
        f.GetWarehouse().AddProduct(DateTime.UtcNow.AddDays(-3), 1, 4);
        Assert.Equal(4, f.GetWarehouse().SpoilCount);
        var item = Item(Wheat);
        Game.Until(() => Child(item, "CleanerCustomer(Clone)") != null, 20);
        Click(Child(item, "CleanerCustomer(Clone)"), "MoneyButton"); // 4 x 10 x 0.5
        // 400 minus the 20 fee. The goods are revived rather than discarded, so the count stays at
        // 4.
        Assert.Equal(380m, G.MainContext.GetReadyMoney());
        Assert.Equal(0, f.GetWarehouse().SpoilCount);
        Assert.Equal(4, f.GetWarehouse().CurrentCount);
        Game.Until(() => Child(item, "CleanerCustomer(Clone)") == null, 20);
    }

    // Upgrade a farmland
    [Fact]
    public void ManagementDialogMovesBetweenFarmlandsAndUpgradesOnATimer() => Game.Run(Upgrade);

    static void Upgrade()
    {
        var wheat = WheatThenRanch();
        Click(Canvas, "Menu/RightMenu/ManagementButton");
        var dialog = Dialog<IfManagementDialog>();
        // The ranch is current after WheatThenRanch, and LeftButton moves to the wheat farmland.
        Click(dialog, "FarmlandMove/LeftButton");
        Game.Until(() => G.MainContext.CurrentFarmland == wheat, 20);
        Click(dialog, "UpgradeButton");
        // The ranch was paid in gems, so money was 500 before this level-2 upgrade.
        Assert.Equal(350m, G.MainContext.GetReadyMoney()); // 100 x 1.5
        Assert.Equal(WS.Upgrade, wheat.GetWorkData().State);
        // BuildLevel moves to 2 as soon as the upgrade starts, while CurrentLevel changes only
        // when the timer ends, at 251.
        Assert.Equal(2, wheat.BuildLevel);
        Assert.Null(Dialog<IfManagementDialog>());
        // The level-2 build time is 18 s for wheat, by the Calculator table.
        wheat.GetWorkData().BuildTimeSpanSecond = GameCalculator.CalcFarmlandBuildSecond(wheat.FarmlandData, 2);
        Game.Until(() => wheat.GetWorkData().State == WS.Working, 20);
        Assert.Equal(2, wheat.CurrentLevel);
        // Storage grows from 10 at level 1 to 12 at level 2.
        Assert.Equal(12, wheat.GetWarehouse().StorageSize);
    }

    // Sell a farmland
    [Fact]
    public void SellFarmlandDialogRemovesTheFarmlandAndRefundsHalfItsCost() => Game.Run(SellFarmland);

    static void SellFarmland()
    {
        BuiltWheat();
        Click(Canvas, "Menu/RightMenu/ManagementButton");
        // ManagementDialog's SellButton opens IfSellFarmlandDialog, and that dialog's own
        // SellButton at 265 completes the sale.
        Click(Dialog<IfManagementDialog>(), "SellButton");
        Game.Until(() => Dialog<IfSellFarmlandDialog>() != null, 20);
        Click(Dialog<IfSellFarmlandDialog>(), "SellButton");
        Game.Until(() => G.UiManager.GetModalCount() == 0, 20);
        // 400 plus the level-1 sell price of 50.
        Assert.Equal(450m, G.MainContext.GetReadyMoney());
        Assert.Equal(0, G.MainContext.GetFarmlandCount());
        Assert.Null(G.MainContext.CurrentFarmland);
        Assert.Equal(1, G.MainContext.TotalFarmlandSellCount);
    }

    // Unlocks
    [Fact]
    public void AssetAndHighestSalePriceUnlockSlotsAndANewFarmlandKind() => Game.Run(Unlocks);

    static void Unlocks()
    {
        Start();
        // The asset goes from 500 to 2000 and crosses two thresholds, so two UnlockDialogs open.
        G.MainContext.IncReadyMoneyAndMyAsset(1500m); // asset 2000: a slot (600) and the orchard (2000)
        // The one slot open at the start plus the slot added at 600.
        Assert.Equal(2, G.MainContext.GetUnlockEmptyFarmlandCount());
        var unlocks = G.UiManager.GuiDialogRoot.transform.Cast<Transform>().Where(d => d.name == "UnlockDialog(Clone)").ToList();
        Assert.Equal(2, unlocks.Count);
        // Of the two dialogs, only the kind unlock has its FarmlandUnlock child active.
        var kind = unlocks.Single(d => Child(d, "FarmlandUnlock").gameObject.activeSelf);
        Assert.True(G.MainContext.IsExistUsedTag(G.MainContext.GetNewFarmlandUnlockConfirmedTag(Orchard)));
        Click(kind, "MoveButton");
        Game.Until(() => Dialog<IfNewFarmlandDialog>() != null);
        Buy("FarmlandOrchard");
        // 2000 minus 1200 shows the orchard costs 800 at level 1.
        Assert.Equal(1200m, G.MainContext.GetReadyMoney());

        var f = Built(Orchard);
        f.GetWarehouse().AddProduct(1, 4);
        Game.Frames(2);
        // Four goods at 40 each make the 160 sale.
        Click(Item(Orchard), "Market/Working/SellAllButton"); // a sale of 160 passes the highest-sale-price step (150)
        Assert.Equal(160m, G.MainContext.GetAchievementValue(AchievementType.HighestSalePrice));
        // The highest-sale-price unlock adds a third empty slot.
        Assert.Equal(3, G.MainContext.GetUnlockEmptyFarmlandCount());
    }

    [Fact]
    public void BuyButtonRefusesShortMoneyShortGemsAndAFullFarm() => Game.Run(BuyRefusals);

    static void BuyRefusals()
    {
        Start();
        // This leaves 50, below the 100 cost of wheat.
        G.MainContext.DecReadyMoney(450m);
        Buy("FarmlandWheat");
        Assert.Equal("#sb(NeedMoreCash)", ConfirmMessage());
        // This leaves 4 gems, below the ranch's cost of 5.
        G.MainContext.DecGem(26);
        Buy("FarmlandRanch");
        Assert.Equal("#sb(NotEnoughGem1)", ConfirmMessage());
        Assert.Equal(0, G.MainContext.GetFarmlandCount());

        G.MainContext.IncReadyMoney(450m);
        G.MainContext.IncGem(26);
        Buy("FarmlandWheat");
        Buy("FarmlandRanch");
        // The wheat farmland fills the only open slot, so the ranch is refused for lack of an
        // empty slot.
        Assert.Equal("#sb(NotEnoughEmptyFarmland)", ConfirmMessage());
        // The refusal charges nothing: the gems stay at the starting 30.
        Assert.Equal(30m, G.MainContext.GetGem());
        Assert.Equal(1, G.MainContext.GetFarmlandCount());
    }

    [Fact]
    public void UpgradeIsRefusedWhileBuildingWithoutMoneyAndAtMaxLevel() => Game.Run(UpgradeStates);

    static void UpgradeStates()
    {
        Start();
        Buy("FarmlandWheat");
        var f = G.MainContext.GetFarmland(Wheat);
        // An upgrade is refused while the farmland is still in the Build state.
        Assert.False(G.MainContext.UpgradeFarmland(f));
        Built(Wheat);
        // This leaves 100, below the level-2 upgrade cost of 150.
        G.MainContext.DecReadyMoney(300m);
        Click(Canvas, "Menu/RightMenu/ManagementButton");
        var dialog = Dialog<IfManagementDialog>();
        Click(dialog, "UpgradeButton");
        Assert.Equal("#sb(NeedMoreCash)", ConfirmMessage());
        Assert.False(G.MainContext.UpgradeFarmland(f));
        Assert.Equal(WS.Working, f.GetWorkData().State);
        Assert.Equal(100m, G.MainContext.GetReadyMoney());

        G.MainContext.IncReadyMoney(1000000m);
        Assert.True(G.MainContext.UpgradeFarmland(f));
        // A second upgrade while one is running is refused and charges nothing.
        var money = G.MainContext.GetReadyMoney();
        Assert.False(G.MainContext.UpgradeFarmland(f));
        Assert.Equal(money, G.MainContext.GetReadyMoney());
        // Each pass completes the running upgrade and starts the next. After the pass at lv 19 the
        // level is 19 with 20 under way. The final pass completes level 20, and the further
        // upgrade it tries does not start, so the state returns to Working.
        for (var lv = 2; lv <= 20; lv++)
        {
            G.MainContext.CompleteUpgradeFarmland(f);
            G.MainContext.UpgradeFarmland(f);
        }
        Assert.Equal(20, f.CurrentLevel);
        Assert.Equal(48, f.GetWarehouse().StorageSize);
        Assert.Equal(WS.Working, f.GetWorkData().State);
        money = G.MainContext.GetReadyMoney();
        Assert.False(G.MainContext.UpgradeFarmland(f));
        Assert.Equal(money, G.MainContext.GetReadyMoney());
        // The dialog is reopened so it shows the maximum-level state instead of the upgrade
        // button.
        Click(dialog, "CloseButton");
        Click(Canvas, "Menu/RightMenu/ManagementButton");
        dialog = Dialog<IfManagementDialog>();
        Assert.False(dialog.Find("UpgradeButton").gameObject.activeSelf);
        Assert.True(dialog.Find("MaxLevel").gameObject.activeSelf);
    }

    [Fact]
    public void FarmlandKeepsLevelStateTimersGoodsAndCustomerThroughSaveAndLoad() => Game.Run(SaveRoundTrip);

    static void SaveRoundTrip()
    {
        var f = BuiltWheat();
        f.GetWarehouse().AddProduct(1, 3);
        ShowCustomer(f);
        var c = f.GetRegularCustomer();
        // Load replaces the farmland objects, so f is stale afterwards and the farmland is looked
        // up again by id.
        Assert.True(G.MainContext.Save() && G.MainContext.Load());
        var loaded = G.MainContext.GetFarmland(Wheat);
        Assert.NotSame(f, loaded);
        Assert.True(loaded.GetRegularCustomer().IsAppear);
        Assert.Equal(c.CurrentPrice, loaded.GetRegularCustomer().CurrentPrice);
        Assert.Equal(c.DataId, loaded.GetRegularCustomer().DataId);

        f = loaded;
        // This leaves CurrentLevel at 2 with the level-3 upgrade running and 5 s elapsed. The
        // check at 391 allows up to a second more after the round trip.
        G.MainContext.UpgradeFarmland(f);
        G.MainContext.CompleteUpgradeFarmland(f);
        G.MainContext.UpgradeFarmland(f);
        f.GetWorkData().BuildTimeSpanSecond = 5f;
        f.GetWarehouse().AddProduct(DateTime.UtcNow.AddDays(-3), 1, 2);
        var goods = f.GetWarehouse().GetProductList;
        Assert.True(G.MainContext.Save() && G.MainContext.Load());
        f = G.MainContext.GetFarmland(Wheat);
        Assert.Equal(2, f.CurrentLevel);
        Assert.Equal(WS.Upgrade, f.GetWorkData().State);
        Assert.InRange(f.GetWorkData().BuildTimeSpanSecond, 5f, 6f);
        Assert.Equal(12, f.GetWarehouse().StorageSize);
        // The goods list compares element by element, spoil times included.
        Assert.Equal(goods, f.GetWarehouse().GetProductList);
        Assert.Equal(2, f.GetWarehouse().SpoilCount);
    }

    [Fact]
    public void CleanerRevivesForGemsOrAnAdAndRefusesShortPayment() => Game.Run(CleanerPayments);

    static void CleanerPayments()
    {
        var f = BuiltWheat();
        // The money fee is 10 × 10 × 0.5 = 50. That fee is under 1000, so the gem fee is 1 by the
        // table at 485.
        f.GetWarehouse().AddProduct(DateTime.UtcNow.AddDays(-3), 1, 10); // fee 50 money or 1 gem
        // No sale goes through at this point.
        Assert.False(G.MainContext.SellProduct(f, 1));
        // This leaves 40, below the 50 fee. The next line takes every gem.
        G.MainContext.DecReadyMoney(360m);
        G.MainContext.DecGem(30);
        var item = Item(Wheat);
        Game.Until(() => Child(item, "CleanerCustomer(Clone)") != null, 20);
        var cleaner = Child(item, "CleanerCustomer(Clone)");
        Click(cleaner, "MoneyButton");
        Assert.Equal("#sb(NeedMoreCash)", ConfirmMessage());
        Click(cleaner, "GemButton");
        Assert.Equal("#sb(NotEnoughGem1)", ConfirmMessage());
        Assert.Equal(10, f.GetWarehouse().SpoilCount);

        Click(cleaner, "VideoButton");
        // The ad revives the goods without charging money, which stays at 40. The farmland is
        // re-read by id rather than through f.
        Game.Until(() => G.MainContext.GetFarmland(Wheat).GetWarehouse().SpoilCount == 0, 100);
        Assert.Equal(40m, G.MainContext.GetReadyMoney());
        Assert.Equal(1, G.MainContext.TotalAdCleaner);

        f = G.MainContext.GetFarmland(Wheat);
        f.GetWarehouse().RemoveProduct(10);
        f.GetWarehouse().AddProduct(DateTime.UtcNow.AddDays(-3), 1, 2);
        // Exactly the single gem that the 2 spoiled goods cost, since their fee is under 1000.
        G.MainContext.IncGem(1);
        Game.Until(() => Child(item, "CleanerCustomer(Clone)") != null, 20);
        var gems = G.MainContext.GetGem();
        Click(Child(item, "CleanerCustomer(Clone)"), "GemButton");
        Assert.Equal(0, f.GetWarehouse().SpoilCount);
        Assert.Equal(gems - 1, G.MainContext.GetGem());
    }

    [Fact]
    public void FirstCustomerPastTenThousandAssetIsAJackpotOnceAndSellingAllAttachesItsBuff() => Game.Run(Jackpot);

    static void Jackpot()
    {
        var f = BuiltWheat();
        // This raises the asset to 10500, past 10000.
        G.MainContext.IncReadyMoneyAndMyAsset(10000m);
        f.GetWarehouse().AddProduct(1, 5);
        ShowCustomer(f);
        var c = f.GetRegularCustomer();
        Assert.Equal(400104012, c.JackpotBuffId);
        // The jackpot customer pays the top of the 11 to 15 price range.
        Assert.Equal(15m, c.CurrentPrice);
        Game.Frames(2);
        Click(Item(Wheat), "Market/Working/SellAllButton");
        Assert.Equal(400104012, G.MainContext.GetJackpotBuff().DataId);
        Assert.True(G.MainContext.IsJackpotOrReserved);
        // Selling all moves the buff to MainContext and clears it from the customer.
        Assert.Equal(0, c.JackpotBuffId);

        c.DisappearWaitTimeSpanSecond = f.CustomerAppearPeriodSecond;
        Game.Until(() => !c.IsAppear, 20);
        f.GetWarehouse().AddProduct(1, 10);
        ShowCustomer(f);
        Assert.Equal(0, f.GetRegularCustomer().JackpotBuffId); // no second jackpot while one runs
    }

    [Fact]
    public void LevelTablesAndFeesHoldAtTheirBoundsAndSteps() => Game.Run(Calculator);

    static void Calculator()
    {
        Start();
        var wheat = FarmlandData.Table.Get(Wheat);
        var ranch = FarmlandData.Table.Get(Ranch);
        Assert.Equal(new[] { 100m, 150m, 180m }, new[] { 1, 2, 3 }.Select(lv => GameCalculator.CalcFarmlandBuildCost(wheat, lv)));
        // Costs at levels 1 to 3 rise 100, 150, 180, but not by a fixed ratio. These values pin
        // the curve where it runs far out.
        Assert.Equal(3993.5m, Math.Round(GameCalculator.CalcFarmlandBuildCost(wheat, 20), 1));
        Assert.Equal(84159.77m, Math.Round(GameCalculator.CalcFarmlandBuildCost(ranch, 40), 2));
        Assert.Equal(50m, GameCalculator.CalcFarmlandSellPrice(wheat, 1));
        // Levels 1 and 2 give half of the build costs paid so far: 100/2 = 50 and (100 + 150)/2 =
        // 125.
        Assert.Equal(125m, GameCalculator.CalcFarmlandSellPrice(wheat, 2));
        Assert.Equal(11655.5m, Math.Round(GameCalculator.CalcFarmlandSellPrice(wheat, 20), 1));
        Assert.Equal(10, GameCalculator.CalcStorageSize(wheat, 1));
        Assert.Equal(48, GameCalculator.CalcStorageSize(wheat, 20));
        Assert.Equal(new[] { 10m, 12m, 42m, 48m, 166m, 183m },
            new[] { 1, 2, 9, 10, 19, 20 }.Select(lv => GameCalculator.CalcProductDefaultPrice(wheat, lv)));
        Assert.Equal(6f, GameCalculator.CalcProductSecond(wheat, 1), 3);
        Assert.Equal(0.48f, GameCalculator.CalcProductSecond(wheat, 20), 3);
        // Level 1 takes the data's minutes; later levels grow and fall to a step of the adjust list (1, 3 min).
        Assert.Equal(new[] { 12, 18, 54, 60, 60 }, new[] { 1, 2, 8, 9, 20 }.Select(lv => GameCalculator.CalcFarmlandBuildSecond(wheat, lv)));
        // The ranch starts at 240 s and drops to the 180 s step from level 2 on.
        Assert.Equal(new[] { 240, 180, 180 }, new[] { 1, 2, 40 }.Select(lv => GameCalculator.CalcFarmlandBuildSecond(ranch, lv)));
        // 0 s and 60 s cost 1 gem, 60.5 s costs 2 and 180 s costs 3. So the 168 s in BuildFarmland
        // falls in the 3-gem step.
        Assert.Equal(new[] { 1, 1, 2, 3 }, new[] { 0f, 60f, 60.5f, 180f }.Select(GameCalculator.CalcFarmlandBuildCostGem));

        // 10 × 4 × 0.5 = 20.
        Assert.Equal(20m, GameCalculator.CalcDiscardSpoilProductMoneyFee(10m, 4));
        Assert.Equal(999999m, GameCalculator.CalcDiscardSpoilProductMoneyFee(1999998m, 1));
        // Half of 2469135 is 1234567.5, which comes back rounded to 1235000. The half at 483,
        // 999999, comes back exact.
        Assert.Equal(1235000m, GameCalculator.CalcDiscardSpoilProductMoneyFee(2469135m, 1));
        Assert.Equal(new[] { 1, 1, 2, 2, 3, 5 },
            new[] { 0m, 999m, 1000m, 99999m, 100000m, 10000000m }.Select(GameCalculator.CalcDiscardSpoilProductGemFee));
    }

    [Fact]
    public void MoneyBoxRefusesNegativeAmountsAndOverdraftAndStopsAtItsMaximum() => Game.Run(Money);

    static void Money()
    {
        var box = new MoneyBox(10m);
        // Each refused call returns false and leaves the value at 10.
        Assert.False(box.IncMoney(-1m));
        Assert.False(box.DecMoney(-1m));
        Assert.False(box.DecMoney(11m));
        Assert.Equal(10m, box.Value);
        Assert.True(box.DecMoney(10m));
        Assert.Equal(0m, box.Value);
        box = new MoneyBox(decimal.MaxValue - 1m);
        // The sum would overflow decimal, but the box stops at decimal.MaxValue and reports
        // success.
        Assert.True(box.IncMoney(5m));
        Assert.Equal(decimal.MaxValue, box.Value);
    }

    [Fact]
    public void WarehouseKeepsItsSizeSellsOldestFirstAndRevivesOrMovesSpoilTimes() => Game.Run(Storage);

    static void Storage()
    {
        var today = DateTime.UtcNow.Date;
        var w = new Warehouse(10);
        w.AddProduct(today.AddDays(-3), 1, 2);  // spoiled yesterday
        w.AddProduct(today, 0, 3);              // spoils tonight
        w.AddProduct(today, 1, 4);              // spoils tomorrow night
        // 2 + 3 + 4 = 9 of 10, so only one of these 5 is stored.
        w.AddProduct(today, 2, 5);              // only 1 fits
        Assert.True(w.IsFull);
        Assert.Equal((2, 3, 4), (w.SpoilCount, w.SpoilTonightCount, w.SpoilTomorrowCount));
        // Nothing more goes in once the warehouse is full.
        w.AddProduct(today, 2, 1);
        Assert.Equal(10, w.CurrentCount);

        // Asking for more than the 10 held, or for 0, fails and removes nothing.
        Assert.False(w.RemoveProduct(11));
        Assert.False(w.RemoveProduct(0));
        Assert.True(w.RemoveProduct(3)); // the two spoiled and one of tonight's
        Assert.Equal((0, 2, 7), (w.SpoilCount, w.SpoilTonightCount, w.CurrentCount));
        Assert.False(w.ReviveSpoilProduct(1)); // nothing spoiled

        w.ResetSpoilTimeLessThan(1); // everything spoils tomorrow night at the earliest
        // Tonight's 2 move to tomorrow, making 6 there. The one later item keeps its time.
        Assert.Equal((0, 6), (w.SpoilTonightCount, w.SpoilTomorrowCount));
        // Every spoil time moves three days back, so all 7 goods count as spoiled.
        w.ExtendSpoilTime(-3);
        Assert.Equal(7, w.SpoilCount);
        Assert.True(w.ReviveSpoilProduct(0));
        // After reviving, no goods are spoiled and none spoil tonight. The next spoil time is
        // today plus one day.
        Assert.Equal((0, 7), (w.SpoilCount, w.SpoilTonightCount));
        Assert.Equal(today.AddDays(1), w.GetNextSpoilTime());

        // Shrinking below what is held keeps all 7 goods.
        w.SetStorageSize(5); // below the 7 held: full, and nothing more goes in
        Assert.True(w.IsFull);
        w.AddProduct(today, 1, 1);
        Assert.Equal(7, w.CurrentCount);
    }
}
