/*
 * Buckets share rows by their share type when the table loads. PickRandom returns null for a type
 * with no rows; otherwise it hands that type's list to Algorithm.PickRandom.
 */
using System.Collections.Generic;

namespace Britevex
{
	public class SNSShareDataTable : GameDataTable<SNSShareData>
	{
		private Dictionary<SNSShareType, List<SNSShareData>> snsShareDataListTableByType = new Dictionary<SNSShareType, List<SNSShareData>>();

		protected override void OnLoad()
		{
			foreach (var snsShareData in DataList)
			{
				if (snsShareDataListTableByType.TryGetValue(snsShareData.Type, out var list))
				{
					list.Add(snsShareData);
				}
				else
				{
					snsShareDataListTableByType.Add(snsShareData.Type, new List<SNSShareData>() { snsShareData });
				}
			}
		}

		public SNSShareData PickRandom(SNSShareType type)
		{
			if (snsShareDataListTableByType.TryGetValue(type, out var list))
			{
				return Algorithm.PickRandom(list);
			}

			return null;
		}
	}
}
