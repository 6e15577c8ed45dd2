/*
 * The customer who offers a reward for watching a video, on the times GameCalculator gives.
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
            return new AdCustomerSaveData { AppearNextTime = AppearNextTime };
        }

        public void FromSaveData(AdCustomerSaveData data)
        {
            this.AppearNextTime = data.AppearNextTime;
        }
    }

    [Serializable]
    public class AdCustomerSaveData
    {
        public AdCustomerSaveData()
        {

        }
        public long AppearNextTime { get; set; }
    }
}
