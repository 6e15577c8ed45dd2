/*
 * One owned farmland: its level, the build/upgrade and production timers (WorkData), its
 * warehouse and the regular and cleaner customers of its market. MainSystem advances the timers;
 * this class answers the levels, the customer timing and price, and moves between work states.
 */
using System;
using UnityEngine;

namespace Britevex
{
    public class Farmland
    {
        public enum WorkState
        {
            None,
            Build,
            Upgrade,
            Working,
            WarehouseFull,
        }

        public class WorkData
        {
            private WorkState state;

            public Action<WorkState, WorkState> OnStateChanged;

            public WorkState State
            {
                get { return state; }
                set
                {
                    if (state == value) { return; }

                    WorkState oldState = state;
                    state = value;
                    if (OnStateChanged != null) { OnStateChanged(oldState, state); }
                }
            }

            // Seconds spent on the running build or upgrade.
            public float BuildTimeSpanSecond { get; set; }

            // Seconds spent on the current production cycle.
            public float ProductTimeSpanSecond { get; set; }

            public bool IsBuildOrUpgradeState
            {
                get { return state == WorkState.Build || state == WorkState.Upgrade; }
            }
        }

        private WorkData workData = new WorkData();
        private Warehouse warehouse;
        private RegularCustomer regularCustomer = new RegularCustomer();
        private CleanerCustomer cleanerCustomer;

        public Farmland(FarmlandData farmlandData)
        {
            this.FarmlandData = farmlandData;
            this.CurrentLevel = MC.M_1;
            this.warehouse = new Warehouse(GameCalculator.CalcStorageSize(farmlandData, CurrentLevel));
            this.cleanerCustomer = new CleanerCustomer(this.warehouse);
            this.workData.State = WorkState.Build;
        }

        public FarmlandData FarmlandData { get; private set; }

        public int CurrentLevel { get; private set; }

        /// <summary>
        /// Equal to CurrentLevel at the max level, so no upgrade is possible.
        /// </summary>
        public int NextLevel
        {
            get { return Math.Min(CurrentLevel + MC.M_1, FarmlandData.MaxLevel); }
        }

        // The level whose build time runs: the target level during an upgrade.
        public int BuildLevel
        {
            get { return workData.State == WorkState.Upgrade ? NextLevel : CurrentLevel; }
        }

        // The level shown on the land: also the target level during an upgrade.
        public int VisualLevel
        {
            get { return BuildLevel; }
        }

        /// <summary>
        /// The wait for the next regular customer: MaxRegularCustomerAppearIntervalMinute at level 1,
        /// shortened by the ratio for the land's max level at each level, never under the minimum.
        /// </summary>
        public float CustomerAppearIntervalSecond
        {
            get
            {
                float ratio = FarmlandData.MaxLevel == MC.M_20 ? GameConst.Data.RegularCustomerAppearIntervalRatioMaxLv20
                    : FarmlandData.MaxLevel == MC.M_30 ? GameConst.Data.RegularCustomerAppearIntervalRatioMaxLv30
                    : GameConst.Data.RegularCustomerAppearIntervalRatioMaxLv40;
                float minute = GameConst.Data.MaxRegularCustomerAppearIntervalMinute * Mathf.Pow(ratio, CurrentLevel - MC.M_1);
                return Mathf.Max(minute, GameConst.Data.MinRegularCustomerAppearIntervalMinute) * MC.M_60_F;
            }
        }

        // A regular customer stays as long as the land waits for one.
        public float CustomerAppearPeriodSecond
        {
            get { return CustomerAppearIntervalSecond; }
        }

        public float RemainCustomerAppearSecond
        {
            get { return CustomerAppearIntervalSecond - regularCustomer.AppearWaitTimeSpanSecond; }
        }

        public float RemainCustomerDisappearSecond
        {
            get { return CustomerAppearPeriodSecond - regularCustomer.DisappearWaitTimeSpanSecond; }
        }

        public WorkData GetWorkData()
        {
            return workData;
        }

        public Warehouse GetWarehouse()
        {
            return warehouse;
        }

        public RegularCustomer GetRegularCustomer()
        {
            return regularCustomer;
        }

        public CleanerCustomer GetCleanerCustomer()
        {
            return cleanerCustomer;
        }

        /// <summary>
        /// The regular customer's price per product: the default price raised by a random rate
        /// between PriceVariationMinRate and PriceVariationMaxRate. A roll under jackpotPercent
        /// (0 to 100) is a jackpot and takes the max rate.
        /// </summary>
        public decimal CalcRegularCustomerPrice(float jackpotPercent, out float variationPercent, out bool isJackpot)
        {
            decimal defaultPrice = GameCalculator.CalcProductDefaultPrice(FarmlandData, CurrentLevel);

            isJackpot = UnityEngine.Random.Range(0f, MC.M_100) < jackpotPercent;
            float rate = isJackpot ? FarmlandData.PriceVariationMaxRate
                : UnityEngine.Random.Range(FarmlandData.PriceVariationMinRate, FarmlandData.PriceVariationMaxRate);
            variationPercent = rate * MC.M_100;

            return defaultPrice + Math.Round(defaultPrice * (decimal)rate);
        }

        /// <summary>
        /// Tapping: brings the running build/upgrade or production forward by the given seconds.
        /// </summary>
        public void ReduceWorkTimeByState(float seconds)
        {
            switch (workData.State)
            {
                case WorkState.Build:
                case WorkState.Upgrade:
                    workData.BuildTimeSpanSecond += seconds;
                    break;
                case WorkState.Working:
                    workData.ProductTimeSpanSecond += seconds;
                    break;
            }
        }

        public bool TryUpgrade()
        {
            if (workData.IsBuildOrUpgradeState) { return false; }

            workData.BuildTimeSpanSecond = 0;
            workData.State = WorkState.Upgrade;
            return true;
        }

        public void CompleteBuild()
        {
            workData.ProductTimeSpanSecond = 0;
            workData.State = WorkState.Working;
        }

        public void CompleteUpgrade()
        {
            this.CurrentLevel = NextLevel;
            warehouse.SetStorageSize(GameCalculator.CalcStorageSize(FarmlandData, CurrentLevel));
            CompleteBuild();
        }

        public FarmlandSaveData ToSaveData()
        {
            return new FarmlandSaveData
            {
                DataId = FarmlandData.Id,
                CurrentLevel = CurrentLevel,
                WorkState = workData.State,
                BuildTimeSpanSecond = workData.BuildTimeSpanSecond,
                ProductTimeSpanSecond = workData.ProductTimeSpanSecond,
                Warehouse = warehouse.ToSaveData(),
                RegularCustomer = regularCustomer,
            };
        }

        public void FromSaveData(FarmlandSaveData data)
        {
            this.CurrentLevel = data.CurrentLevel;
            workData.State = data.WorkState;
            workData.BuildTimeSpanSecond = data.BuildTimeSpanSecond;
            workData.ProductTimeSpanSecond = data.ProductTimeSpanSecond;
            warehouse.FromSaveData(data.Warehouse);
            this.regularCustomer = data.RegularCustomer;
        }
    }

    [Serializable]
    public class FarmlandSaveData
    {
        public FarmlandSaveData()
        {

        }
        public int DataId { get; set; }

        public int CurrentLevel { get; set; }

        public Farmland.WorkState WorkState { get; set; }

        public float BuildTimeSpanSecond { get; set; }

        public float ProductTimeSpanSecond { get; set; }

        public WarehouseSaveData Warehouse { get; set; }

        // The regular customer is saved as it is (it has no save type of its own).
        public RegularCustomer RegularCustomer { get; set; }
    }
}
