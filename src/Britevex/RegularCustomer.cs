/*
 * The regular customer of one farmland: appears after the land's interval, stays for its period
 * and buys at CurrentPrice per product (a jackpot customer also brings JackpotBuffId). It is saved
 * inside FarmlandSaveData as it is, so Data, which follows DataId, is left out of the save.
 */
using Newtonsoft.Json;

namespace Britevex
{
    public class RegularCustomer
    {
        public bool IsAppear { get; set; }

        // Appeared on a farmland other than the current page; cleared once the player has seen it.
        public bool IsNeedConfirm { get; set; }

        public int DataId { get; set; }

        [JsonIgnore]
        public CustomerData Data
        {
            get { return CustomerData.Table.Get(DataId); }
        }

        public float AppearWaitTimeSpanSecond { get; set; }

        public float DisappearWaitTimeSpanSecond { get; set; }

        public decimal CurrentPrice { get; set; }

        public float VariationPercent { get; set; }

        // 0 = no jackpot, else the BuffData id attached when everything is sold to this customer.
        public int JackpotBuffId { get; set; }
    }
}
