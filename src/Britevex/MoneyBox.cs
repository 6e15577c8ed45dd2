/*
 * Wraps a decimal balance with guarded changes. IncMoney saturates at decimal.MaxValue instead of
 * overflowing, DecMoney refuses amounts larger than the balance, and both reject negative amounts
 * by returning false.
 */
using UnityEngine;

namespace Britevex
{
    public class MoneyBox
    {
        private decimal value;

        public MoneyBox()
        {
            value = 0m;
        }

        public MoneyBox(decimal amount)
        {
            value = amount;
        }

        public decimal Value { get { return value; } }

        public bool IncMoney(decimal amount)
        {
            if (amount < 0m) return false;

            // Comparing against the remaining headroom avoids the OverflowException decimal
            // addition would throw. Adding 10 when only 5 of headroom remains leaves
            // decimal.MaxValue.
            if ((decimal.MaxValue - amount) >= value)
            {
                value += amount;
            }
            else
            {
                value = decimal.MaxValue;
            }
            return true;
        }

        public bool DecMoney(decimal amount)
        {
            if (amount < 0m || value - amount < 0m) return false;
            value -= amount;
            return true;
        }

        public string GetValueToString()
        {
            return StringHelper.NumberToUnitFormat(value, 7, 4, true);
        }

        public int GetDigit()
        {
            return decimal.Floor(value).ToString().Length;
        }
    }
}
