// Economy: global customers, buffs, free gems, the shop and in-app purchases, achievements, ads and tracking.
using System;
using System.Collections.Generic;
using System.Linq;
using Britevex;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class EconomyTests
{
    /// <summary>
    /// Customer data ids. The names match the effects the tests below check for each id.
    /// </summary>
    const int Miner = 200102007, Investor = 200102006, Merchant = 200102001, Inspector = 200102008;
    const int Rival = 200103001, Thief = 200103004, Rat = 200103005, AdMoney = 200104003, Refund = 200105001;
    /// <summary>
    /// Buff data ids, attached directly or expected as the DataId of the current buff.
    /// </summary>
    const int SellUp = 400101001, SellDown = 400101002, SpeedUp = 400102001, ProductStop = 400102002;
    const int CustomerUp = 400103001, TapX2 = 400104001, AutoTap = 400104002, JackpotX5 = 400104012, Guard = 400105001;

    /// <summary>
    /// Read again on each access, so it follows G.MainContext if the save is reloaded.
    /// </summary>
    static MainContext Mc => G.MainContext;

    // Boots past the tutorial with one working farmland.
    static Farmland StartFarm()
    {
        Game.Boot();
        // Puts the tutorial at its last step so that no tutorial flow runs.
        Mc.TutorialIndex = IfTutorial.TutorialMaxStep;
        var data = FarmlandData.Table.DataList[0];
        Assert.True(Mc.BuyFarmland(data));
        var farmland = Mc.GetFarmland(data.Id);
        // The build span is forced to 1e6 seconds, and the farmland is then awaited until it
        // reports Working.
        farmland.GetWorkData().BuildTimeSpanSecond = 1e6f;
        Game.Until(() => farmland.GetWorkData().State == Farmland.WorkState.Working);
        Game.Frames(5); // the farm shows its page
        return farmland;
    }

    /// <summary>
    /// Transform.Find returns null for a wrong path, so a bad path fails here with an exception.
    /// Invoking onClick calls the listeners directly, whatever the button's interactable state.
    /// </summary>
    static void Click(Component root, string path) => root.transform.Find(path).GetComponent<Button>().onClick.Invoke();

    static Transform CustomerUi(string category)
    {
        Transform found = null;
        // The loop keeps the last child whose name starts with the category. It returns null when
        // no customer of that category is on screen.
        foreach (Transform child in Windler.Find<IfCustomer>().transform)
            if (child.name.StartsWith(category)) found = child;
        return found;
    }

    // A watched ad reloads the save, so farmlands are found again by id.
    static IfFarmlandItem Item(Farmland farmland) => Windler.Find<IfFarmlandItem>(w => w.Farmland.FarmlandData.Id == farmland.FarmlandData.Id);

    /// <summary>
    /// Returns null when no dialog of that type is shown; several tests assert on that.
    /// </summary>
    static T Dialog<T>() where T : UiDialog => G.UiManager.FindFromDialogRoot<T>();

    // The event customer's timer is due, with this customer picked.
    static EventCustomer Summon(int id)
    {
        var ev = Mc.GetEventCustomer();
        ev.DataId = id;
        // Setting the wait span to the full appear interval, converted from minutes to seconds,
        // makes the event customer due at once.
        ev.AppearWaitTimeSpanSecond = GameConst.Data.EventCustomerAppearIntervalMinute * 60;
        return ev;
    }

    static string Message<T>(string path) where T : UiDialog
    {
        var dialog = Dialog<T>();
        // Gives null when no such dialog is open, otherwise the localized text at the path.
        return dialog == null ? null : dialog.transform.Find(path).GetComponent<TextLocalizer>().Text;
    }

    static List<string> Logs()
    {
        var logs = new List<string>();
        // The handler is never removed, so the list collects every log message from this call
        // onward. The tests match the services' log lines against it.
        Application.logMessageReceived += (text, stack, type) => logs.Add(text);
        return logs;
    }

    // Global customers (event, ad) appear on their timers and apply their effect
    [Fact]
    public void EventAndAdCustomersAppearOnTheirTimersAndApplyTheirEffect() => Game.Run(GlobalCustomers);

    static void GlobalCustomers()
    {
        StartFarm();
        var ad = Mc.GetAdCustomer();
        // A fresh ad customer is scheduled for a later time; the next line makes it due now.
        Assert.True(ad.AppearNextTime > DateTime.UtcNow.Ticks);
        ad.AppearNextTime = DateTime.UtcNow.Ticks;
        Game.Until(() => ad.IsAppear);
        // The customer's data is swapped once it has appeared, before its UI shows.
        ad.DataId = AdMoney; // money x1.5 for a watched video
        Game.Until(() => CustomerUi("Ad") != null);
        var money = Mc.GetReadyMoney();
        var asset = Mc.GetMyAsset();
        Click(CustomerUi("Ad"), "YesButton");
        Game.Until(() => Mc.GetReadyMoney() != money);
        // The reward is half the asset read before the click, rounded. For example, an asset of
        // 1000 adds 500.
        Assert.Equal(money + decimal.Round(asset / 2), Mc.GetReadyMoney());
        Assert.False(Mc.GetAdCustomer().IsAppear);
        // After its action the ad customer is rescheduled for a later time.
        Assert.True(Mc.GetAdCustomer().AppearNextTime > DateTime.UtcNow.Ticks);

        var ev = Summon(Miner); // 3 gems
        Game.Until(() => ev.IsAppear && CustomerUi("GoodEvent") != null);
        var gem = Mc.GetGem();
        Click(CustomerUi("GoodEvent"), "ConfirmButton");
        Assert.Equal(gem + 3, Mc.GetGem());
        Assert.False(ev.IsAppear);
        // DataId returns to 0 once the customer has acted.
        Assert.Equal(0, ev.DataId);
        Game.Until(() => CustomerUi("GoodEvent") == null, 50);
        // Right after a customer leaves, no other global customer may appear.
        Assert.False(Mc.IsPossibleGlobalCustomerAppear());
        Assert.StartsWith("Sell prices +50% for 1 min.", CustomerData.Table.Get(Merchant).TranslatedDesc);
    }

    [Fact]
    public void RefundCustomerMayFollowASaleOfEverythingAndPaysBackItsShare() => Game.Run(RefundAfterSale);

    static void RefundAfterSale()
    {
        var farmland = StartFarm();
        var refund = Mc.GetRefundCustomer();
        decimal sale = 0;
        // Sells everything up to 60 times, keeping the amount of the last sale, until a refund
        // customer appears.
        for (int i = 0; i < 60 && !refund.IsAppear; i++)
        {
            farmland.GetWarehouse().AddProduct(3, 2);
            var before = Mc.GetReadyMoney();
            Click(Item(farmland), "Market/Working/SellAllButton");
            sale = Mc.GetReadyMoney() - before;
        }
        Assert.True(refund.IsAppear);
        // The refund lies between half of the last sale, rounded, and the whole sale.
        Assert.InRange(refund.Money, decimal.Round(sale / 2), sale);
        Game.Until(() => CustomerUi("Refund") != null);
        // The expected total is fixed before the click, since the refund is paid afterwards.
        var money = Mc.GetReadyMoney() + refund.Money;
        Click(CustomerUi("Refund"), "YesButton");
        Game.Until(() => Mc.GetReadyMoney() == money);
        Assert.False(Mc.GetRefundCustomer().IsAppear);
    }

    [Fact]
    public void EachGlobalCustomerTypeAppliesItsEffectAndItsVideoBonus() => Game.Run(CustomerEffects);

    static void Act(int id, bool video)
    {
        var customer = Mc.GetEventCustomer();
        customer.DataId = id;
        // The exit handler is replaced with an empty one, so these direct calls run only the
        // effect itself.
        customer.OnExit = () => { };
        customer.OnAction(video);
    }

    static void CustomerEffects()
    {
        var farmland = StartFarm();
        var gem = Mc.GetGem();
        Act(Miner, false);
        Act(Miner, true);
        // The plain action and the video action together add 8 gems.
        Assert.Equal(gem + 3 + 5, Mc.GetGem());

        var asset = Mc.GetMyAsset();
        Act(Investor, false);
        // Investor adds 20% of the asset, rounded, and 30% with a video. For example, 10000
        // becomes 12000, then 15600.
        Assert.Equal(asset + decimal.Round(asset * 0.2m), Mc.GetMyAsset());
        asset = Mc.GetMyAsset();
        Act(Investor, true);
        Assert.Equal(asset + decimal.Round(asset * 0.3m), Mc.GetMyAsset());

        // a thief takes 1000 below an asset of 100000, but never more than the ready money
        var money = Mc.GetReadyMoney();
        asset = Mc.GetMyAsset();
        Act(Thief, false);
        // The example: with 600 ready money, money drops to 0 and the asset drops by 600.
        Assert.Equal(Math.Max(0, money - 1000), Mc.GetReadyMoney());
        Assert.Equal(asset - Math.Min(money, 1000), Mc.GetMyAsset());

        Act(Merchant, true); // a good buff gets F1 hours more for a video
        Assert.Equal(SellUp, Mc.GetBuff().DataId);
        Assert.Equal(60 + 3600, Mc.GetBuff().Duration);
        Act(Rival, true); // a bad one runs 30 % shorter
        Assert.Equal(SellDown, Mc.GetBuff().DataId);
        // With a video, the bad buff starts with 90 of its 300 seconds already elapsed.
        Assert.Equal(0.3f * 300, Mc.GetBuff().ElapsedTime);

        var warehouse = farmland.GetWarehouse();
        warehouse.AddProduct(3, 4);
        // Expiring the spoil time turns all 4 products spoiled, so the inspector has something to
        // clear.
        warehouse.ExpireSpoilTime();
        Assert.Equal(4, warehouse.SpoilCount);
        Act(Inspector, false);
        Assert.Equal(0, warehouse.SpoilCount);
        Act(Rat, false);
        Assert.Equal(0, warehouse.CurrentCount);

        // The refund customer pays whatever Money holds, so the value is set here.
        Mc.GetRefundCustomer().Money = 77;
        money = Mc.GetReadyMoney();
        Act(Refund, false);
        Assert.Equal(money + 77, Mc.GetReadyMoney());
    }

    [Fact]
    public void WhileABuffRunsNoBuffCustomerComesAndTheGuardKeepsBadEventsAway() => Game.Run(CustomerChoice);

    static CustomerData Draw()
    {
        // With DataId 0, the customer that appears is whichever one the game draws. Clearing
        // IsAppear lets it appear again on each call.
        var ev = Summon(0);
        ev.IsAppear = false;
        Game.Until(() => ev.IsAppear);
        return ev.Data;
    }

    static void CustomerChoice()
    {
        StartFarm();
        // Raising the asset by the threshold allows bad events to be drawn.
        Mc.IncReadyMoneyAndMyAsset(GameConst.Data.EventCustomerBadEventAppearAsset);
        Mc.AttachBuff(SellDown);
        var drawn = Enumerable.Range(0, 30).Select(i => Draw()).ToList();
        // With a debuff running, none of the 30 draws may be a buff customer.
        Assert.DoesNotContain(drawn, d => d.IsBuff);
        Assert.Contains(drawn, d => d.Category == CustomerCategory.T.BadEvent);
        Mc.AttachBuff(Guard);
        drawn = Enumerable.Range(0, 30).Select(i => Draw()).ToList();
        // With the guard buff, every draw must be a good event that is not a buff.
        Assert.All(drawn, d => Assert.True(d.Category == CustomerCategory.T.GoodEvent && !d.IsBuff));
    }

    // A bad customer's debuff lowers prices until cut with an ad and gems
    [Fact]
    public void BadCustomersDebuffLowersPricesUntilCutWithAnAdAndGems() => Game.Run(Debuff);

    static void Debuff()
    {
        var farmland = StartFarm();
        var ev = Summon(Rival);
        Game.Until(() => ev.IsAppear && CustomerUi("BadEvent") != null);
        // Choosing the video option still attaches the debuff, only shortened.
        Click(CustomerUi("BadEvent"), "Option0/VideoButton");
        Game.Until(() => Mc.GetBuff().IsActive);
        var buff = Mc.GetBuff();
        Assert.True(buff.IsDebuff);
        Assert.Equal(0.7f, Mc.SellMagnification);
        var price = GameCalculator.CalcProductDefaultPrice(farmland.FarmlandData, farmland.CurrentLevel);
        // Sale price for 2 units at 70%, rounded. For example, a default price of 100 gives 140.
        Assert.Equal(Math.Round(price * 2 * 0.7m), Mc.GetSalePrice(farmland, 2));
        Assert.InRange(buff.ElapsedTime, 90f, 92f); // the video cut 30 %

        var remain = buff.RemainTime;
        Click(Item(farmland), "Farmland/Working/ReduceDebuff/ADButton");
        // The ad cut is awaited until less than 71% of the previous remaining time is left, which
        // is roughly a 30% cut.
        Game.Until(() => Mc.GetBuff().RemainTime < remain * 0.71f);
        buff = Mc.GetBuff();

        var gem = Mc.GetGem();
        // The gem cost is taken from the remaining time before the click.
        var cost = GameCalculator.CalcDebuffGemCount(buff.RemainTime);
        Click(Item(farmland), "Farmland/Working/ReduceDebuff/GemButton");
        Assert.Equal(gem - cost, Mc.GetGem());
        // Paying gems ends the debuff, and the sell rate returns to 1.
        Game.Until(() => !Mc.GetBuff().IsActive);
        Assert.Equal(1f, Mc.SellMagnification);
    }

    [Fact]
    public void BuffsChangeOnlyTheirOwnRateAndEndWhenTheirTimeIsUp() => Game.Run(BuffRules);

    static void BuffRules()
    {
        var farmland = StartFarm();
        var rates = new Dictionary<int, float[]> // product speed, sale, customer rate, tapping
        {
            [SellUp] = new[] { 1f, 1.5f, 1f, 1f }, [SellDown] = new[] { 1f, 0.7f, 1f, 1f },
            [SpeedUp] = new[] { 2f, 1f, 1f, 1f }, [ProductStop] = new[] { 0f, 1f, 1f, 1f },
            [CustomerUp] = new[] { 1f, 1f, 3f, 1f }, [TapX2] = new[] { 1f, 1f, 1f, 2f },
            [AutoTap] = new[] { 1f, 1f, 1f, 1f }, [Guard] = new[] { 1f, 1f, 1f, 1f },
        };
        foreach (var pair in rates)
        {
            Mc.AttachBuff(pair.Key);
            // The array order is product speed, sale, regular customer rate and tapping, as in the
            // dictionary's comment. The check holds only if each attach replaces the previous
            // buff.
            Assert.Equal(pair.Value, new[] { Mc.ProductSpeed, Mc.SellMagnification, Mc.RegularCustomerAppearRate, Mc.TappingMagnification });
            // Only SellDown and ProductStop count as debuffs.
            Assert.Equal(pair.Key == SellDown || pair.Key == ProductStop, Mc.GetBuff().IsDebuff);
            Assert.Equal(pair.Key == AutoTap, Mc.GetBuff().IsAutoTap);
            Assert.Equal(pair.Key == Guard, Mc.HasBadEventGuardBuff());
        }

        // production stands still under the stop debuff
        var work = farmland.GetWorkData();
        Mc.AttachBuff(ProductStop);
        work.ProductTimeSpanSecond = 0;
        Game.Frames(5);
        // After 5 frames the product span is still 0, so nothing advanced.
        Assert.Equal(0f, work.ProductTimeSpanSecond);

        // the jackpot buff multiplies tapping, but not while production is stopped
        Mc.AttachJackpotBuff(JackpotX5);
        // Attaching the jackpot while production is stopped leaves it inactive.
        Assert.False(Mc.GetJackpotBuff().IsActive);
        // TapX2 replaces the stop debuff, so the jackpot can now be attached.
        Mc.AttachBuff(TapX2);
        Mc.AttachJackpotBuff(JackpotX5);
        Assert.True(Mc.IsJackpotOrReserved);
        // Base reduce time times 2 for TapX2 times 5 for the jackpot.
        Assert.Equal(GameConst.Data.TappingReduceSecond * 2 * 5, Mc.GetTappingReduceTime());
        // Marking the jackpot's full duration as elapsed lets it end.
        Mc.GetJackpotBuff().ElapsedTime = Mc.GetJackpotBuff().Duration;
        Game.Until(() => !Mc.IsJackpotOrReserved);

        // bonus time lengthens a buff; it ends when its time is used up
        Mc.AttachBuff(SellUp);
        // SellUp itself lasts 60 seconds here. With 60 bonus seconds it is still active at 110
        // elapsed and ends at 120.
        Mc.SetBuffBonusTime(60);
        var buff = Mc.GetBuff();
        buff.ElapsedTime = 110;
        Game.Frames(3);
        Assert.True(buff.IsActive);
        buff.ElapsedTime = 120;
        Game.Until(() => !Mc.GetBuff().IsActive);
        Assert.Equal(1f, Mc.SellMagnification);
    }

    // Free gems for a watched ad, then the button waits for its timer
    [Fact]
    public void FreeGemButtonRewardsAWatchedAdAndThenWaitsForItsTimer() => Game.Run(FreeGem);

    static void FreeGem()
    {
        Game.Boot();
        var gem = Mc.GetGem();
        var user = Windler.Find<IfUser>();
        var button = user.transform.Find("UserSproutSkin/Cash/FreeGem/FreeGemButton").GetComponent<Button>();
        Game.Frames(2);
        Assert.True(button.interactable);
        button.onClick.Invoke();
        // A watched ad adds exactly the reward count, which is also counted in TotalFreeGem.
        Game.Until(() => Mc.GetGem() == gem + GameConst.Data.FreeGemRewardCount);
        Assert.Equal(GameConst.Data.FreeGemRewardCount, Mc.TotalFreeGem);
        var wait = new DateTime(Mc.GetFreeGemAdWatchTime()) - DateTime.UtcNow;
        // The next watch time lies one interval ahead, within 0.1 minute (6 seconds).
        Assert.InRange(wait.TotalMinutes, GameConst.Data.FreeGemIntervalMinute - 0.1, GameConst.Data.FreeGemIntervalMinute);
        Game.Frames(2);
        // Until that time the button is disabled and shows its remaining time.
        Assert.False(button.interactable);
        Assert.True(button.transform.Find("RemainTimeText").gameObject.activeSelf);
    }

    // The shop lists its items and applies one bought with gems; money it lacks is refused
    [Fact]
    public void ShopListsItemsAndAppliesOneBoughtWithGemsButRefusesMissingMoney() => Game.Run(Shop);

    static IfShopDialog OpenShop()
    {
        // Opens the shop from the menu, then returns its dialog, or null if none opened.
        Click(Windler.Find<IfMenu>(), "LeftMenu/ShopButton");
        return Dialog<IfShopDialog>();
    }

    static Transform ShopItem(IfShopDialog shop, string name) =>
        shop.GetComponentsInChildren<Transform>(true).LastOrDefault(t => t.name == name);

    static void Shop()
    {
        Game.Boot();
        var shop = OpenShop();
        Assert.NotNull(shop);
        // Every item without an IAP product id must have a shop entry named after it.
        foreach (var item in ItemData.Table.DataList.Where(d => string.IsNullOrEmpty(d.IapProductId)))
            Assert.NotNull(ShopItem(shop, item.Name));

        var gem = Mc.GetGem();
        var money = Mc.GetReadyMoney();
        Click(ShopItem(shop, "ItemMoneyPack"), "Item/BuyItemButton"); // 2 gems for 1000 money
        Assert.Equal(gem - 2, Mc.GetGem());
        Assert.Equal(money + 1000, Mc.GetReadyMoney());

        Click(ShopItem(shop, "ItemGemForMoney"), "Item/BuyItemButton"); // 2000 money for a gem
        // A purchase without enough money shows the NeedMoreCash message and leaves gems and money
        // unchanged.
        Assert.Equal("#sb(NeedMoreCash)", Message<IfConfirmDialog>("MessageText"));
        Assert.Equal(gem - 2, Mc.GetGem());
        Assert.Equal(money + 1000, Mc.GetReadyMoney());
    }

    [Fact]
    public void ShopItemsApplyByTypeAndTheDisposableOneSellsOnce() => Game.Run(ShopItems);

    static void ShopItems()
    {
        var farmland = StartFarm();
        var shop = OpenShop();
        var slots = Mc.GetTotalEmptyFarmlandCount();
        Click(ShopItem(shop, "ItemFarmlandSlot"), "Item/BuyItemButton");
        // The slot item adds one empty farmland slot and is then marked as purchased.
        Assert.Equal(slots + 1, Mc.GetTotalEmptyFarmlandCount());
        Assert.True(ShopItem(shop, "ItemFarmlandSlot").Find("Item/Purchased").gameObject.activeSelf);
        // Reopening the shop must still show it purchased, so the mark does not belong to the
        // dialog instance only.
        shop.Hide();
        Game.Frames(1);
        shop = OpenShop();
        Assert.True(ShopItem(shop, "ItemFarmlandSlot").Find("Item/Purchased").gameObject.activeSelf);

        var warehouse = farmland.GetWarehouse();
        warehouse.AddProduct(3, 1);
        var spoil = warehouse.GetNextSpoilTime();
        Click(ShopItem(shop, "ItemExpirationDay"), "Item/BuyItemButton");
        // The expiration item pushes the next spoil time back 3 days and reports that count in its
        // message.
        Assert.Equal(spoil.AddDays(3), warehouse.GetNextSpoilTime());
        Assert.Equal(G.StringBag.TranslateFormat("#sb(ExpirationDayItemMsg_d)", 3), Message<IfConfirmDialog>("MessageText"));

        var gem = Mc.GetGem();
        Click(ShopItem(shop, "ItemBuffSellUp"), "Item/BuyItemButton");
        Assert.Equal(SellUp, Mc.GetBuff().DataId);
        // The sell-up buff costs 5 gems.
        Assert.Equal(gem - 5, Mc.GetGem());
        Game.Frames(2);
        // While a buff runs, the other buff item hides its buy button and shows Wait.
        Assert.False(ShopItem(shop, "ItemBuffAutoTap").Find("Item/BuyItemButton").gameObject.activeSelf);
        Assert.True(ShopItem(shop, "ItemBuffAutoTap").Find("Item/Wait").gameObject.activeSelf);
    }

    // Opens the no-ad-chance dialog as the game does when no ad network has an ad for a placement.
    static IfNoAdChanceDialog NoAdChance(Farmland farmland)
    {
        G.Esm.OnlyWatchAdsName = ExternalServiceManager.AdsName.Admob; // no AdMob unit for the build placement
        var build = farmland.GetWorkData().BuildTimeSpanSecond;
        Click(Item(farmland), "Farmland/Build/ReduceBuild/ADButton");
        // Waits until the placement request has finished and some modal is shown.
        Game.Until(() => !G.Esm.IsProcessingShowUserInitiatedPlacement && G.UiManager.GetModalCount() > 0);
        // The failed ad must leave the build time unchanged, within one second.
        Assert.Equal(build, Mc.GetFarmland(farmland.FarmlandData.Id).GetWorkData().BuildTimeSpanSecond, 1f);
        // May be null when the modal shown is a different dialog.
        return Dialog<IfNoAdChanceDialog>();
    }

    /// <summary>
    /// The farmland is bought but not awaited, so it stays in its build state, which offers the
    /// build ad button.
    /// </summary>
    static Farmland Building()
    {
        Game.Boot();
        var data = FarmlandData.Table.DataList[0];
        Assert.True(Mc.BuyFarmland(data));
        return Mc.GetFarmland(data.Id);
    }

    [Fact]
    public void WithNoAdTheNoAdChanceItemIsOfferedOnceAndItsUnpaidPurchaseFailsWithTheCodesMessage() => Game.Run(UnpaidPurchase);

    static void UnpaidPurchase()
    {
        var farmland = Building();
        var gem = Mc.GetGem();
        var dialog = NoAdChance(farmland);
        Assert.NotNull(dialog);
        Assert.Equal("USD 0.99 #sb(NoAdChanceBuy)", Message<IfNoAdChanceDialog>("Content/BuyButton/Text"));
        // With no store of its own installed by the test, the purchase fails. The dialog closes
        // and a message shows the failure code.
        Click(dialog, "Content/BuyButton");
        Game.Frames(1);
        Assert.Null(Dialog<IfNoAdChanceDialog>());
        Assert.Equal(G.StringBag.TranslateFormat("#sb(FailedIapPurchase)", "PaymentDeclined"), Message<IfConfirmDialog>("MessageText"));
        Assert.Equal(gem, Mc.GetGem());
        Click(Dialog<IfConfirmDialog>(), "OkButton");
        Game.Frames(1);

        Assert.Null(NoAdChance(farmland)); // offered again only after NoAdChanceResetTimeHour
        Assert.Equal("#sb(NoAvailableAd)", Message<IfConfirmDialog>("MessageText"));
    }

    // A store that takes the payment, set by this test alone; the receipt decides the rest.
    class PayingStore : IPurchaseStore
    {
        public string Receipt;
        public PurchaseProcessingResult? Result;

        public void Purchase(Product product, string payload, IStoreListener listener)
        {
            product.receipt = Receipt;
            // The transaction id is the payload with a "T" in front.
            product.transactionID = "T" + payload;
            Result = listener.ProcessPurchase(new PurchaseEventArgs(product));
        }
    }

    [Fact]
    public void PaidPurchaseTheBillingServerRefusesIsClosedWithoutGrantingTheItem() => Game.Run(PaidPurchase);

    static void PaidPurchase()
    {
        var farmland = Building();
        var logs = Logs();
        var granted = 0;
        // Counts purchase success events; a refused purchase must raise none.
        G.GameEventSystem.RegisterHandler(typeof(GeInAppPurchaseSuccessed), e => granted++);
        var store = new PayingStore { Receipt = "{\"Store\":\"GooglePlay\",\"Payload\":\"{\\\"json\\\":\\\"{}\\\"}\"}" };
        UnityPurchasing.Store = store;
        var dialog = NoAdChance(farmland);
        Game.Until(() => Dialog<IfAchievementDialog>() != null, 20); // the first ad watched
        var gem = Mc.GetGem();
        Click(dialog, "Content/BuyButton");
        // A receipt that needs server validation leaves the purchase pending.
        Assert.Equal(PurchaseProcessingResult.Pending, store.Result);
        // Waits until the log line for confirming the no-ad-chance product appears.
        Game.Until(() => logs.Any(l => l.StartsWith("[IAP] confirm com.britevex.idlefarm.no_ad_chance")));
        Game.Frames(5);
        // After the refusal there are no gems, no success event and no message dialog.
        Assert.Equal(gem, Mc.GetGem());
        Assert.Equal(0, granted);
        Assert.Null(Dialog<IfConfirmDialog>());

        // a receipt from an unknown store is never validated nor closed; one without a receipt completes at once
        var item = ItemData.Table.Get(GameConst.Data.NoAdChanceItemId);
        logs.Clear();
        // A receipt naming an unknown store stays pending, and no confirm log may follow.
        store.Receipt = "{\"Store\":\"Elsewhere\"}";
        Assert.True(G.IapManager.BuyProduct(item));
        Assert.Equal(PurchaseProcessingResult.Pending, store.Result);
        // With no receipt the listener completes the purchase right away, yet grants nothing.
        store.Receipt = null;
        Assert.True(G.IapManager.BuyProduct(item));
        Assert.Equal(PurchaseProcessingResult.Complete, store.Result);
        Game.Frames(20);
        Assert.DoesNotContain(logs, l => l.StartsWith("[IAP] confirm"));
        Assert.Equal(gem, Mc.GetGem());
        Assert.Equal(0, granted);
    }

    // A completed achievement shows its dialog once, pays its gems and syncs to the social service
    [Fact]
    public void CompletedAchievementShowsItsDialogOncePaysItsGemsAndSyncs() => Game.Run(Achievements);

    static void Achievements()
    {
        var farmland = StartFarm();
        var logs = Logs();
        var gem = Mc.GetGem();
        farmland.GetWarehouse().AddProduct(3, 10);
        // Four sales report 80 and the fifth reports 100, so each sale adds 20.
        for (int i = 0; i < 4; i++) Assert.True(Mc.SellProduct(farmland, 1));
        Game.Frames(15);
        // Progress alone opens no dialog.
        Assert.Null(Dialog<IfAchievementDialog>());
        Assert.Contains("[Social] achievement ACHIEVEMENT_ID_NEW_STORE 80", logs);

        var other = G.UiManager.ShowModalPrefabByName("AchievementDialog"); // the completed one waits for it
        Assert.True(Mc.SellProduct(farmland, 1));
        Game.Frames(15);
        // While the other dialog is open, the reward is not paid yet.
        Assert.Equal(gem, Mc.GetGem());
        other.Dialog.Hide();
        // Hiding the other dialog lets the waiting achievement show and pay 1 gem, within 30.
        Game.Until(() => Mc.GetGem() == gem + 1, 30);
        Assert.Contains("[Social] achievement ACHIEVEMENT_ID_NEW_STORE 100", logs);
        Assert.Equal("#sb(AchievementSell)", Message<IfAchievementDialog>("MainMessageText"));
        Assert.Equal("+1", Message<IfAchievementDialog>("Background/Reward/Gem"));
        Assert.Equal(gem + 1, Mc.GetGem());
        Assert.True(Mc.IsCompleteAchievementId(300100003));

        Click(Dialog<IfAchievementDialog>(), "CloseButton");
        // A further sale after closing shows no dialog again and pays no more gems.
        Assert.True(Mc.SellProduct(farmland, 1));
        Game.Frames(25);
        Assert.Null(Dialog<IfAchievementDialog>());
        Assert.Equal(gem + 1, Mc.GetGem());
    }

    // Each ad network plays a rewarded placement, and the ads are tracked
    [Fact]
    public void EachAdNetworkPlaysARewardedPlacementAndTheAdsAreTracked() => Game.Run(Ads);

    static void Ads()
    {
        Game.Boot();
        var logs = Logs();
        var shop = OpenShop();
        var shows = new[] { "[UnityAds] show rewardedVideo", "[AdColony] show YOUR_ADCOLONY_ZONE_ID_ANDROID_FREEGEM",
            "[Tapjoy] show FreeGem", "[AdMob] show YOUR_ADMOB_AD_UNIT_ID_ANDROID_FREEGEM" };
        for (int i = 0; i < shows.Length; i++)
        {
            // Adding i to the enum value steps through the networks in the order of shows, so that
            // array must follow the enum's declared order.
            G.Esm.OnlyWatchAdsName = ExternalServiceManager.AdsName.UnityAds + i; // one network at a time
            Click(shop, "FreeGem/Watch/WatchButton");
            // Each watch raises the ad count by one and the free-gem total by one reward.
            Game.Until(() => Mc.TotalAdFreeGem == i + 1 && Mc.TotalFreeGem == (i + 1) * GameConst.Data.FreeGemRewardCount);
            Assert.Contains(logs, l => l.StartsWith(shows[i]));
        }
        // The tracking events and the achievement count of 4 cover all four ads watched.
        Assert.Contains("[AppsFlyer] event af_ad_freegem_1 {}", logs);
        Assert.Contains("[Tapjoy] event af_ad/af_ad_1 0", logs);
        Assert.Equal(4, Mc.GetAchievementValue(AchievementType.AdWatch));
    }
}
