/*
 * Holds one achievement row: its description, AchievementType, decimal target value, GPGSId and
 * gem reward, with a shared lookup table.
 */
using System;
using UnityEngine;

namespace Britevex
{
    public class AchievementData : GameData
    {
        public static AchievementDataTable Table;

        public string Desc { get; set; }
        public AchievementType Type { get; set; }
        public decimal ValueDec { get; set; }
        public string GPGSId { get; set; }
        public int Gem { get; set; }
    }
}
