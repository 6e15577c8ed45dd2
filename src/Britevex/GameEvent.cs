/*
 * Defines the payload types for game events. Each class derives from GameEvent and carries only
 * auto-properties describing what changed, with no logic of its own. Classes without properties,
 * such as GeGameReset or GeLanguageChanged, signal by their type alone. Because no class here
 * declares a constructor with parameters, every property value is set after construction.
 */
using DG.Tweening;
using Britevex.Analytics;
using UnityEngine;

namespace Britevex
{
    public class GeGameDataLoadStart : GameEvent
    {
        public bool IsFarmlandUiRemake { get; set; }
    }

    public class GeGameDataLoadFinished : GameEvent
    {
        public bool IsFarmlandUiRemake { get; set; }
    }

    public class GeGameReset : GameEvent
    {
    }

    public class GeLanguageChanged : GameEvent
    {
    }

    public class GeGameCenterConnectChanged : GameEvent
    {
        public bool IsLogin { get; set; }
    }

    public class GeFontTextureRebuilt : GameEvent
    {
    }

    /// <summary>
    /// Uses the same Reason and Delta shape as GeMyAssetChanged and GeReadyMoneyChanged. Delta is a
    /// decimal, which keeps the large amounts produced by GameCalculator in full.
    /// </summary>
    public class GeCashGemChanged : GameEvent
    {
        public MoneyChangeReason Reason { get; set; }
        public decimal Delta { get; set; }
    }

    /// <summary>
    /// My asset changed.
    /// </summary>
    public class GeMyAssetChanged : GameEvent
    {
        public MoneyChangeReason Reason { get; set; }
        public decimal Delta { get; set; }
    }

    public class GeReadyMoneyChanged : GameEvent
    {
        public MoneyChangeReason Reason { get; set; }
        public decimal Delta { get; set; }
    }

    /// <summary>
    /// A new farmland added.
    /// </summary>
    public class GeAddFarmland : GameEvent
    {
        public Farmland Farmland { get; set; }
        public float ScrollDelay { get; set; }
        public bool IsPageChange { get; set; }
    }

    /// <summary>
    /// A farmland sold.
    /// </summary>
    public class GeSoldFarmland : GameEvent
    {
        public Farmland Farmland { get; set; }
    }

    /// <summary>
    /// A farmland builded
    /// </summary>
    public class GeBuildedFarmland : GameEvent
    {
        public Farmland Farmland { get; set; }
    }

    /// <summary>
    /// A farmland is upgrade.
    /// </summary>
    public class GeUpgradeFarmland : GameEvent
    {
        public Farmland Farmland { get; set; }
        public bool IsCompleted { get; set; }
    }

    public class GeFarmlandPageChange : GameEvent
    {
        public int Index { get; set; }
    }

    public class GeCurrentFarmlandChanged : GameEvent
    {
        public Farmland Farmland { get; set; }

    }

    /// <summary>
    /// 비어있는 농지가 있다
    /// </summary>
    public class GeEmptyFarmlandUnlocked : GameEvent
    {
        /// <summary>
        /// Reason here is free text, unlike the MoneyChangeReason enum used by the money events.
        /// </summary>
        public string Reason { get; set; }
    }

    /// <summary>
    /// 신규 농지가 열림
    /// </summary>
    public class GeNewFarmlandUnlocked : GameEvent
    {
        /// <summary>
        /// Carries only the farmland Id rather than a Farmland instance.
        /// </summary>
        public int FarmlandId { get; set; }
    }

    public class GeProductHarvested : GameEvent
    {
        public Farmland Farmland { get; set; }
    }

    public class GeBuffChanged : GameEvent
    {
        public bool IsAttached { get; set; }
    }

    /// <summary>
    /// 잭팟 버프 변경
    /// </summary>
    public class GeJackpotBuffChanged : GameEvent
    {
        public bool IsAttached { get; set; }
    }

    public class GeRegularCustomerNotify : GameEvent
    {
        public Farmland Farmland { get; set; }
        public bool IsAppear { get; set; }
    }

    public class GePlaySpecialFx : GameEvent
    {
        public bool ShowBlind { get; set; }
        public SpecialFxType FxType { get; set; }
        public float Duration { get; set; }
    }
    
    public class GeProfilePhotoLoaded : GameEvent
    {
        /// <summary>
        /// UserId lets listeners match the loaded Sprite to the profile it belongs to.
        /// </summary>
        public string UserId { get; set; }
        public Sprite Sprite { get; set; }
    }
    
    public class GeMyNameLoaded : GameEvent
    {
        public string Name { get; set; }
    }
    
    public class GeFriendScoreLoaded : GameEvent
    {
        public bool IsSuccess { get; set; }
    }
    
    public class GeRankingContextLoaded : GameEvent
    {
        public bool IsSuccess { get; set; }
    }

    public class GeClickedEscape : GameEvent
    {
        /// <summary>
        /// Declared explicitly but empty, so it behaves like the default constructor.
        /// </summary>
        public GeClickedEscape()
        {
        }
    }
    
    public class GeNoAvailableAd : GameEvent
    {
        public GeNoAvailableAd()
        {
        }   
    }
    
    public class GeInAppPurchaseSuccessed : GameEvent
    {
        public int ItemDataId { get; set; }
    }
}
