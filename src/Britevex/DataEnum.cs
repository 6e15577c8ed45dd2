/*
 * Declares the game's enumerations: item kinds, supported languages, league promotion reward
 * states, reasons money changes, money grades, new farmland dialog item states, ad placements,
 * share kinds, special effects and cohort kinds. Only named values are defined here, with no
 * behavior.
 */
namespace Britevex
{
    public enum ItemType
    {
        Gem = 0,
        /// <summary>
        /// Members with no initializer take the previous value plus one, so Money is 1 and Farmland
        /// is 4, and inserting a member shifts every later value.
        /// </summary>
        Money,
        ExpirationDay,
        Buff,
        Farmland
    }

    public enum Language
    {
        English = 0,
        Korean,
        German,
        Spanish,
        French,
        Italian,
        Dutch,
        Portuguese,
        Turkish,
        Indonesian,
        Russian,
        ChineseSimplified,
        ChineseTraditional,
        Japanese,
        Arabic,
        Thai
    }

    public enum LeaguePromotionRewardState
    {
        None = 0,
        Rewardable,
        Rewarded,
    }

    public enum MoneyChangeReason
    {
        None = 0,
        SellProduct,
        BuyFarmland,
        SellFarmland,
        UpgradeFarmland,
        FunctionalItem,
        FreeGemAdWatch,
        Customer,
        ReviveSpoilProduct,
        BadEventGem,
        ReduceBuildGem,
        ReduceDebuffGem,
        LeaguePromotionReward,
        SNSShare,
        Achievement
    }

    public enum MoneyGrade
    {
        Normal = 0,
        /// <summary>
        /// Grades after Normal run 1 through 9 in declaration order, so comparing their integers
        /// follows this listing.
        /// </summary>
        K,
        M,
        B,
        T,
        QR,
        QT,
        SX,
        SP,
        O
    }

    public enum NewFarmlandDialogItemType
    {
        Normal = 0,
        Lock,
        Exist,

    }

    public enum PlacementType
    {
        /// <summary>
        /// Numbering starts at 1, so this enum's default value 0 matches no named member.
        /// </summary>
        AppLaunch = 1,
        InsufficientCurrency = 2,
        Jackpot = 3,
        LeaguePromotion = 4,
        Achievement = 5,
        StoreLaunch = 6,
        Ad01 = 7,
        Ad02 = 8,
        Ad03 = 9,
        Ad04 = 10,
        Ad05 = 11,
        FreeGem = 12,
        Construction = 13,
        DamageBreak = 14,
        DebuffReduce = 15,
        DebuffContinue = 16,
        LuckyVideo = 17,
        Cleaner = 18
    }

    public enum SNSShareType
    {
        Asset = 0,
        Achievement = 1,
        DebuffAvoid = 2,
        RankOvertake = 3
    }

    public enum SpecialFxType
    {
        Jackpot = 0
    }

    public enum TapjoyCohortType
    {
        FreeGem = 1,
        Farmland = 2,
        GemUse = 3
    }
}
