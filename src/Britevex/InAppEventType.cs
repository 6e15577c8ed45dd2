/*
 * Names of the tracking events sent to AppsFlyer and, as category and name, to Tapjoy. FARMLAND_D
 * and FARMLAND_OPEN_D are format strings that take a count. The ad events are sent only when a
 * count reaches one of AdEventCounts; otherwise the Get methods give null.
 */
using System;

namespace Britevex
{
    public static class InAppEventType
    {
        /// <summary>
        /// AD is the prefix that both Get methods build on.
        /// </summary>
        public const string AD = "af_ad";

        /// <summary>
        /// Each group pairs a base name with variants whose suffix names a fixed threshold.
        /// </summary>
        public const string ASSET_ACHIEVED = "af_asset_achieved";
        public const string ASSET_ACHIEVED_100000 = "af_asset_achieved_100000";
        public const string ASSET_ACHIEVED_1M = "af_asset_achieved_1m";
        public const string ASSET_ACHIEVED_1B = "af_asset_achieved_1b";
        public const string ASSET_ACHIEVED_1T = "af_asset_achieved_1t";
        public const string ASSET_ACHIEVED_1QD = "af_asset_achieved_1qd";
        public const string ASSET_ACHIEVED_1QT = "af_asset_achieved_1qt";

        public const string GEM_USE = "af_gem_use";
        public const string GEM_USE_1 = "af_gem_use_1";
        public const string GEM_USE_10 = "af_gem_use_10";
        public const string GEM_USE_50 = "af_gem_use_50";
        public const string GEM_USE_100 = "af_gem_use_100";
        public const string GEM_USE_1000 = "af_gem_use_1000";
        public const string GEM_USE_5000 = "af_gem_use_5000";

        public const string FARMLAND = "af_farmland";
        public const string FARMLAND_20 = "af_farmland_20";
        public const string FARMLAND_30 = "af_farmland_30";
        public const string FARMLAND_40 = "af_farmland_40";
        public const string FARMLAND_45 = "af_farmland_45";
        /// <summary>
        /// Used with string.Format: string.Format(FARMLAND_D, 7) gives "af_farmland_7", the same
        /// shape as the fixed FARMLAND_20 to FARMLAND_45.
        /// </summary>
        public const string FARMLAND_D = "af_farmland_{0}";

        public const string FARMLAND_OPEN = "af_farmland_open";
        /// <summary>
        /// string.Format(FARMLAND_OPEN_D, 3) gives "af_farmland_open_3".
        /// </summary>
        public const string FARMLAND_OPEN_D = "af_farmland_open_{0}";
        public const string FARMLAND_OPEN_GEM = "af_farmland_open_gem";
        public const string FARMLAND_OPEN_MONEY = "af_farmland_open_money";

        public const string FARMLAND_LEVEL = "af_farmland_level";
        public const string FARMLAND_LEVEL_5 = "af_farmland_level_5";
        public const string FARMLAND_LEVEL_10 = "af_farmland_level_10";
        public const string FARMLAND_LEVEL_20 = "af_farmland_level_20";
        public const string FARMLAND_LEVEL_30 = "af_farmland_level_30";
        public const string FARMLAND_LEVEL_40 = "af_farmland_level_40";

        public const string SNS_REWARD = "af_sns_reward";
        public const string SNS_REWARD_1 = "af_sns_reward_1";
        public const string SNS_REWARD_5 = "af_sns_reward_5";
        public const string SNS_REWARD_10 = "af_sns_reward_10";
        public const string SNS_REWARD_20 = "af_sns_reward_20";
        public const string SNS_REWARD_30 = "af_sns_reward_30";

        /// <summary>
        /// The numbers are fixed steps, so a count between them, such as 7, has no constant of its
        /// own here.
        /// </summary>
        public const string FARMLAND_SELL = "af_farmland_sell";
        public const string FARMLAND_SELL_1 = "af_farmland_sell_1";
        public const string FARMLAND_SELL_2 = "af_farmland_sell_2";
        public const string FARMLAND_SELL_3 = "af_farmland_sell_3";
        public const string FARMLAND_SELL_4 = "af_farmland_sell_4";
        public const string FARMLAND_SELL_5 = "af_farmland_sell_5";
        public const string FARMLAND_SELL_6 = "af_farmland_sell_6";
        public const string FARMLAND_SELL_11 = "af_farmland_sell_11";
        public const string FARMLAND_SELL_21 = "af_farmland_sell_21";
        public const string FARMLAND_SELL_31 = "af_farmland_sell_31";

        /// <summary>
        /// Both Get methods return null for any count outside these five, so a caller must skip
        /// sending on null.
        /// </summary>
        private static readonly int[] AdEventCounts = { 1, 5, 10, 20, 30 };

        /// <summary>
        /// For example, the fifth FreeGem ad gives "af_ad_freegem_5".
        /// </summary>
        public static string GetAdEventTypeForAppsFlyer(PlacementType type, int count)
        {
            // Array.IndexOf returns -1 when the count is absent, for example 2 or 6.
            if (Array.IndexOf(AdEventCounts, count) < 0)
            {
                return null;
            }
            // The placement name is lowercased with the invariant culture, so the result is the
            // same on every device locale. The thirtieth ad of a placement gives "af_ad_" plus the
            // lowercased name plus "_30".
            return string.Format("{0}_{1}_{2}", AD, type.ToString().ToLowerInvariant(), count);
        }

        /// <summary>
        /// For example, the tenth ad of any kind gives "af_ad_10".
        /// </summary>
        public static string GetAdEventTypeForTapjoy(int totalCount)
        {
            // The count here is the total over all placements, not per placement as in
            // GetAdEventTypeForAppsFlyer.
            if (Array.IndexOf(AdEventCounts, totalCount) < 0)
            {
                return null;
            }
            // A total of 1 gives "af_ad_1", while a total of 2 returns null above.
            return string.Format("{0}_{1}", AD, totalCount);
        }
    }
}
