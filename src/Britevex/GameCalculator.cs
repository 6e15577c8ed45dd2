/*
 * Derives farmland economy values (build cost, build time, sell price, storage size, product price
 * and production time) from FarmlandData and GameConst.Data, along with discard fees, bad-event
 * penalties, ad-customer timing and league reward gems. Per-level farmland values are built
 * lazily: the first call for a farmland Id fills a list for every level up to MaxLevel in one pass
 * and stores it in a static dictionary, and later calls only index that list by level. Most lists
 * grow by multiplying the previous level's entry, so each level depends on all lower ones.
 * CalcFarmlandSellPrice calls CalcFarmlandBuildCost and so fills that cache too, and the discard
 * money fee passes through NumberFloor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Britevex
{
    public class GameCalculator
    {
        /// <summary>
        /// 금액의 자리수에 따라 하위 자리를 반올림해 유효 자리수를 줄인다.
        /// </summary>
        private static decimal NumberFloor(decimal number)
        {
            // Only the integral digits are counted. Amounts at or below the MC.M_6 threshold come
            // back unchanged, fractions included.
            int digitCount = MathHelper.GetIntegralDigitCount(number);
            if (digitCount <= MC.M_6)
            {
                return number;
            }

            // Each wider digit band raises the exponent by 3. A count above MC.M_27 matches no
            // band, so divider stays 0, the power is 1, and the value is only rounded to a whole
            // number.
            int divider = 0;
            if (digitCount <= MC.M_9)
            {
                divider = 3;
            }
            else if (digitCount <= MC.M_12)
            {
                divider = 6;
            }
            else if (digitCount <= MC.M_15)
            {
                divider = 9;
            }
            else if (digitCount <= MC.M_18)
            {
                divider = 12;
            }
            else if (digitCount <= MC.M_21)
            {
                divider = 15;
            }
            else if (digitCount <= MC.M_24)
            {
                divider = 18;
            }
            else if (digitCount <= MC.M_27)
            {
                divider = 21;
            }

            // Divides by MC.M_10 raised to divider and rounds with decimal.Round's default
            // banker's rounding, where an exact .5 goes to the even neighbour. It then multiplies
            // back, so the dropped low digits become zeros. Math.Pow works in double, and its
            // result is cast to decimal.
            return decimal.Round(number / (decimal)Math.Pow(MC.M_10, divider)) * (decimal)Math.Pow(MC.M_10, divider);
        }

        /// <summary>
        /// Returns the cost for a level from a per-Id cached list. Index 0 holds a 0 placeholder so
        /// that the list index equals the level. Level 0 returns 0, and a level above MaxLevel
        /// throws from the list indexer.
        /// </summary>
        public static decimal CalcFarmlandBuildCost(FarmlandData farmlandData, int level = MC.M_1)
        {
            // The table is built once per Id, so later changes to this farmland's data under the
            // same Id are not picked up.
            if (!buildCostTable.ContainsKey(farmlandData.Id))
            {
                var table = new List<decimal>() { 0 };
                for (var lv = 1; lv <= farmlandData.MaxLevel; ++lv)
                {
                    if (lv == MC.M_1)
                    {
                        table.Add(farmlandData.PurchaseMoneyValueDec);
                        continue;
                    }

                    // Level 2 scales the purchase price directly. Each later level multiplies the
                    // previous entry by a factor chosen by comparing MaxLevel with MC.M_20 and
                    // MC.M_30; any other MaxLevel uses the ByMaxLv40 factor. The float factors are
                    // cast to decimal on each multiply.
                    if (lv == MC.M_2)
                    {
                        table.Add(farmlandData.PurchaseMoneyValueDec * (decimal)GameConst.Data.FarmlandBuildCostUpgradeRefValueByLv2);
                    }
                    else if (farmlandData.MaxLevel == MC.M_20)
                    {
                        table.Add(table[lv - 1] * (decimal)GameConst.Data.FarmlandBuildCostUpgradeRefValueByMaxLv20);
                    }
                    else if (farmlandData.MaxLevel == MC.M_30)
                    {
                        table.Add(table[lv - 1] * (decimal)GameConst.Data.FarmlandBuildCostUpgradeRefValueByMaxLv30);
                    }
                    else
                    {
                        table.Add(table[lv - 1] * (decimal)GameConst.Data.FarmlandBuildCostUpgradeRefValueByMaxLv40);
                    }
                }

                buildCostTable.Add(farmlandData.Id, table);
            }

            return buildCostTable[farmlandData.Id][level];
        }

        /// <summary>
        /// Any remainder past whole MC.M_1_F × MC.M_60 spans rounds up to one more unit, so a
        /// partial span always costs a full one.
        /// </summary>
        public static int CalcFarmlandBuildCostGem(float remainSecond)
        {
            // 1분 미만이 남은 경우는 1개 소모
            if (remainSecond < MC.M_1_F * MC.M_60)
            {
                return MC.M_1;
            }

            return Mathf.CeilToInt(remainSecond / (MC.M_1_F * MC.M_60));
        }

        /// <summary>
        /// Follows the same cached, compounding pattern as CalcFarmlandBuildCost, but in float
        /// seconds. Each level after the first is snapped by the adjust list before it is stored,
        /// so the next level multiplies the snapped value.
        /// </summary>
        public static int CalcFarmlandBuildSecond(FarmlandData farmlandData, int level = MC.M_1)
        {
            if (!buildSecondTable.ContainsKey(farmlandData.Id))
            {
                // Reverse<int>() binds to LINQ's Enumerable.Reverse, which yields the list back to
                // front without changing the shared GameConst list; List<T>.Reverse() would
                // reorder the list in place and return nothing. The sequence is enumerated again
                // for every level.
                var adjustValues = GameConst.Data.FarmlandBuildSecondAdjustValueList.Reverse<int>();
                var table = new List<float>() { 0.0f };
                for (var lv = 1; lv <= farmlandData.MaxLevel; ++lv)
                {
                    if (lv == MC.M_1)
                    {
                        // Level 1 is rounded to whole seconds before it is stored as a float.
                        // Higher levels are only rounded on return.
                        table.Add(Mathf.RoundToInt(farmlandData.BuildMinuteUpgradeRefValue * MC.M_1_F * MC.M_60));
                        continue;
                    }

                    float refValue = 0.0f;
                    if (lv == MC.M_2)
                    {
                        refValue = table[lv - 1] * GameConst.Data.FarmlandBuildSecondUpgradeRefValueByLv2;
                    }
                    else if (farmlandData.MaxLevel == MC.M_20)
                    {
                        refValue = table[lv - 1] * GameConst.Data.FarmlandBuildSecondUpgradeRefValueByMaxLv20;
                    }
                    else if (farmlandData.MaxLevel == MC.M_30)
                    {
                        refValue = table[lv - 1] * GameConst.Data.FarmlandBuildSecondUpgradeRefValueByMaxLv30;
                    }
                    else
                    {
                        refValue = table[lv - 1] * GameConst.Data.FarmlandBuildSecondUpgradeRefValueByMaxLv40;
                    }

                    // Scanning from the list's last entry to its first, the first adjustValue ×
                    // MC.M_60 that refValue reaches replaces refValue. If refValue is below every
                    // entry, it is kept. With an ascending list, this snaps refValue down to the
                    // largest listed step it reaches.
                    foreach (var adjustValue in adjustValues)
                    {
                        var tableMax = adjustValue * MC.M_60;
                        if (refValue >= tableMax)
                        {
                            refValue = tableMax;
                            break;
                        }
                    }

                    table.Add(refValue);
                }

                buildSecondTable.Add(farmlandData.Id, table);
            }

            // 튜토리얼 조건에 걸렸을 경우 15초로 고정
            if (G.MainContext.IsTutorial && (G.MainContext.TutorialIndex < Britevex.IfTutorial.TutorialManagementStep))
            {
                // This is checked only after the cache is filled, so the override never skips
                // building the table. It applies while G.MainContext.IsTutorial holds and
                // TutorialIndex is below IfTutorial.TutorialManagementStep.
                return 15;
            }

            // The stored float is rounded to the nearest int only here.
            return Mathf.RoundToInt(buildSecondTable[farmlandData.Id][level]);
        }

        /// <summary>
        /// Sell price is cumulative: each level adds that level's build cost times
        /// FarmlandSellRefValue to the previous entry. Example: build costs of 100 and 300 with a
        /// factor of 0.5 give entries 50 and 50 + 150 = 200.
        /// </summary>
        public static decimal CalcFarmlandSellPrice(FarmlandData farmlandData, int level = MC.M_1)
        {
            if (!sellPriceTable.ContainsKey(farmlandData.Id))
            {
                var table = new List<decimal>() { 0 };
                for (var lv = 1; lv <= farmlandData.MaxLevel; ++lv)
                {
                    if (lv == MC.M_1)
                    {
                        // Calling CalcFarmlandBuildCost here fills buildCostTable for this Id if
                        // it is still empty.
                        table.Add(CalcFarmlandBuildCost(farmlandData) * (decimal)GameConst.Data.FarmlandSellRefValue);
                    }
                    else
                    {
                        table.Add(CalcFarmlandBuildCost(farmlandData, lv) * (decimal)GameConst.Data.FarmlandSellRefValue + table[lv - 1]);
                    }
                }

                sellPriceTable.Add(farmlandData.Id, table);
            }

            return sellPriceTable[farmlandData.Id][level];
        }

        /// <summary>
        /// Storage grows linearly instead of compounding, and each level is rounded on its own. The
        /// level-1 entry is the raw default. Example: a default of 10, a per-farmland ref of 4 and
        /// a global ref of 1.5 add 6 for each unit of (lv − MC.M_1).
        /// </summary>
        public static int CalcStorageSize(FarmlandData farmlandData, int level = MC.M_1)
        {
            if (!storageSizeTable.ContainsKey(farmlandData.Id))
            {
                var refValue = GameConst.Data.StorageSizeUpgradeRefValue; // 기준치
                var table = new List<int>() { 0 };
                for (var lv = 1; lv <= farmlandData.MaxLevel; ++lv)
                {
                    if (lv == MC.M_1)
                    {
                        table.Add(farmlandData.StorageSizeDefaultValue);
                        continue;
                    }

                    table.Add(Mathf.RoundToInt(farmlandData.StorageSizeDefaultValue + (lv - MC.M_1) * farmlandData.StorageSizeUpgradeRefValue * refValue));
                }

                storageSizeTable.Add(farmlandData.Id, table);
            }

            return storageSizeTable[farmlandData.Id][level];
        }

        /// <summary>
        /// Product price compounds per level by a multiplier taken from a level-keyed step list.
        /// Rounding to whole units happens at every level, so each rounding carries into later
        /// levels. Entries are stored as long and widened to decimal on return.
        /// </summary>
        public static decimal CalcProductDefaultPrice(FarmlandData farmlandData, int level = MC.M_1)
        {
            if (!productPriceTable.ContainsKey(farmlandData.Id))
            {
                var steps = GameConst.Data.ProductPriceUpgradeRefValueListByLevel;
                // The step list is enumerated back to front. For each level, the first step whose
                // key is at or below lv supplies the multiplier, and MC.M_1_F is used when no key
                // qualifies. With ascending keys, this picks the highest key not above lv.
                var reverseSteps = steps.Reverse<KeyValuePair<int, float>>();
                var table = new List<long>() { 0 };
                for (var lv = 1; lv <= farmlandData.MaxLevel; ++lv)
                {
                    var refValue = MC.M_1_F;
                    foreach (var it in reverseSteps)
                    {
                        if (lv >= it.Key)
                        {
                            refValue = it.Value;
                            break;
                        }
                    }
                    
                    if (lv == MC.M_1)
                    {
                        table.Add(farmlandData.DefaultPrice);
                    }
                    else
                    {
                        // Rounds to 0 decimals with AwayFromZero: a previous price of 15 with a
                        // multiplier of 1.1 gives 16.5, which is stored as 17. The long cast runs
                        // after rounding, so truncation removes no fraction.
                        table.Add((long)Math.Round(table[lv - 1] * (decimal)refValue, 0, MidpointRounding.AwayFromZero));
                    }
                }

                productPriceTable.Add(farmlandData.Id, table);
            }

            return productPriceTable[farmlandData.Id][level];
        }

        public static int CalcProductAmount(FarmlandData farmlandData, int level = MC.M_1)
        {
            return MC.M_1;
        }

        /// <summary>
        /// Production time in seconds falls linearly from ProductMinute at level 1. The first call
        /// fills the per-Id list, and later calls index it.
        /// </summary>
        public static float CalcProductSecond(FarmlandData farmlandData, int level = MC.M_1)
        {
            if (!productSecondTable.ContainsKey(farmlandData.Id))
            {
                var table = new List<float>() { 0 };
                for (var lv = 1; lv <= farmlandData.MaxLevel; ++lv)
                {
                    if (lv == MC.M_1)
                    {
                        table.Add(farmlandData.ProductMinute * MC.M_60_F);
                        continue;
                    }

                    // The MC.M_60_F factor is multiplied in and divided back out, so secondRef is
                    // a per-level decrement in minutes. It is the span from ProductMinute down to
                    // 0.008, split over (MaxLevel − MC.M_1) steps.
                    var secondRef = (farmlandData.ProductMinute - 0.008f) * MC.M_60_F / (farmlandData.MaxLevel - MC.M_1) / MC.M_60_F; // 최소치는 max level에서 minute 0.008이 되도록
                    table.Add((farmlandData.ProductMinute - (lv - 1) * secondRef) * MC.M_60_F);
                }

                productSecondTable.Add(farmlandData.Id, table);
            }

            // 튜토리얼 중에는 10초로 고정
            if (G.MainContext.IsTutorial)
            {
                // Unlike CalcFarmlandBuildSecond, this override ignores TutorialIndex and holds
                // for as long as IsTutorial is set. The table is still filled first.
                return 10;
            }

            return productSecondTable[farmlandData.Id][level];
        }

        public static int CalcProductExpirationDay(FarmlandData farmlandData, int level = MC.M_1)
        {
            return farmlandData.ExpirationDay;
        }

        /// <summary>
        /// 폐기수수료는 하기 수식의 반올림 작업으로 산출 됩니다.
        /// (상품 최초 가격) * 0.5 * (폐기 된 개수)
        /// </summary>
        public static decimal CalcDiscardSpoilProductMoneyFee(decimal defaultPrice, int spoilCount)
        {
            // spoilCount × MC.M_0_5_F is computed in float and then converted to decimal before it
            // multiplies the price. NumberFloor then trims low digits only from results with more
            // integral digits than its MC.M_6 threshold.
            return NumberFloor(defaultPrice * (decimal)(spoilCount * MC.M_0_5_F));
        }

        /// <summary>
        /// 폐기수수료의 산출된 값으로 기준표를 따라 젬 수수료를 구한다.
        /// </summary>
        public static int CalcDiscardSpoilProductGemFee(decimal moneyFee)
        {
            // Walks the fee table back to front and returns the gem count of the first key not
            // above moneyFee. Example: with keys 0, 1000 and 10000, a fee of 5000 skips 10000 and
            // matches 1000.
            foreach (var it in GameConst.Data.SpoilProductGemFeeByMoneyFee.Reverse<KeyValuePair<decimal, int>>())
            {
                if (moneyFee >= it.Key)
                {
                    return it.Value;
                }
            }

            // Reached only when moneyFee is below every key, in which case the first entry's value
            // is used. First() throws if the table is empty.
            return GameConst.Data.SpoilProductGemFeeByMoneyFee.First().Value;
        }

        /// <summary>
        /// 나쁜 이벤트에 당첨되었을 때 빼앗길 현금을 계산한다.
        /// </summary>
        public static decimal CalcBadEventMoneyValue(decimal myAsset, float ratio)
        {
            // There are three bands. Assets below MC.D_100000 return a fixed MC.M_1000, and assets
            // at or above MC.D_100T return the fixed MC.D_1T. Only the middle band scales myAsset,
            // by (MC.M_1 − ratio), with ratio converted from float to decimal.
            if (myAsset < MC.D_100000)
            {
                return new decimal(MC.M_1000);
            }
            
            if (myAsset >= MC.D_100T)
            {
                return MC.D_1T;
            }
            
            return myAsset * ( new decimal(MC.M_1) - (decimal)ratio);
        }

        /// <summary>
        /// The IsBuff branch is tested first, so for those customers the asset bands are skipped.
        /// The count then comes from the Duration of the BuffData.Table entry fetched with
        /// customerData.I0.
        /// </summary>
        public static int CalcBadEventGemCount(decimal myAsset, CustomerData customerData)
        {
            // 디버프인 경우 개수 계산 후 강탈로 리턴
            if (customerData.IsBuff)
            {
                return CalcDebuffGemCount(BuffData.Table.Get(customerData.I0).Duration);
            }
            
            if (myAsset < MC.D_100000)
            {
                return MC.M_1;
            }

            if (myAsset >= MC.D_100T)
            {
                return MC.M_10;
            }

            // In the middle band, each extra integral digit of myAsset adds one, offset by MC.M_5.
            return MathHelper.GetIntegralDigitCount(myAsset) - MC.M_5;
        }

        /// <summary>
        /// Applies the same round-up rule as CalcFarmlandBuildCostGem, with the span given directly
        /// as MC.M_60_F seconds.
        /// </summary>
        public static int CalcDebuffGemCount(float duration)
        {
            if (duration < MC.M_60_F)
            {
                // 1분 미만이 남은 경우는 1개 소모
                return MC.M_1;
            }
            
            // 넘어간 초를 60으로 나누어 올림처리
            return Mathf.CeilToInt(duration / MC.M_60_F);
        }

        public static int CalcAutoElapsedBuffTime(float time)
        {
            // Mathf.RoundToInt sends an exact .5 to the even integer.
            return Mathf.RoundToInt(time * MC.M_0_3_F);
        }

        /// <summary>
        /// Returns the Ticks of the next slot, treating ADCustomerAppearMinuteList as minute
        /// offsets within an hour.
        /// </summary>
        public static long CalcAdCustomerAppearNextTime(DateTime now)
        {
            // todayBegin holds the start of the current hour: the minutes, seconds and sub-second
            // parts of now are dropped.
            var todayBegin = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
            // The first offset strictly greater than the minutes elapsed this hour wins, so a slot
            // equal to now is skipped. Example: at 14:25:30 with offsets 0, 20 and 40, elapsed is
            // 25.5 and the result is 14:40.
            var index = GameConst.Data.ADCustomerAppearMinuteList.FindIndex(m => m > (now - todayBegin).TotalMinutes);
            if (index != -1)
            {
                todayBegin = todayBegin.AddMinutes(GameConst.Data.ADCustomerAppearMinuteList[index]);
            }
            else
            {
                // When no slot is left this hour, the list's first offset plus MC.M_60 minutes is
                // added to the hour start. An empty list throws here.
                todayBegin = todayBegin.AddMinutes(GameConst.Data.ADCustomerAppearMinuteList[0] + MC.M_60);
            }

            return todayBegin.Ticks;
        }

        public static int CalcLeaguePromotionRewardGemCount(League.T league)
        {
            // List.Find returns the first matching entry, or null when none matches, which yields
            // 0 gems.
            var data = GameConst.Data.LeaguePromotionRewardDataList.Find(d => d.League == league);
            if (data == null)
            {
                return 0;
            }

            return data.Gem;
        }

        /// <summary>
        /// These are per-farmland-Id caches for the Calc methods above. Each list holds a 0
        /// placeholder at index 0, followed by one entry per level up to MaxLevel. Entries are
        /// added on first use, and nothing in this class removes them.
        /// </summary>
        private static Dictionary<int, List<decimal>> buildCostTable = new Dictionary<int, List<decimal>>();
        private static Dictionary<int, List<float>> buildSecondTable = new Dictionary<int, List<float>>();
        private static Dictionary<int, List<decimal>> sellPriceTable = new Dictionary<int, List<decimal>>();
        private static Dictionary<int, List<int>> storageSizeTable = new Dictionary<int, List<int>>();
        private static Dictionary<int, List<long>> productPriceTable = new Dictionary<int, List<long>>();
        private static Dictionary<int, List<float>> productSecondTable = new Dictionary<int, List<float>>();
    }
}
