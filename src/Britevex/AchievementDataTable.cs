/*
 * Builds two indexes over the loaded achievement rows: one by GPGSId, which turns a service id
 * back into a row Id, and one by AchievementType, which lists the rows of each type.
 */
using System.Collections.Generic;

namespace Britevex
{
    public class AchievementDataTable : GameDataTable<AchievementData>
    {
        private Dictionary<string, AchievementData> achievementDataTableByGPGSId = new Dictionary<string, AchievementData>();
        private Dictionary<AchievementType, List<AchievementData>> achievementDataListTableByType = new Dictionary<AchievementType, List<AchievementData>>();

        protected override void OnLoad()
        {
            // Every enum value gets an empty list first, so GetAchievementDataList returns an
            // empty list instead of throwing for a type with no rows.
            foreach (AchievementType enumAchievement in System.Enum.GetValues(typeof(AchievementType)))
            {
                this.achievementDataListTableByType.Add(enumAchievement, new List<AchievementData>());
            }

            foreach (var data in DataList)
            {
                // Dictionary.Add throws on a duplicate or null GPGSId, so every row needs a
                // distinct, non-null GPGSId.
                this.achievementDataTableByGPGSId.Add(data.GPGSId, data);
                this.achievementDataListTableByType[data.Type].Add(data);
            }
        }

        public List<AchievementData> GetAchievementDataList(AchievementType type)
        {
            return this.achievementDataListTableByType[type];
        }

        public int GetId(string serviceId)
        {
            AchievementData data;
            if (achievementDataTableByGPGSId.TryGetValue(serviceId, out data)) { return data.Id; }
            // Returns 0 when no row has this GPGSId.
            return 0;
        }
    }
}
