/*
 * Defines the game's shared enums: buff kinds, customer kinds, land unlock conditions, achievement
 * state and kind, action log codes and build targets. Most members carry explicit numbers, so
 * their values stay fixed when members are reordered or added. The same names appear in several
 * enums with different numbers, so casting a value from one enum to another changes its meaning.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Britevex
{
    /// <summary>
    /// The members are numbered 0 to 4 and there is no None member, so default(BuffType) is
    /// SellVariation.
    /// </summary>
    public enum BuffType
    {
        /// <summary>売却額バリエーション</summary>
        SellVariation = 0,

        /// <summary>商品の商品速度</summary>
        ProductSpeed = 1,

        /// <summary>客の出現速度</summary>
        CustomerAppearRate = 2,

        /// <summary>タップ</summary>
        Tap = 3,

        /// <summary>外れの回避</summary>
        BadEventGuard = 4,
    }

    /// <summary>
    /// None is 0, so an unset field or default(CustomerType) means no customer kind.
    /// </summary>
    public enum CustomerType
    {
        None = 0,

        /// <summary>Buffを得る</summary>
        Buff = 1,

        /// <summary>お金をくれる</summary>
        MoneyVariation = 2,

        /// <summary>腐るタイミングをリセット</summary>
        SpoilTimeReset = 3,

        /// <summary>倉庫にあるアイテムを消す</summary>
        WarehouseClear = 4,

        /// <summary>ジェムをくれる</summary>
        Gem = 5,

        /// <summary>広告が見れる</summary>
        RefundMoney = 6,
    }

    /// <summary>
    /// SellFarmlandLv10 is 3 here, but AchievementType.SellFarmlandLv10 is 8. Likewise Jackpot is 7
    /// against 12, and MaxLevel is 9 against 14. Convert between the two enums by name, not by
    /// casting the number.
    /// </summary>
    public enum FarmlandUnlockType
    {
        None = 0,

        /// <summary> 資産 </summary>
        MyAsset = 1,

        /// <summary> ひとつ前の土地のレベル </summary>
        LowGradeLevel = 2,

        /// <summary> 転売レベル(Lv10) </summary>
        SellFarmlandLv10 = 3,

        /// <summary> 転売レベル(Lv20) </summary>
        SellFarmlandLv20 = 4,

        /// <summary> 転売レベル(Lv30) </summary>
        SellFarmlandLv30 = 5,

        /// <summary> 転売レベル(Lv40) </summary>
        SellFarmlandLv40 = 6,

        /// <summary> ジャックポットの出現 </summary>
        Jackpot = 7,

        /// <summary> 広告を閲覧 </summary>
        AdWatch = 8,

        /// <summary>レベルキャップ解除</summary>
        MaxLevel = 9,
    }

    /// <summary>
    /// None is 0 and is the default value, which keeps it separate from Normal at 1.
    /// </summary>
    public enum AchievementState
    {
        None = 0,

        /// <summary> 通常 </summary>
        Normal = 1,

        /// <summary> 達成済み </summary>
        Completed = 2,
    }

    /// <summary>
    /// Starts at Asset = 0; None is -1, so an unset value reads as Asset rather than as
    /// missing.
    /// </summary>
    public enum AchievementType
    {
        None = -1,

        /// <summary> 資産 </summary>
        Asset = 0,

        /// <summary> 転売 </summary>
        Sell = 1,

        /// <summary> タップ </summary>
        Tap = 2,

        /// <summary> SNS共有 </summary>
        SNSShare = 3,

        /// <summary> 客のお出現 </summary>
        CustomerAppear = 4,

        /// <summary> 土地開発 </summary>
        FramlandBuild = 5,

        /// <summary> 土地Lv </summary>
        FramlandLevel = 6,

        /// <summary> 過去最高額 </summary>
        HighestSalePrice = 7,

        /// <summary>売却ボーナス獲得(Lv10)</summary>
        SellFarmlandLv10 = 8,

        /// <summary>売却ボーナス獲得(Lv20)</summary>
        SellFarmlandLv20 = 9,

        /// <summary>売却ボーナス獲得(Lv30)</summary>
        SellFarmlandLv30 = 10,

        /// <summary>売却ボーナス獲得(Lv40)</summary>
        SellFarmlandLv40 = 11,

        /// <summary>ジャックポット(大当たり)獲得</summary>
        Jackpot = 12,

        /// <summary>広告を1回以上観た</summary>
        AdWatch = 13,

        /// <summary>レベルキャップ解除</summary>
        MaxLevel = 14,
    }

    /// <summary>
    /// The codes are explicit and not contiguous: 13, 14, 18 and 19 are not members, so
    /// Enum.IsDefined(typeof(ActLogCode), 13) returns false. No member is 0, so default(ActLogCode)
    /// matches no named code.
    /// </summary>
    public enum ActLogCode
    {
        LogInfo = 1, // Log ( Debug )
        LogWarn = 2, // Log ( Debug )
        LogError = 3, // Log ( Debug )
        LogFatal = 4, // Log ( Debug )
        PurchaseInit = 5, // 購入を始めた
        PurchaseProc = 6, // 購入した(処理中)
        PurchaseVal = 7, // 購入
        PurchaseFin = 8, // 購入
        GameInitialize = 9, // 初期化した
        CashGemChange = 10, // ジェムを変化(課金分)
        MyAssetChange = 11, // 資産が変化
        ReadyMoneyChange = 12, // UContents.Readymoneyが変化
        BuyFarmland = 15, // 土地獲得
        SellFarmland = 16,
        UpgradeFarmland = 17, // 土地Lv変更
        FunctionalItem = 20, // 機能アイテム獲得
        AttachBuff = 30, // バフを得た
        DetachBuff = 31, // バフが消えた
        AttachJackpotBuff = 32,
        DetachJackpotBuff = 33,
        Achievement = 35,
        SocialLogin = 50, // ソーシャルログイン
        FacebookLogin = 51, // FBログイン
        Placement = 60, // PBの配置(何かを買った)
        GameDataSave = 90, // ゲームデータを保存した
        GameDataLoadStart = 91, // ゲームデータを受信し始めた
        GameDataLoadFinished = 92, // ゲームデータを受信した
    }

    /// <summary>
    /// Each Local member is its counterpart plus 10; for example, LocalWindowsDebug is 15, which is
    /// WindowsDebug 5 plus 10. No member is 0, so default(BuildPlatform) matches no name.
    /// </summary>
    public enum BuildPlatform
    {
        AndroidDebug = 1,
        iOSDebug = 2,
        AndroidRelease = 3,
        iOSRelease = 4,
        WindowsDebug = 5,
        WindowsRelease = 6,

        LocalAndroidDebug = 11,
        LocaliOSDebug = 12,
        LocalAndroidRelease = 13,
        LocaliOSRelease = 14,
        LocalWindowsDebug = 15,
        LocalWindowsRelease = 16,
    }
}
