using UnityEngine;

namespace Britevex
{
    public static class MC
    {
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
        public static decimal D_10QT = new decimal(1000000000000000000) * 10;
        public static decimal D_100QT = new decimal(1000000000000000000) * 100;
        public static decimal D_1SX = new decimal(1000000000000000000) * 1000;
        public static decimal D_10SX = new decimal(1000000000000000000) * 10000;
        public static decimal D_100SX = new decimal(1000000000000000000) * 100000;
        public static decimal D_1SP = new decimal(1000000000000000000) * 1000000;
        public static decimal D_10SP = new decimal(1000000000000000000) * 10000000;
        public static decimal D_100SP = new decimal(1000000000000000000) * 100000000;
        public static decimal D_1OT = new decimal(1000000000000000000) * 1000000000;
        public static decimal D_10OT = new decimal(1000000000000000000) * 10000000000;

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
    }
}
