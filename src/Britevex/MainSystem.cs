/*
 * Drives the periodic simulation: once a data load finishes, a coroutine ticks every tenth of a
 * second and measures the wall-clock gap since the previous tick. Each tick advances every
 * farmland through build, production and warehouse-full states, cycles each farmland's regular
 * customer, spawns the shared event and ad customers, and ages the normal and jackpot buffs. All
 * of this reads and mutates state in G.MainContext, and G.GameEventSystem events announce harvests
 * and customer changes. A load start stops the loop and a load finish restarts it, while asset and
 * upgrade events recheck farmland unlocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Britevex
{
    public class MainSystem : MonoBehaviour
    {
        /// <summary>
        /// UTC time of the last tick. It is read to measure the next tick's gap and, through the ad
        /// customer's exit callback, to schedule that customer's next appearance.
        /// </summary>
        private DateTime prevTime;
        /// <summary>
        /// Seconds between the two most recent ticks, added to every timer in UpdateFarmland. A
        /// late tick simply yields a larger step, for example 0.35 s instead of 0.1 s.
        /// </summary>
        private float deltaTimeSecond;

        /// <summary>
        /// Handle of the running UpdateSystem loop, kept so StopSystem can end exactly that
        /// coroutine; it is null while stopped.
        /// </summary>
        private Coroutine updateCoroutine;

        /// <summary>
        /// True when the normal buff is active, or when any of the ad, event or refund customers is
        /// showing with buff data. While it is true, event and ad picks come from the non-buff
        /// pools.
        /// </summary>
        private bool hasBuffOrBuffCustomer { get { return G.MainContext.GetBuff().IsActive || (G.MainContext.GetAdCustomer().IsAppear && G.MainContext.GetAdCustomer().Data.IsBuff) || (G.MainContext.GetEventCustomer().IsAppear && G.MainContext.GetEventCustomer().Data.IsBuff) || (G.MainContext.GetRefundCustomer().IsAppear && G.MainContext.GetRefundCustomer().Data.IsBuff); } }

        /// <summary>
        /// Handlers are registered here and removed in OnDisable with the same method references,
        /// so a disabled object receives none of these game events.
        /// </summary>
        private void OnEnable()
        {
            G.GameEventSystem.RegisterHandler(typeof(GeGameDataLoadStart), OnGeGameDataLoadStart);
            G.GameEventSystem.RegisterHandler(typeof(GeGameDataLoadFinished), OnGeGameDataLoadFinished);
            G.GameEventSystem.RegisterHandler(typeof(GeMyAssetChanged), OnGeMyAssetChanged);
            G.GameEventSystem.RegisterHandler(typeof(GeUpgradeFarmland), OnGeUpgradeFarmland);
            G.GameEventSystem.RegisterHandler(typeof(GeJackpotBuffChanged), OnGeJackpotBuffChanged);
            G.GameEventSystem.RegisterHandler(typeof(GeClickedEscape), OnGeClickedEscape);
        }

        private void OnDisable()
        {
            G.GameEventSystem.UnregisterHandler(typeof(GeGameDataLoadStart), OnGeGameDataLoadStart);
            G.GameEventSystem.UnregisterHandler(typeof(GeGameDataLoadFinished), OnGeGameDataLoadFinished);
            G.GameEventSystem.UnregisterHandler(typeof(GeMyAssetChanged), OnGeMyAssetChanged);
            G.GameEventSystem.UnregisterHandler(typeof(GeUpgradeFarmland), OnGeUpgradeFarmland);
            G.GameEventSystem.UnregisterHandler(typeof(GeJackpotBuffChanged), OnGeJackpotBuffChanged);
            G.GameEventSystem.UnregisterHandler(typeof(GeClickedEscape), OnGeClickedEscape);
        }

        /// <summary>
        /// The loop is halted for the duration of a load, so no tick runs against context data that
        /// is being replaced.
        /// </summary>
        private void OnGeGameDataLoadStart(GameEvent arg)
        {
            StopSystem();
        }

        /// <summary>
        /// Restarting resets the tick clock and reschedules the ad customer; see UpdateSystem.
        /// </summary>
        private void OnGeGameDataLoadFinished(GameEvent arg)
        {
            StartSystem();
        }

        /// <summary>
        /// Each time the asset changes, this recomputes the empty farmland unlock count and then
        /// checks for a new farmland to unlock, in that order. A completed upgrade runs the same
        /// pair.
        /// </summary>
        private void OnGeMyAssetChanged(GameEvent arg)
        {
            G.MainContext.UpdateUnlockEmptyFarmlandCount();
            G.MainContext.CheckUnlockNewFarmland();
        }

        /// <summary>
        /// Only a completed upgrade triggers the recheck. The cast relies on this handler being
        /// registered for GeUpgradeFarmland alone.
        /// </summary>
        private void OnGeUpgradeFarmland(GameEvent arg)
        {
            GeUpgradeFarmland e = arg as GeUpgradeFarmland;
            if (e.IsCompleted)
            {
                G.MainContext.UpdateUnlockEmptyFarmlandCount();
                G.MainContext.CheckUnlockNewFarmland();
            }
        }

        /// <summary>
        /// Shows the minimize modal when the event reports the jackpot buff as no longer attached;
        /// attaching does nothing here.
        /// </summary>
        private void OnGeJackpotBuffChanged(GameEvent arg)
        {
            var e = arg as GeJackpotBuffChanged;
            if (!e.IsAttached)
            {
                G.UiManager.ShowMinimizeModal();
            }
        }

        /// <summary>
        /// Escape first closes the last open modal. Only when none is open does it show the exit
        /// dialog behind a black curtain.
        /// </summary>
        private void OnGeClickedEscape(GameEvent arg)
        {
            if (G.UiManager.GetModalCount(false) > 0)
            {
                G.UiManager.HideLastModal();
            }
            else
            {
                G.UiManager.ShowModalPrefabByName("ExitDialog", UiManager.ModalOption.BlackCurtain, null);
            }
        }

        /// <summary>
        /// Starts the tick loop and stores its handle for StopSystem.
        /// </summary>
        public void StartSystem()
        {
            updateCoroutine = StartCoroutine(UpdateSystem());
        }

        /// <summary>
        /// Does nothing when no loop is running. Otherwise it stops the loop and clears the handle,
        /// so a repeated call also does nothing.
        /// </summary>
        public void StopSystem()
        {
            if (updateCoroutine != null)
            {
                StopCoroutine(updateCoroutine);
                updateCoroutine = null;
            }
        }

        IEnumerator UpdateSystem()
        {
            // Resetting the clock here makes the first tick's delta cover only the time since the
            // loop started, not the time spent loading.
            deltaTimeSecond = 0f;
            prevTime = DateTime.UtcNow;

            // Each start schedules the ad customer's next appearance from the start time.
            G.MainContext.GetAdCustomer().AppearNextTime = GameCalculator.CalcAdCustomerAppearNextTime(prevTime);
            for (;;)
            {
                // Elapsed time comes from DateTime.UtcNow rather than Time.deltaTime, so every
                // timer advances by the real gap between ticks, independent of frame rate.
                deltaTimeSecond = (float)(DateTime.UtcNow - prevTime).TotalSeconds;
                prevTime = DateTime.UtcNow;

                UpdateFarmland();

                // Eases the EventSystem drag threshold back toward a floor of 10 pixels whenever
                // it sits above that.
                if (EventSystem.current.pixelDragThreshold > 10)
                {
                    // The target is 100 below the current value but never under 10, and Mathf.Lerp
                    // clamps its factor to 1. At a frame delta of 0.02 (factor 2), a threshold of
                    // 250 drops straight to 150 on this tick; the int cast truncates any fraction.
                    EventSystem.current.pixelDragThreshold = (int)Mathf.Lerp(EventSystem.current.pixelDragThreshold, Mathf.Max(EventSystem.current.pixelDragThreshold - 100, 10), Time.deltaTime * 100f);
                }

                // WaitForSeconds runs on scaled time, so the tick cadence follows Time.timeScale,
                // while the amount added per tick still comes from the wall clock.
                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// Advances every farmland's work state and regular customer by deltaTimeSecond, then
        /// handles the global event and ad customers, and finally ages both buffs.
        /// </summary>
        private void UpdateFarmland()
        {
            List<Farmland> farmlandList = G.MainContext.GetFarmlandList();

            for (int i = 0; i < farmlandList.Count; i++)
            {
                Farmland farmland = farmlandList[i];
                FarmlandData farmlandData = farmland.FarmlandData;
                Warehouse warehouse = farmland.GetWarehouse();
                Farmland.WorkData workData = farmland.GetWorkData();
                // A state outside the four handled here leaves the work timers untouched, but the
                // farmland still reaches the regular customer update below.
                switch (workData.State)
                {
                    case Farmland.WorkState.Build:
                    case Farmland.WorkState.Upgrade:
                        {
                            int buildSecond = GameCalculator.CalcFarmlandBuildSecond(farmlandData, farmland.BuildLevel);
                            // The completion check runs before the increment, so completion lands
                            // on the tick after the accumulated time first reaches buildSecond.
                            // With buildSecond 3 and 0.1 s steps, roughly the 31st tick completes
                            // it.
                            if (buildSecond <= workData.BuildTimeSpanSecond)
                            {
                                if (workData.State == Farmland.WorkState.Build)
                                {
                                    G.MainContext.CompleteBuildFarmland(farmland);
                                }
                                else
                                {
                                    G.MainContext.CompleteUpgradeFarmland(farmland);
                                }
                            }
                            else
                            {
                                workData.BuildTimeSpanSecond += deltaTimeSecond;
                            }
                        }
                        break;
                    case Farmland.WorkState.Working:
                        {
                            // Production time scales with the global ProductSpeed multiplier. At
                            // ProductSpeed 2, each 0.1 s tick adds 0.2, so a productSecond of 5
                            // yields a harvest after about 25 ticks.
                            float productSecond = GameCalculator.CalcProductSecond(farmlandData, farmland.CurrentLevel);
                            if (productSecond <= workData.ProductTimeSpanSecond)
                            {
                                int productExpirationDay = GameCalculator.CalcProductExpirationDay(farmlandData, farmland.CurrentLevel);
                                int productAmount = GameCalculator.CalcProductAmount(farmlandData, farmland.CurrentLevel);
                                // A harvest stores the level's product amount with its expiration
                                // day and announces it through GeProductHarvested.
                                warehouse.AddProduct(productExpirationDay, productAmount);
                                G.GameEventSystem.TriggerEvent(new GeProductHarvested()
                                {
                                    Farmland = farmland,
                                });
                                // If the warehouse is now full, the timer is left as is and
                                // production pauses in WarehouseFull. Otherwise the timer restarts
                                // from zero, dropping any overshoot past productSecond.
                                if (warehouse.IsFull)
                                {
                                    workData.State = Farmland.WorkState.WarehouseFull;
                                }
                                else
                                {
                                    workData.ProductTimeSpanSecond = 0f;
                                }
                            }
                            else
                            {
                                workData.ProductTimeSpanSecond += (deltaTimeSecond * G.MainContext.ProductSpeed);
                            }
                        }
                        break;
                    case Farmland.WorkState.WarehouseFull:
                        // Production resumes with a fresh timer as soon as the warehouse has room
                        // for at least one unit.
                        if (warehouse.CurrentCount < warehouse.StorageSize)
                        {
                            workData.ProductTimeSpanSecond = 0f;
                            workData.State = Farmland.WorkState.Working;
                        }
                        break;
                }

                // update customer
                RegularCustomer regularCustomer = farmland.GetRegularCustomer();
                int count = warehouse.CurrentCount;
                int spoilCount = warehouse.SpoilCount;
                // Regular customers only cycle while nothing in the warehouse has spoiled and the
                // farmland is producing or full. Building, upgrading or any spoilage sends control
                // to the hiding branch instead.
                if (spoilCount == 0 && (workData.State == Farmland.WorkState.Working || workData.State == Farmland.WorkState.WarehouseFull))
                {
                    if (regularCustomer.IsAppear)
                    {
                        regularCustomer.DisappearWaitTimeSpanSecond += deltaTimeSecond;
                        // A visible customer leaves after CustomerAppearPeriodSecond of
                        // accumulated time. Leaving clears its jackpot id and confirmation flag
                        // and restarts the appear timer.
                        if (regularCustomer.DisappearWaitTimeSpanSecond >= farmland.CustomerAppearPeriodSecond)
                        {
                            regularCustomer.IsAppear = false;
                            regularCustomer.JackpotBuffId = 0;
                            regularCustomer.IsNeedConfirm = false;
                            regularCustomer.AppearWaitTimeSpanSecond = 0f;
                            G.GameEventSystem.TriggerEvent(new GeRegularCustomerNotify()
                            {
                                Farmland = farmland,
                                IsAppear = false,
                            });
                        }
                    }
                    else
                    {
                        // The appear timer is scaled by RegularCustomerAppearRate, so at a rate of
                        // 1.5 an interval of 30 s is reached after 20 s.
                        regularCustomer.AppearWaitTimeSpanSecond += (deltaTimeSecond * G.MainContext.RegularCustomerAppearRate);
                        if (regularCustomer.AppearWaitTimeSpanSecond >= farmland.CustomerAppearIntervalSecond)
                        {
                            // A customer appears only when there is stock. With an empty warehouse
                            // the timer restarts, and a full interval must pass again.
                            if (count > 0)
                            {
                                regularCustomer.DataId = CustomerData.Table.PickRandomForRegularId();
                                regularCustomer.IsAppear = true;
                                // A customer arriving at a farmland other than the current one is
                                // flagged as needing confirmation.
                                regularCustomer.IsNeedConfirm = farmland != G.MainContext.CurrentFarmland;
                                regularCustomer.DisappearWaitTimeSpanSecond = 0f;

                                decimal myAsset = G.MainContext.GetMyAsset();

                                // A jackpot buff id of 0 means the current asset gives no jackpot,
                                // and the probability then stays 0.
                                int jackpotBuffId = GameConst.Data.GetJackpotBuffIdByMyAsset(myAsset);

                                float jackpotProb = 0f;
                                if (jackpotBuffId != 0)
                                {
                                    // The probability depends on warehouse fill: 30 units in a
                                    // 100-unit warehouse gives a ratio of 0.3 for the
                                    // JackpotPercentByWarehouse lookup. The float cast avoids
                                    // integer division, which would give 0.
                                    float warehouseRatio = (float)count / warehouse.StorageSize;
                                    jackpotProb = GameConst.Data.JackpotPercentByWarehouse.Calculate(warehouseRatio);
                                }

                                decimal defaultPrice = GameCalculator.CalcProductDefaultPrice(farmlandData, farmland.CurrentLevel);
                                float variation;
                                bool isJackpot;
                                // The price and variation are rolled once per appearance.
                                // isJackpot only takes effect under the condition that follows.
                                regularCustomer.CurrentPrice = farmland.CalcRegularCustomerPrice(jackpotProb, out variation, out isJackpot);
                                regularCustomer.VariationPercent = variation;
                                // A jackpot id is assigned only when no jackpot is active or
                                // reserved and no regular customer on any farmland, this one
                                // included, currently holds a jackpot id.
                                if (!G.MainContext.IsJackpotOrReserved && G.MainContext.GetFarmlandList().Count(f => f.GetRegularCustomer().JackpotBuffId != 0) == 0)
                                {
                                    if (isJackpot)
                                    {
                                        regularCustomer.JackpotBuffId = jackpotBuffId;
                                    }
                                    // The tag is recorded even when the roll already produced a
                                    // jackpot, so this branch runs only once while the tag stays
                                    // in the used list.
                                    if (myAsset >= 10000 && !G.MainContext.IsExistUsedTag("RegularCustomerForceJackpotTag"))
                                    {
                                        // 자산이 일만 골드 이상일 때 한번은 잭팟을 보여주는 작업
                                        G.MainContext.AddUsedTag("RegularCustomerForceJackpotTag");
                                        if (regularCustomer.JackpotBuffId == 0)
                                        {
                                            regularCustomer.JackpotBuffId = 400104012;
                                            // The forced offer uses the maximum variation. A
                                            // default price of 200 with PriceVariationMaxRate 0.25
                                            // becomes 200 + 50 = 250, with a variation of 25
                                            // percent.
                                            regularCustomer.CurrentPrice = defaultPrice + Math.Round(defaultPrice * (decimal)farmlandData.PriceVariationMaxRate);
                                            regularCustomer.VariationPercent = farmlandData.PriceVariationMaxRate * 100f;
                                        }
                                    }
                                }
                                G.MainContext.IncAchievementValue(AchievementType.CustomerAppear);
                                G.GameEventSystem.TriggerEvent(new GeRegularCustomerNotify()
                                {
                                    Farmland = farmland,
                                    IsAppear = true,
                                });
                                G.MainContext.PlayCustomerSound(regularCustomer.Data.SoundName, regularCustomer.Data.SoundCount);
                            }
                            else
                            {
                                regularCustomer.AppearWaitTimeSpanSecond = 0f;
                            }
                        }
                    }
                }
                else
                {
                    // Records whether a customer was showing, so the disappear event fires only
                    // when one was actually removed.
                    bool setHideCustomer = regularCustomer.IsAppear;
                    regularCustomer.IsAppear = false;
                    // The appear timer restarts when the farmland is not producing, or when a
                    // showing customer was just removed because of spoilage. If spoilage persists
                    // with no customer shown, the timer keeps its value.
                    if (spoilCount == 0 || (setHideCustomer && spoilCount > 0)) regularCustomer.AppearWaitTimeSpanSecond = 0f;
                    if (setHideCustomer)
                    {
                        G.GameEventSystem.TriggerEvent(new GeRegularCustomerNotify()
                        {
                            Farmland = farmland,
                            IsAppear = false,
                        });
                    }
                }
            }

            // Event and ad customers are handled only once at least one farmland exists and
            // outside the tutorial.
            if (farmlandList.Count > 0 && !G.MainContext.IsTutorial)
            {
                EventCustomer eventCus = G.MainContext.GetEventCustomer();
                AdCustomer adCus = G.MainContext.GetAdCustomer();
                // While a jackpot is active or reserved, the event customer is cleared, and the ad
                // customer is hidden and rescheduled from this tick.
                if (G.MainContext.IsJackpotOrReserved)
                {
                    eventCus.DataId = 0;
                    eventCus.IsAppear = false;
                    eventCus.AppearWaitTimeSpanSecond = 0f;
                    adCus.IsAppear = false;
                    adCus.AppearNextTime = GameCalculator.CalcAdCustomerAppearNextTime(prevTime);
                }
                else
                {
                    // update event customer
                    if (!eventCus.IsAppear)
                    {
                        eventCus.AppearWaitTimeSpanSecond += deltaTimeSecond;
                        // The event wait accumulates real seconds against a setting given in
                        // minutes; for example, 3 minutes needs 180 s.
                        if (eventCus.AppearWaitTimeSpanSecond >= GameConst.Data.EventCustomerAppearIntervalMinute * 60)
                        {
                            // A DataId that is already set is shown without further checks.
                            // Otherwise a new pick needs no global-type customer on screen and
                            // IsPossibleGlobalCustomerAppear to allow one; if neither holds, the
                            // wait restarts.
                            if (eventCus.DataId != 0 || (!G.MainContext.IsAppearGlobalTypeCustomer() && G.MainContext.IsPossibleGlobalCustomerAppear()))
                            {
                                if (eventCus.DataId == 0)
                                {
                                    // Below EventCustomerBadEventAppearAsset only good events are
                                    // drawn. Above it, a bad-event guard buff narrows the pool to
                                    // good events, and a present buff or buff customer narrows it
                                    // to non-buff events, giving four pools.
                                    if (G.MainContext.GetMyAsset() < GameConst.Data.EventCustomerBadEventAppearAsset)
                                    {
                                        eventCus.DataId = hasBuffOrBuffCustomer ? CustomerData.Table.PickRandomForNonBuffGoodEventId() : CustomerData.Table.PickRandomForGoodEventId();
                                    }
                                    else
                                    {
                                        bool isExistBadEventGuardBuff = G.MainContext.HasBadEventGuardBuff();
                                        eventCus.DataId = hasBuffOrBuffCustomer ?
                                            isExistBadEventGuardBuff ? CustomerData.Table.PickRandomForNonBuffGoodEventId() : CustomerData.Table.PickRandomForNonBuffEventId() :
                                            isExistBadEventGuardBuff ? CustomerData.Table.PickRandomForGoodEventId() : CustomerData.Table.PickRandomForEventId();
                                    }
                                }
                                // onExit clears the event customer, restarts its wait and records
                                // the disappear time. It is handed to the customer to run when it
                                // leaves, or it runs at once when the pick returned no id.
                                Action onExit = () => { eventCus.DataId = 0; eventCus.IsAppear = false; eventCus.AppearWaitTimeSpanSecond = 0f; G.MainContext.SetCustomerDisappearTime(); };
                                if (eventCus.DataId != 0)
                                {
                                    eventCus.IsAppear = true;
                                    eventCus.OnExit = onExit;
                                    G.MainContext.IncAchievementValue(AchievementType.CustomerAppear);
                                }
                                else
                                {
                                    onExit();
                                }
                            }
                            else
                            {
                                eventCus.AppearWaitTimeSpanSecond = 0f;
                            }
                        }
                    }

                    // update ad customer
                    if (!adCus.IsAppear && adCus.AppearNextTime <= prevTime.Ticks)
                    {
                        // The ad customer is due once the current tick's Ticks reach
                        // AppearNextTime. If a global customer cannot appear now, the time is
                        // pushed forward instead.
                        if (!G.MainContext.IsAppearGlobalTypeCustomer() && G.MainContext.IsPossibleGlobalCustomerAppear())
                        {
                            adCus.DataId = hasBuffOrBuffCustomer ? CustomerData.Table.PickRandomForNonBuffAdId() : CustomerData.Table.PickRandomForAdId();
                            adCus.IsAppear = true;
                            // The lambda reads the prevTime field when it runs, so the reschedule
                            // is based on the tick current at exit, not at appearance.
                            Action onExit = () => { adCus.IsAppear = false; adCus.AppearNextTime = GameCalculator.CalcAdCustomerAppearNextTime(prevTime); G.MainContext.SetCustomerDisappearTime(); };
                            adCus.OnExit = onExit;

                            // A DataId of 0 means no ad customer was picked. Exiting at once hides
                            // it and schedules the next attempt.
                            if (adCus.DataId != 0)
                            {
                                G.MainContext.IncAchievementValue(AchievementType.CustomerAppear);
                            }
                            else
                            {
                                onExit();
                            }
                        }
                        else
                        {
                            adCus.AppearNextTime = GameCalculator.CalcAdCustomerAppearNextTime(prevTime);
                        }
                    }
                }
            }

            // The normal and jackpot buffs are tracked separately. Each ages by the same real-time
            // step and is detached once its RemainTime reaches zero or below.
            Buff buff = G.MainContext.GetBuff();
            if (buff.IsActive)
            {
                buff.ElapsedTime += deltaTimeSecond;
                if (buff.RemainTime <= 0f)
                {
                    G.MainContext.DetachBuff();
                }
            }
            Buff jackpotBuff = G.MainContext.GetJackpotBuff();
            if (jackpotBuff.IsActive)
            {
                jackpotBuff.ElapsedTime += deltaTimeSecond;
                if (jackpotBuff.RemainTime <= 0f)
                {
                    G.MainContext.DetachJackpotBuff();
                }
            }
        }
    }
}
