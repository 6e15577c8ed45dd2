/*
 * Packs a money amount into a single int and back. Amounts with fewer than seven integer digits
 * are stored as they are; larger ones become a grade times 1,000,000, plus an integer part times
 * 1,000, plus a fractional part, each part below 1,000 in the packed int. FromMoneyBox and
 * ToMoneyBox convert through StringHelper.MetricUnitFactors, and int.MaxValue stands for
 * decimal.MaxValue in both directions.
 */
using UnityEngine;

namespace Britevex
{
    public class Score
    {
        private static int gradeOffset = 1000000;
        private static int integerOffset = 1000;
        private static int fractionalOffset = 1;
        private static int sliceDigit = 7; // 일의자리가 첫번째 자리임.

        public Score()
        {
        }

        public Score(int value)
        {
            FromInt(value);
        }

        public Score(long value)
        {
            FromInt((int)value);
        }

        public Score(MoneyBox money)
        {
            FromMoneyBox(money);
        }

        public MoneyGrade Grade { get; set; }
        public int Integer { get; set; }
        public int Fractional { get; set; }

        public void FromInt(int value)
        {
            // unity jsonutility 는 int.MaxValue 값을 만나면 내부적으로 오버 플로우를 발생 시킨다. 문제 해결을 위해 임시 방편으로 해당 값은 ui적으로 처리 하지 않고 예외 처리 한다.
            if (value == int.MaxValue)
            {
                Grade = MoneyGrade.Normal;
                Integer = int.MaxValue;
                Fractional = 0;
                return;
            }
            // Worked example: 2,012,345 gives grade 2, Integer 12,345 / 1,000 = 12 and Fractional
            // 345. ToInt rebuilds 2*1,000,000 + 12*1,000 + 345 = 2,012,345.
            Grade = (MoneyGrade)(value / gradeOffset);
            if (Grade == MoneyGrade.Normal)
            {
                Integer = value;
                Fractional = 0;
            }
            else
            {
                Integer = (value % gradeOffset) / integerOffset;
                Fractional = (value % integerOffset) / fractionalOffset;
            }
        }

        public int ToInt()
        {
            if (Grade == MoneyGrade.Normal)
            {
                return Integer;
            }
            else
            {
                return (int)Grade * gradeOffset + Integer * integerOffset + Fractional * fractionalOffset;
            }
        }

        public void FromMoneyBox(MoneyBox money)
        {
            decimal v = money.Value;

            // metric 최대값이 아닌, int.MaxValue 처리 (임시처리)
            if (v == decimal.MaxValue)
            {
                Grade = MoneyGrade.Normal;
                Integer = int.MaxValue;
                Fractional = 0;
                return;
            }

            int digit = MathHelper.GetIntegralDigitCount(v);
            if (digit < sliceDigit)
            {
                Grade = MoneyGrade.Normal;
                Integer = decimal.ToInt32(v);
                Fractional = 0;
            }
            else
            {
                // idx is (digit - 1) / 3, so 7 to 9 digits give grade 2 and 10 to 12 digits give
                // 3. The quotient's whole part becomes Integer, and its first three fractional
                // digits, truncated by decimal.ToInt32, become Fractional.
                int idx = (digit - 1) / 3;
                v = v / StringHelper.MetricUnitFactors[idx];
                Grade = (MoneyGrade)idx;
                Integer = decimal.ToInt32(v);
                Fractional = decimal.ToInt32((v - Integer) * integerOffset);
            }
        }

        public MoneyBox ToMoneyBox()
        {
            decimal v = Integer;
            if (Grade == MoneyGrade.Normal)
            {
                // metric 최대값이 아닌, int.MaxValue 처리
                if (Integer == int.MaxValue)
                {
                    v = decimal.MaxValue;
                }
            }
            else
            {
                int idx = (int)Grade;
                // Multiplies Integer by the grade's factor and Fractional by the next lower
                // factor, reversing the division in FromMoneyBox apart from the digits lost to
                // truncation.
                v = StringHelper.MetricUnitFactors[idx] * Integer + StringHelper.MetricUnitFactors[idx - 1] * Fractional;
            }
            return new MoneyBox(v);
        }

        public static string ToMoneyString(long score)
        {
            return new Score(score).ToMoneyBox().GetValueToString();
        }
    }
}
