/*
 * Holds the achievement identifiers as string constants in one static class, so other code can
 * name a field instead of repeating the raw text. The class calls no services and has no state; it
 * only supplies values.
 */
using GooglePlayGames;
using Newtonsoft.Json;
using Britevex;
using UnityEngine;

namespace Britevex
{
    /// <summary>
    /// Each value is its field name upper-cased with ID_ inserted after ACHIEVEMENT; for example,
    /// achievement_billionaire gives ACHIEVEMENT_ID_BILLIONAIRE. Keeping that pattern when adding a
    /// field makes any value easy to find from its name. Because these are const, the strings are
    /// compiled into every caller, so a changed value takes effect only after those callers are
    /// rebuilt.
    /// </summary>
    public static class GPGSIds
    {
        public const string achievement_global_businesses = "ACHIEVEMENT_ID_GLOBAL_BUSINESSES";
        public const string achievement_the_god_of_trade = "ACHIEVEMENT_ID_THE_GOD_OF_TRADE";
        public const string achievement_successful_boss = "ACHIEVEMENT_ID_SUCCESSFUL_BOSS";
        public const string achievement_billionaire = "ACHIEVEMENT_ID_BILLIONAIRE";
        /// <summary>
        /// The business level fields are for levels 10, 20, 40 and 60, and they are listed out of
        /// order, so check the whole class before adding another one.
        /// </summary>
        public const string achievement_business_lv_10 = "ACHIEVEMENT_ID_BUSINESS_LV_10";
        public const string achievement_conglomerates = "ACHIEVEMENT_ID_CONGLOMERATES";
        public const string achievement_rhythmic_tapping = "ACHIEVEMENT_ID_RHYTHMIC_TAPPING";
        public const string achievement_sextillionaire = "ACHIEVEMENT_ID_SEXTILLIONAIRE";
        public const string achievement_quintillionaire = "ACHIEVEMENT_ID_QUINTILLIONAIRE";
        public const string achievement_business_diversification = "ACHIEVEMENT_ID_BUSINESS_DIVERSIFICATION";
        public const string achievement_reputable_store = "ACHIEVEMENT_ID_REPUTABLE_STORE";
        /// <summary>
        /// The mrrich fields form their own group spread through the list, so search by the mrrich
        /// prefix rather than by position.
        /// </summary>
        public const string achievement_mrrich_crowned_selreop = "ACHIEVEMENT_ID_MRRICH_CROWNED_SELREOP";
        public const string achievement_business_lv_20 = "ACHIEVEMENT_ID_BUSINESS_LV_20";
        public const string achievement_finger_exercise = "ACHIEVEMENT_ID_FINGER_EXERCISE";
        public const string achievement_jackpot_store = "ACHIEVEMENT_ID_JACKPOT_STORE";
        public const string achievement_business_lv_60 = "ACHIEVEMENT_ID_BUSINESS_LV_60";
        public const string achievement_quadrillionaire = "ACHIEVEMENT_ID_QUADRILLIONAIRE";
        public const string achievement_millionaire = "ACHIEVEMENT_ID_MILLIONAIRE";
        public const string achievement_resourceful_good_boss = "ACHIEVEMENT_ID_RESOURCEFUL_GOOD_BOSS";
        public const string achievement_gone_fingerprint = "ACHIEVEMENT_ID_GONE_FINGERPRINT";
        public const string achievement_mrrich_ensure_awareness = "ACHIEVEMENT_ID_MRRICH_ENSURE_AWARENESS";
        public const string achievement_mrrich_debut = "ACHIEVEMENT_ID_MRRICH_DEBUT";
        public const string achievement_mrrich_a_famous_star = "ACHIEVEMENT_ID_MRRICH_A_FAMOUS_STAR";
        public const string achievement_business_expansion = "ACHIEVEMENT_ID_BUSINESS_EXPANSION";
        public const string achievement_business_lv_40 = "ACHIEVEMENT_ID_BUSINESS_LV_40";
        public const string achievement_new_store = "ACHIEVEMENT_ID_NEW_STORE";
        public const string achievement_fingers_stiff = "ACHIEVEMENT_ID_FINGERS_STIFF";
        public const string achievement_starter_boss = "ACHIEVEMENT_ID_STARTER_BOSS";
        public const string achievement_busy_store = "ACHIEVEMENT_ID_BUSY_STORE";
    }
}
