/*
 * Maps an asset amount to a league tier through a fixed table of minimum assets and reports a
 * percentile within that tier. GetType picks the tier and GetAsset returns a tier's threshold.
 * CalePercentile combines them by comparing the asset with the next tier's threshold.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Britevex
{
    public class League
    {
        public enum T
        {
            /// <summary>
            /// Invalid has no entry in assetTable, so GetAsset returns 0 for it. The other members
            /// count up from 0 in order, which CalePercentile relies on when it adds 1 to reach the
            /// next tier.
            /// </summary>
            Invalid = -1,
            Newbie,
            Rookie,
            Millionaire,
            Billionaire,
            Trillionaire,
            Quadrillionaire,
            HyperRich,
        }

        private static Dictionary<T, decimal> assetTable = new Dictionary<T, decimal>()
        {
            {T.Newbie, new decimal(0)},
            {T.Rookie, new decimal(MC.M_10000)},
            {T.Millionaire, new decimal(MC.M_1000000)},
            {T.Billionaire, new decimal(MC.M_1000000000)},
            {T.Trillionaire, new decimal(MC.M_1000000000000)},
            {T.Quadrillionaire, new decimal(MC.M_1000000000000000)},
            {T.HyperRich, new decimal(MC.M_1000000000000000000)}
        };

        public static T GetType(decimal asset)
        {
            // Starting at Newbie means a negative asset, which reaches no threshold, still maps to
            // Newbie. The loop keeps the last entry in enumeration order whose threshold the asset
            // reaches; in the listed order, that is the highest tier reached.
            var result = T.Newbie;
            foreach (var item in assetTable)
            {
                if (asset < item.Value)
                {
                    continue;
                }

                result = item.Key;
            }

            return result;
        }

        public static decimal GetAsset(T type)
        {
            if (assetTable.TryGetValue(type, out var asset))
            {
                return asset;
            }

            return new decimal(0);
        }
        
        /// <summary>
        /// 보유 자산 상위 퍼센트 계산
        /// </summary>
        public static int CalePercentile(decimal asset)
        {
            var curGroup = GetType(asset);
            // HyperRich has no next tier, and GetAsset would return 0 for the value after it.
            // Answering HyperRich directly avoids dividing by zero.
            if (curGroup == T.HyperRich)
            {
                return 1;
            }
            
            // decimal.ToInt32 truncates toward zero. The clamp to [1, MC.M_99] keeps the result
            // between MC.M_100 − MC.M_99 and MC.M_100 − 1.
            var percent = decimal.ToInt32((asset / GetAsset(curGroup + 1)) * new decimal(MC.M_100));
            return MC.M_100 - Mathf.Clamp(percent, 1, MC.M_99);
        }
    }
}
