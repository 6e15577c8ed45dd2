/*
 * The good or bad event customer. A picked DataId is kept in the save, so a customer that was
 * showing when the game stopped shows again after the load.
 */
using System;

namespace Britevex
{
    public class EventCustomer : GlobalCustomer
    {
        public float AppearWaitTimeSpanSecond { get; set; }

        public EventCustomerSaveData ToSaveData()
        {
            return new EventCustomerSaveData { DataId = DataId, AppearWaitTimeSpanSecond = AppearWaitTimeSpanSecond };
        }

        public void FromSaveData(EventCustomerSaveData data)
        {
            this.DataId = data.DataId;
            this.AppearWaitTimeSpanSecond = data.AppearWaitTimeSpanSecond;
        }
    }

    [Serializable]
    public class EventCustomerSaveData
    {
        public EventCustomerSaveData()
        {

        }
        public int DataId { get; set; }

        public float AppearWaitTimeSpanSecond { get; set; }
    }
}
