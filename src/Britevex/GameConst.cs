/*
 * Holds the game-wide constants, deserialized from one JSON text into the static Data instance,
 * plus the small row types used in its lists and the lookups over them. The lookups read the
 * loaded lists and tables directly. JackpotPercentByWarehouse turns a warehouse fill ratio into a
 * jackpot percentage.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Britevex
{
	/// <summary>
	/// Unlock condition for one empty farmland slot. CheckType selects the check, and Param1 and
	/// Param2 carry its values.
	/// </summary>
	public class EmptyFarmlandUnlockData
	{
		public enum Type
		{
			None,
			MyAsset,
			Farmland,
			Sell,
			Tap,
			HighestSalePrice,
		}

		public Type CheckType { get; set; }
		public decimal Param1 { get; set; }
		public int Param2 { get; set; }
	}

	public class LeaguePromotionRewardData
	{
		public League.T League { get; set; }
		public int Gem { get; set; }
	}

	// warehouse amount rate별 jackpot 발동 확률.
	public class JackpotPercentByWarehouse
	{
		/// <summary>
		/// Given as a whole percent and scaled by 0.01 to compare with the fill ratio, which runs
		/// from 0 to 1.
		/// </summary>
		public int MinWarehousePercent { get; set; }
		public int PercentBeforeFull { get; set; }
		public int PercentAtFull { get; set; }

		/// <summary>
		/// The result is a percentage. It is zero at or below the minimum fill and PercentAtFull
		/// once the ratio reaches 1; between them it rises linearly toward PercentBeforeFull. With
		/// MinWarehousePercent 50, PercentBeforeFull 10 and a ratio of 0.75, InverseLerp gives 0.5
		/// and the result is 5.
		/// </summary>
		public float Calculate(float amountRate)
		{
			if (amountRate <= MinWarehousePercent * 0.01f)
				return 0f;
			if (amountRate >= 1f)
				return PercentAtFull;
			return Mathf.InverseLerp(MinWarehousePercent * 0.01f, 1f, amountRate) * PercentBeforeFull;
		}
	}

	public class GameConst
	{
		public static GameConst Data;

		/// <summary>
		/// Decimal powers of ten from ten thousand up to ten to the eighteenth, kept as static
		/// fields.
		/// </summary>
		public static decimal Asset_10000 = new decimal(10000);
		public static decimal Asset_1M = new decimal(1000000);
		public static decimal Asset_1B = new decimal(1000000000);
		public static decimal Asset_1T = new decimal(1000000000000);
		public static decimal Asset_1QD = new decimal(1000000000000000);
		public static decimal Asset_1QT = new decimal(1000000000000000000);

		/// <summary>
		/// Replaces the shared Data instance with a newly deserialized one; code reading
		/// GameConst.Data sees nothing until this has run.
		/// </summary>
		public static void Load(string jsonText)
		{
			Data = GameDataJsonSerializer.Deserialize<GameConst>(jsonText);
		}

		// Play settings.
		public int MaxLevel { get; set; }
		public int SeedMoney { get; set; }
		public int SeedGem { get; set; }

		// Free gem.
		public int FreeGemRewardCount { get; set; }
		public float FreeGemIntervalMinute { get; set; }

		// Build farmland.
		public float FarmlandBuildCostUpgradeRefValueByLv2 { get; set; }
		public float FarmlandBuildCostUpgradeRefValueByMaxLv20 { get; set; }
		public float FarmlandBuildCostUpgradeRefValueByMaxLv30 { get; set; }
		public float FarmlandBuildCostUpgradeRefValueByMaxLv40 { get; set; }
		public float FarmlandBuildSecondUpgradeRefValueByLv2 { get; set; }
		public float FarmlandBuildSecondUpgradeRefValueByMaxLv20 { get; set; }
		public float FarmlandBuildSecondUpgradeRefValueByMaxLv30 { get; set; }
		public float FarmlandBuildSecondUpgradeRefValueByMaxLv40 { get; set; }
		public List<int> FarmlandBuildSecondAdjustValueList { get; set; }
		public float FarmlandSellRefValue { get; set; }
		public int FarmlandMaxCount { get; set; }
		public List<EmptyFarmlandUnlockData> EmptyFarmlandUnlockDataList { get; set; }

		// League.
		public List<LeaguePromotionRewardData> LeaguePromotionRewardDataList { get; set; }

		// Share reward.
		public Dictionary<SNSShareType, int> SNSShareRewardGemCountTable { get; set; }

		// Leaderboard.
		public string GoogleLeaderBoardId { get; set; }
		public string AppleLeaderBoardId { get; set; }

		// Storage.
		public float StorageSizeUpgradeRefValue { get; set; }
		public SortedDictionary<int, float> ProductPriceUpgradeRefValueListByLevel { get; set; }

		// Customer.
		public SortedDictionary<decimal, int> SpoilProductGemFeeByMoneyFee { get; set; }
	
		public int EventCustomerBadEventAppearAsset { get; set; }
		public int EventCustomerAppearIntervalMinute { get; set; }
		public float RegularCustomerAppearIntervalRatioMaxLv20 { get; set; }
		public float RegularCustomerAppearIntervalRatioMaxLv30 { get; set; }
		public float RegularCustomerAppearIntervalRatioMaxLv40 { get; set; }
		public float MinRegularCustomerAppearIntervalMinute { get; set; }
		public float MaxRegularCustomerAppearIntervalMinute { get; set; }

		public List<float> ADCustomerAppearMinuteList { get; set; }
		public float RefundCustomerAppearPb { get; set; }

		public float GlobalCustomerAppearMinSecond { get; set; }

		// For Jackpot.
		public JackpotPercentByWarehouse JackpotPercentByWarehouse { get; set; }
		public SortedDictionary<int, int> JackpotBuffIdByMyAsset { get; set; }

		// For NoAdChance.
		public int NoAdChanceItemId { get; set; }
		public int NoAdChanceResetTimeHour { get; set; }

		// For handled exception.
		public Dictionary<string, string> HandledExceptionTable { get; set; }
	
		// Tapping(multi tapping).
		public int MultiTappingMaxCount { get; set; }
		public float TappingReduceSecond { get; set; }

		// Facebook friend score.
		public int MaxFriendScoreSearchCount { get; set; }
		public int MaxFriendScoreShowCount { get; set; }

		// SimpleReview.
		public int MinReviewPageShowMyAssetDigit { get; set; }

		// AppStore url.
		public string GoogleAppStoreUrl { get; set; }
		public string GoogleAppStoreDirectUrl { get; set; }
		public string GoogleAppStoreReviewUrl { get; set; }
		public string AppleAppStoreUrl { get; set; }
		public string AppleAppStoreDirectUrl { get; set; }
		public string AppleAppStoreReviewUrl { get; set; }

		public string FacebookPageUrl { get; set; }
		public string FacebookPageAppUrl { get; set; }
		public string FacebookPackageName { get; set; }

		/// <summary>
		/// Maps a 1-based count to the entry at count - 1. A count of 3 returns the third entry,
		/// while 0 or a count beyond the list returns null.
		/// </summary>
		public EmptyFarmlandUnlockData GetEmptyFarmlandUnlockData(int availableFarmlandCount)
		{
			if (availableFarmlandCount < 1 || availableFarmlandCount > EmptyFarmlandUnlockDataList.Count)
				return null;
			return EmptyFarmlandUnlockDataList[availableFarmlandCount - 1];
		}

		/// <summary>
		/// Succeeds when a uniform draw from 0 to 1 is at or below RefundCustomerAppearPb, so a
		/// value of 0.2 passes about one time in five.
		/// </summary>
		public bool IsRefundCutomerAppearable(float variationPercent)
		{
			return Random.Range(0f, 1f) <= RefundCustomerAppearPb;
		}

		/// <summary>
		/// Walks the thresholds from the largest key down and returns the buff id of the first key
		/// strictly below myAsset. With keys 1000 and 100000, an asset of 5000 returns the buff for
		/// 1000, while an asset of exactly 1000 or less returns 0.
		/// </summary>
		public int GetJackpotBuffIdByMyAsset(decimal myAsset)
		{
			foreach(var pair in JackpotBuffIdByMyAsset.Reverse())
			{
				if (myAsset > pair.Key)
					return pair.Value;
			}
			return 0;
		}

		/// <summary>
		/// Checks whether any key in the table is a prefix of the message.
		/// </summary>
		public bool IsHandledException(string message)
		{
			foreach (var pair in HandledExceptionTable)
			{
				if (message.StartsWith(pair.Key))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the value of the first key, in dictionary enumeration order, that prefixes the
		/// message. Returns an empty string when none does, using the same match as
		/// IsHandledException.
		/// </summary>
		public string GetHandledExceptionMessage(string message)
		{
			foreach (var pair in HandledExceptionTable)
			{
				if (message.StartsWith(pair.Key))
					return pair.Value;
			}
			return string.Empty;
		}
	}
}
