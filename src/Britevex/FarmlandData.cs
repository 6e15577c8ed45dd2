/*
 * Holds one farmland row loaded into the static Table. It covers the unlock condition, gem and
 * money purchase prices, upgrade reference values, storage and level limits, the price variation
 * range, production time, expiry, and the ordering and grouping used for display.
 */
using UnityEngine;

namespace Britevex
{
	public class FarmlandData : GameData
	{
		public static FarmlandDataTable Table;

		// Unlock.
		public FarmlandUnlockType UnlockType { get; set; }
		public decimal UnlockValueDec { get; set; }

		// Purchase farmland.
		public int PurchaseGemValue { get; set; }
		public decimal PurchaseMoneyValueDec { get; set; }

		// Upgrade value.
		public float BuildMinuteUpgradeRefValue { get; set; }
		public int StorageSizeDefaultValue { get; set; }
		public float StorageSizeUpgradeRefValue { get; set; }
		public int MaxLevel { get; set; }
		public long DefaultPrice { get; set; }
		public float PriceVariationMinRate { get; set; }
		public float PriceVariationMaxRate { get; set; }
		public float ProductMinute { get; set; }
		public int ExpirationDay { get; set; }

		// For view.
		public int PlaceSorting { get; set; }
		public int GroupId { get; set; }
	}
}
