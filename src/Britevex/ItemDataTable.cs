/*
 * Groups items by GroupId when the table loads, skipping group 0, and enumerates the groups in
 * ascending key order. IsContainSaleItems rescans every item on each read.
 */
using System.Collections.Generic;

namespace Britevex
{
	public class ItemDataTable : GameDataTable<ItemData>
	{
		private SortedDictionary<int, List<ItemData>> groupTable = new SortedDictionary<int, List<ItemData>>();
		public SortedDictionary<int, List<ItemData>>.Enumerator GetGroupEnumerator
		{
			get => groupTable.GetEnumerator();
		}

		public bool IsContainSaleItems { get => DataList.Exists(i => i.IsSale); }

		protected override void OnLoad()
		{
			foreach (var itemData in DataList)
			{
				if (itemData.GroupId == 0)
					continue;

				if (!groupTable.ContainsKey(itemData.GroupId))
					groupTable.Add(itemData.GroupId, new List<ItemData>());
				groupTable[itemData.GroupId].Add(itemData);
			}
		}
	}
}
