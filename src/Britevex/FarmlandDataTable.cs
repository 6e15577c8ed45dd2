using System.Collections.Generic;

namespace Britevex
{
	/// <summary> 농지 관련 테이블 </summary>
	public class FarmlandDataTable : GameDataTable<FarmlandData>
	{
		private SortedDictionary<int, List<FarmlandData>> groupTable = new SortedDictionary<int, List<FarmlandData>>();
		private SortedDictionary<int, List<FarmlandData>> reprTable = new SortedDictionary<int, List<FarmlandData>>();

		/// <summary>   Gets an enumerator which iterates over farmland group. </summary>
		///
		/// <returns>   The farmland group enumerator. </returns>

		public SortedDictionary<int, List<FarmlandData>>.Enumerator GetGroupEnumerator
		{
			get => groupTable.GetEnumerator();
		}

		public SortedDictionary<int, List<FarmlandData>>.Enumerator GetGradeEnumerator
		{
			get => reprTable.GetEnumerator();
		}

		/// <summary> 단계별 농지를 가져옴. </summary>
		/// <param name="reprId"> The farmland representative (group) identifier. </param>
		/// <param name="grade"> The farmland grade. (1:default) </param>
		/// <returns> 해당 단계의 농지를 반환한다. </returns>
		public FarmlandData GetFarmlandDataByGrade(int reprId, int grade)
		{
			if (reprId == 0 || grade < 1)
				return null;

			if (!reprTable.TryGetValue(reprId, out var list))
				return null;

			foreach (var farmlandData in list)
				if (G.MainContext.GetFarmlandGrade(farmlandData.Id) == grade)
					return farmlandData;

			return null;
		}

		protected override void OnLoad()
		{
			foreach (var farmlandData in DataList)
			{
				if (!groupTable.ContainsKey(farmlandData.GroupId))
					groupTable.Add(farmlandData.GroupId, new List<FarmlandData>());
				groupTable[farmlandData.GroupId].Add(farmlandData);

				var reprId = G.MainContext.GetFarmlandReprId(farmlandData.Id);
				if (!reprTable.ContainsKey(reprId))
					reprTable.Add(reprId, new List<FarmlandData>());
				reprTable[reprId].Add(farmlandData);
			}
		}
	}
}
