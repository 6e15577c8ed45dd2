/*
 * Defines customer categories and the per-customer row, whose generic fields I0, I1, F0 and F1 are
 * read differently depending on CustomerType. TranslatedDesc picks a description by type and fills
 * the translated Desc format with values from those fields. Buff rows take their details from the
 * linked BuffData row through I0. Good-event rows can add a bonus text on a new line when their
 * bonus field is positive.
 */
using UnityEngine;
using FutureA;
using System;

namespace Britevex
{
    public class CustomerCategory
    {
        public enum T
        {
            None = -1,
            Regular,
            GoodEvent,
            BadEvent,
            Ad,
            Refund,
            Cleaner,
        }

        /// <summary>
        /// Only GoodEvent and BadEvent count as events; None, Regular, Ad, Refund and Cleaner do
        /// not.
        /// </summary>
        public static bool IsEvent(T type)
        {
            return type == T.GoodEvent || type == T.BadEvent;
        }
    }


    public class CustomerData : GameData
    {
        public static CustomerDataTable Table;

        public CustomerCategory.T Category { get; set; }

        public CustomerType Type { get; set; }

        public string Message { get; set; }
        public string Desc { get; set; }
        public float Prob { get; set; }

        public int I0 { get; set; }
        public int I1 { get; set; }

        public float F0 { get; set; }
        public float F1 { get; set; }

        public string IconPath { get; set; }
        public string SoundName { get; set; }
        public int SoundCount { get; set; }

        public bool IsBuff
        {
            get { return Type == CustomerType.Buff; }
        }

        public string TranslatedDesc
        {
            get
            {
                switch (this.Type)
                {
                    case CustomerType.Buff:
                        // The bonus part is empty unless this row is a good event with F1 above
                        // zero.
                        return TranslatedBuffDesc + TranslatedBuffBonusDesc;

                    case CustomerType.MoneyVariation:
                        // An F0 below 1 is a loss: the amount is computed from the player's
                        // current asset and shown in unit format. Otherwise the gain is shown as a
                        // percentage; for example, F0 1.25 gives 25.
                        if (this.F0 < 1)
                        {
                            var variation = GameCalculator.CalcBadEventMoneyValue(G.MainContext.GetMyAsset(), this.F0);
                            return G.StringBag.TranslateFormat(Desc, StringHelper.NumberToUnitFormat(variation, 7, 4));
                        }
                        return G.StringBag.TranslateFormat(Desc, Mathf.RoundToInt(Mathf.Abs(this.F0 - 1) * 100)) + TranslatedMoneyBonusDesc;

                    case CustomerType.Gem:
                        return G.StringBag.TranslateFormat(Desc, I0) + TranslatedGemBonusDesc;

                    case CustomerType.RefundMoney:
                        // F0 is a multiplier, so 1.1 gives 10; an F0 below 1 gives a negative
                        // number.
                        return G.StringBag.TranslateFormat(Desc, Mathf.RoundToInt((F0 - 1) * 100));

                    default:
                        return G.StringBag.Translate(Desc);
                }
            }
        }

        public string TranslatedBuffDesc
        {
            get
            {
                if (this.IsBuff == false) { return string.Empty; }

                // For buff customers, I0 holds the id of the linked BuffData row.
                BuffData buffData = BuffData.Table.Get(this.I0);

                // Minutes are floored for display, so 2.5 minutes reads as 2. The Tap case uses
                // rounded total seconds instead, so 0.5 minutes gives 30.
                int floorDurationMin = Mathf.FloorToInt(buffData.DurationMin);
                int roundDurationSec = Mathf.RoundToInt(buffData.DurationMin * 60);

                switch (buffData.Type)
                {
                    case BuffType.SellVariation:
                        // Shows how far F0 is from 1 in either direction, so both 0.8 and 1.2 give
                        // 20.
                        return G.StringBag.TranslateFormat(Desc, floorDurationMin, Mathf.RoundToInt(Mathf.Abs(buffData.F0 - 1) * 100));
                    case BuffType.ProductSpeed:
                    case BuffType.CustomerAppearRate:
                        // A multiplier of 1 or more is passed, rounded, as a second argument;
                        // below 1, only the duration is formatted.
                        if (buffData.F0 >= 1)
                        {
                            return G.StringBag.TranslateFormat(Desc, floorDurationMin, Mathf.RoundToInt(buffData.F0));
                        }
                        return G.StringBag.TranslateFormat(Desc, floorDurationMin);
                    case BuffType.Tap:
                        return G.StringBag.TranslateFormat(Desc, roundDurationSec, Mathf.RoundToInt(buffData.F0));

                    default:
                        return G.StringBag.Translate(Desc);
                }
            }
        }

        public string TranslatedBuffBonusDesc
        {
            get
            {
                if (this.Category == CustomerCategory.T.GoodEvent && this.Type == CustomerType.Buff && this.F1 > 0)
                {
                    // F1 is passed unscaled, unlike the money bonus, which multiplies by 100.
                    return string.Format("\n{0}", G.StringBag.TranslateFormat("#sb(CustomerDescBuffBonus_d)", this.F1));
                }
                return string.Empty;
            }
        }

        public string TranslatedMoneyBonusDesc
        {
            get
            {
                if (this.Category == CustomerCategory.T.GoodEvent && this.Type == CustomerType.MoneyVariation && this.F1 > 0)
                {
                    // F1 is a fraction here, so 0.5 is shown as 50.
                    return string.Format("\n{0}", G.StringBag.TranslateFormat("#sb(CustomerDescMoneyBonus_d)", this.F1 * 100));
                }
                return string.Empty;
            }
        }

        public string TranslatedGemBonusDesc
        {
            get
            {
                if (this.Category == CustomerCategory.T.GoodEvent && this.Type == CustomerType.Gem && this.I1 > 0)
                {
                    // I1 fills the gem bonus format.
                    return string.Format("\n{0}", G.StringBag.TranslateFormat("#sb(CustomerDescGemBonus_d)", this.I1));
                }
                return string.Empty;

            }
        }
    }
}
