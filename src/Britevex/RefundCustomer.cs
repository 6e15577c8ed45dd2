/*
 * The customer who may follow a sale of everything and pays back Money, a share of that sale.
 */
using System;

namespace Britevex
{
    public class RefundCustomer : GlobalCustomer
    {
        public decimal Money { get; set; }

        public RefundCustomerSaveData ToSaveData()
        {
            return new RefundCustomerSaveData { DataId = DataId, Money = Money };
        }

        public void FromSaveData(RefundCustomerSaveData data)
        {
            this.DataId = data.DataId;
            this.Money = data.Money;
        }
    }

    [Serializable]
    public class RefundCustomerSaveData
    {
        public RefundCustomerSaveData()
        {

        }
        public int DataId { get; set; }

        public decimal Money { get; set; }
    }
}
