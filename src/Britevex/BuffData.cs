/*
 * Describes one buff row: its type, its duration in minutes, generic int and float parameters
 * whose meaning depends on the type, and an icon path.
 */
using System;
using UnityEngine;

namespace Britevex
{
    public class BuffData : GameData
    {
        public static BuffDataTable Table;

        public BuffType Type { get; set; }

        public float DurationMin { get; set; }
        /// <summary>
        /// Converts minutes to seconds; for example, DurationMin 1.5 gives 90.
        /// </summary>
        public float Duration { get { return DurationMin * 60; } }

        public int I0 { get; set; }
        public int I1 { get; set; }

        public float F0 { get; set; }
        public float F1 { get; set; }

        public string IconPath { get; set; }
    }

}
