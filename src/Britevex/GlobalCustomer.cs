/*
 * Base of the customers that visit the whole farm (AdCustomer, EventCustomer, RefundCustomer).
 * The spawner sets IsAppear, DataId and OnExit; OnAction applies the customer's effect by its
 * CustomerType and then leaves. A watched video adds the bonus of a good customer (F1 hours of
 * buff, F1 of money, I1 gems) and cuts a bad customer's debuff by 30 %.
 */
using System;

namespace Britevex
{
    public class GlobalCustomer
    {
        public bool IsAppear { get; set; }

        public int DataId { get; set; }

        public CustomerData Data
        {
            get { return CustomerData.Table.Get(DataId); }
        }

        public Action OnExit { get; set; }

        public void OnAction(bool isShowVideoSuccess)
        {
            CustomerData data = Data;
            MainContext context = G.MainContext;
            switch (data.Type)
            {
                case CustomerType.Buff:
                    context.AttachBuff(data.I0);
                    if (isShowVideoSuccess)
                    {
                        if (data.Category == CustomerCategory.T.BadEvent)
                        {
                            context.AutoElapseBuffTimer();
                        }
                        else
                        {
                            context.SetBuffBonusTime(data.F1 * MC.M_60_F * MC.M_60);
                        }
                    }
                    break;

                case CustomerType.MoneyVariation:
                    if (data.F0 < MC.M_1_F)
                    {
                        decimal loss = GameCalculator.CalcBadEventMoneyValue(context.GetMyAsset(), data.F0);
                        context.DecReadyMoneyAndMyAsset(Math.Min(loss, context.GetReadyMoney()), true, MoneyChangeReason.Customer);
                    }
                    else
                    {
                        float rate = data.F0 - MC.M_1_F + (isShowVideoSuccess ? data.F1 : 0f);
                        context.IncReadyMoneyAndMyAsset(decimal.Round(context.GetMyAsset() * (decimal)rate), true, MoneyChangeReason.Customer);
                    }
                    break;

                case CustomerType.Gem:
                    context.IncGem(data.I0 + (isShowVideoSuccess ? data.I1 : 0), true, MoneyChangeReason.Customer);
                    break;

                case CustomerType.SpoilTimeReset:
                    context.ResetAllSpoilTime();
                    break;

                case CustomerType.WarehouseClear:
                    context.ClearAllWarehouse();
                    break;

                case CustomerType.RefundMoney:
                    context.IncReadyMoneyAndMyAsset(context.GetRefundMoney(), true, MoneyChangeReason.Customer);
                    break;
            }

            // A watched video reloads the save first, and the reloaded customer has no OnExit.
            if (OnExit != null)
            {
                OnExit();
            }
        }
    }
}
