/*
 * Holds shared numeric constants: two parallel series of decimal powers of ten, D_ and E_, each
 * running from one up to ten to the twenty-eighth, followed by int, long and float constants whose
 * names spell their values. MathHelper.GetIntegralDigitCount compares against the E_ series to
 * count integer digits. Ten to the twenty-eighth is the largest power of ten that fits in decimal,
 * whose maximum is about 7.9 times that.
 */
using UnityEngine;

namespace Britevex
{
    public static class MC
    {
        /// <summary>
        /// These are static fields rather than constants, so they are evaluated once at type
        /// initialisation, in declaration order. Each holds a power of ten; for example D_1B holds
        /// 1,000,000,000, ten to the ninth.
        /// </summary>
        public static decimal D_1 = new decimal(1);
        public static decimal D_10 = new decimal(10);
        public static decimal D_100 = new decimal(100);
        public static decimal D_1000 = new decimal(1000);
        public static decimal D_10000 = new decimal(10000);
        public static decimal D_100000 = new decimal(100000);
        public static decimal D_1M = new decimal(1000000);
        public static decimal D_10M = new decimal(10000000);
        public static decimal D_100M = new decimal(100000000);
        public static decimal D_1B = new decimal(1000000000);
        public static decimal D_10B = new decimal(10000000000);
        public static decimal D_100B = new decimal(100000000000);
        public static decimal D_1T = new decimal(1000000000000);
        public static decimal D_10T = new decimal(10000000000000);
        public static decimal D_100T = new decimal(100000000000000);
        public static decimal D_1QD = new decimal(1000000000000000);
        public static decimal D_10QD = new decimal(10000000000000000);
        public static decimal D_100QD = new decimal(100000000000000000);
        public static decimal D_1QT = new decimal(1000000000000000000);
        /// <summary>
        /// From ten to the nineteenth upward the value exceeds long.MaxValue, about 9.22 times ten
        /// to the eighteenth, so it cannot go through the long constructor. It is instead produced
        /// by multiplying ten to the eighteenth in decimal; here times 10 gives ten to the
        /// nineteenth.
        /// </summary>
        public static decimal D_10QT = new decimal(1000000000000000000) * 10;
        public static decimal D_100QT = new decimal(1000000000000000000) * 100;
        public static decimal D_1SX = new decimal(1000000000000000000) * 1000;
        public static decimal D_10SX = new decimal(1000000000000000000) * 10000;
        public static decimal D_100SX = new decimal(1000000000000000000) * 100000;
        public static decimal D_1SP = new decimal(1000000000000000000) * 1000000;
        public static decimal D_10SP = new decimal(1000000000000000000) * 10000000;
        public static decimal D_100SP = new decimal(1000000000000000000) * 100000000;
        public static decimal D_1OT = new decimal(1000000000000000000) * 1000000000;
        /// <summary>
        /// Ten to the eighteenth times ten to the tenth gives ten to the twenty-eighth, the top of
        /// the series. One more factor of ten would exceed decimal.MaxValue, and decimal
        /// multiplication would throw OverflowException during type initialisation.
        /// </summary>
        public static decimal D_10OT = new decimal(1000000000000000000) * 10000000000;

        /// <summary>
        /// E_n equals ten to the n, the same values as the D_ series. GetIntegralDigitCount relies
        /// on E_n being the smallest value with n+1 integer digits.
        /// </summary>
        public static decimal E_00 = new decimal(1);
        public static decimal E_01 = new decimal(10);
        public static decimal E_02 = new decimal(100);
        public static decimal E_03 = new decimal(1000);
        public static decimal E_04 = new decimal(10000);
        public static decimal E_05 = new decimal(100000);
        public static decimal E_06 = new decimal(1000000);
        public static decimal E_07 = new decimal(10000000);
        public static decimal E_08 = new decimal(100000000);
        public static decimal E_09 = new decimal(1000000000);
        public static decimal E_10 = new decimal(10000000000);
        public static decimal E_11 = new decimal(100000000000);
        public static decimal E_12 = new decimal(1000000000000);
        public static decimal E_13 = new decimal(10000000000000);
        public static decimal E_14 = new decimal(100000000000000);
        public static decimal E_15 = new decimal(1000000000000000);
        public static decimal E_16 = new decimal(10000000000000000);
        public static decimal E_17 = new decimal(100000000000000000);
        public static decimal E_18 = new decimal(1000000000000000000);
        /// <summary>
        /// As with D_10QT, exponents above 18 are built by decimal multiplication because the
        /// literal would not fit in a long.
        /// </summary>
        public static decimal E_19 = new decimal(1000000000000000000) * 10;
        public static decimal E_20 = new decimal(1000000000000000000) * 100;
        public static decimal E_21 = new decimal(1000000000000000000) * 1000;
        public static decimal E_22 = new decimal(1000000000000000000) * 10000;
        public static decimal E_23 = new decimal(1000000000000000000) * 100000;
        public static decimal E_24 = new decimal(1000000000000000000) * 1000000;
        public static decimal E_25 = new decimal(1000000000000000000) * 10000000;
        public static decimal E_26 = new decimal(1000000000000000000) * 100000000;
        public static decimal E_27 = new decimal(1000000000000000000) * 1000000000;
        public static decimal E_28 = new decimal(1000000000000000000) * 10000000000;

        /// <summary>
        /// Integer constants named after their own values. Those from one trillion upward are typed
        /// long because they exceed int.MaxValue, about 2.1 billion.
        /// </summary>
        public const int M_1 = 1;
        public const int M_2 = 2;
        public const int M_5 = 5;
        public const int M_6 = 6;
        public const int M_9 = 9;
        public const int M_10 = 10;
        public const int M_12 = 12;
        public const int M_15 = 15;
        public const int M_18 = 18;
        public const int M_20 = 20;
        public const int M_21 = 21;
        public const int M_24 = 24;
        public const int M_27 = 27;
        public const int M_30 = 30;
        public const int M_60 = 60;
        public const int M_99 = 99;
        public const int M_100 = 100;
        public const int M_1000 = 1000;
        public const int M_10000 = 10000;
        public const int M_1000000 = 1000000;
        public const int M_1000000000 = 1000000000;
        public const long M_1000000000000 = 1000000000000;
        public const long M_1000000000000000 = 1000000000000000;
        public const long M_1000000000000000000 = 1000000000000000000;

        /// <summary>
        /// Float counterparts of a few values, with the underscore after the integer part standing
        /// for the decimal point; for example, M_0_5_F is 0.5f.
        /// </summary>
        public const float M_1_F = 1f;
        public const float M_60_F = 60f;
        public const float M_0_5_F = 0.5f;
        public const float M_0_3_F = 0.3f;
    }
}
