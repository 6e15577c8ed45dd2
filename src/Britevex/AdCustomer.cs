/*
 * The customer who offers a reward for watching a video, on the times GameCalculator gives.
 * Its DataId is kept in the save, since the watched video reloads the save before the reward.
 */
using System;

namespace Britevex
{
    public class AdCustomer : GlobalCustomer
    {
        // UTC ticks of the next appearance.
        public long AppearNextTime { get; set; }

        public AdCustomerSaveData ToSaveData()
        {
            return new AdCustomerSaveData { DataId = DataId, AppearNextTime = AppearNextTime };
        }

        public void FromSaveData(AdCustomerSaveData data)
        {
            this.DataId = data.DataId;
            this.AppearNextTime = data.AppearNextTime;
        }
    }

    [Serializable]
    public class AdCustomerSaveData
    {
        public AdCustomerSaveData()
        {

        }
        public int DataId { get; set; }

        public long AppearNextTime { get; set; }
    }
}
