/*
 * Formats numbers and time spans for display. NumberToUnitFormat prints small values as grouped
 * integers. It shortens large values to a few leading digits plus a MoneyGrade unit name, using
 * Pow to truncate and MetricUnitFactors to scale. TimeSpanToString shows the largest nonzero time
 * part and the part just below it, through translated formats.
 */
using EasyMobile;
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Britevex
{
    public class StringHelper
    {
        /// <summary>
        /// Each index is cast to MoneyGrade to get the unit name, so this array must stay aligned
        /// with that enum.
        /// </summary>
        public static decimal[] MetricUnitFactors = { MC.D_1, MC.D_1000, MC.D_1M, MC.D_1B , MC.D_1T, MC.D_1QD, MC.D_1QT, MC.D_1SX, MC.D_1SP, MC.D_1OT};

        public static decimal[] Pow = {
        MC.D_1,MC.D_10,MC.D_100,MC.D_1000,MC.D_10000,MC.D_100000,
        MC.D_1M,MC.D_10M,MC.D_100M,
        MC.D_1B,MC.D_10B,MC.D_100B,
        MC.D_1T,MC.D_10T,MC.D_100T,
        MC.D_1QD,MC.D_10QD,MC.D_100QD,
        MC.D_1QT,MC.D_10QT,MC.D_100QT,
        MC.D_1SX,MC.D_10SX,MC.D_100SX,
        MC.D_1SP,MC.D_10SP,MC.D_100SP,
        MC.D_1OT,MC.D_10OT,};

        /// <summary>
        /// For example, with 12,345,678 and the defaults: there are 8 integral digits, the value
        /// truncates to 12,340,000, unitIndex is (8-1)/3 = 2, dividing gives 12.34, and "G4" prints
        /// "12.34" followed by MoneyGrade 2. decimal.MaxValue is shown as "MAX".
        /// </summary>
        public static string NumberToUnitFormat(decimal value, int sliceDigit = 7, int showDigit = 4, bool isZeroTrim = true)
        {
            if (decimal.MaxValue == value) { return "MAX"; }

            int integralDigit = MathHelper.GetIntegralDigitCount(value);
            // With the default of 7, values with fewer integral digits print in full with
            // thousands separators; for example, 123456 gives 123,456.
            if (integralDigit < sliceDigit)
            {
                return value.ToString(("N0"), CultureInfo.InvariantCulture);
            }

            int sliceDigitDif = integralDigit - showDigit;
            // Truncates toward zero, keeping only the top showDigit digits, so the output is never
            // rounded up.
            value = Math.Truncate(value / Pow[sliceDigitDif]) * Pow[sliceDigitDif];

            int unitIndex = (integralDigit -1) / 3;
            value /= MetricUnitFactors[unitIndex];
            // "G" trims trailing zeros. "N" keeps a fixed number of decimals so the total digit
            // count stays at showDigit.
            string format = (isZeroTrim) ? "G" + showDigit : "N" + (showDigit - MathHelper.GetIntegralDigitCount(value));

            string valueText = value.ToString(format, CultureInfo.InvariantCulture);
            return string.Format("{0} {1}", valueText, (MoneyGrade)unitIndex);
        }

        public static string TimeSpanToString(TimeSpan ts)
        {
            var builder = new StringBuilder();
            // A negative span is shown as its positive length after a leading minus.
            if (ts.Ticks < 0)
            {
                ts = ts.Negate();
                builder.Append("- ");
            }

            if (ts.Days != 0)
                builder.Append(G.StringBag.TranslateFormat("#sb(TimeDH_dd)", ts.Days, ts.Hours));
            else if (ts.Hours != 0)
                builder.Append(G.StringBag.TranslateFormat("#sb(TimeHM_dd)", ts.Hours, ts.Minutes));
            else if (ts.Minutes != 0)
                builder.Append(G.StringBag.TranslateFormat("#sb(TimeMS_dd)", ts.Minutes, ts.Seconds));
            else
                builder.Append(G.StringBag.TranslateFormat("#sb(TimeS_d)", ts.Seconds));
            return builder.ToString();
        }
    }
}
