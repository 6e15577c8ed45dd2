/*
 * An attached buff (MainContext keeps one normal buff and one jackpot buff). Its Duration is the
 * data's duration plus any bonus time; it ends when ElapsedTime reaches Duration.
 */
using System;

namespace Britevex
{
    public class Buff
    {
        public int DataId { get; set; }

        public BuffData Data
        {
            get { return BuffData.Table.Get(DataId); }
        }

        public bool IsActive { get; set; }

        public float ElapsedTime { get; set; }

        public float BonusTime { get; set; }

        public float Duration
        {
            get { return Data.Duration + BonusTime; }
        }

        public float RemainTime
        {
            get { return Duration - ElapsedTime; }
        }

        /// <summary>
        /// A sale price, production speed or customer rate buff with F0 under 1 slows the farm down.
        /// </summary>
        public bool IsDebuff
        {
            get
            {
                switch (Data.Type)
                {
                    case BuffType.SellVariation:
                    case BuffType.ProductSpeed:
                    case BuffType.CustomerAppearRate:
                        return Data.F0 < MC.M_1_F;
                }
                return false;
            }
        }

        // A Tap buff with F0 == 0 taps by itself every F1 seconds.
        public bool IsAutoTap
        {
            get { return Data.Type == BuffType.Tap && Data.F0 == 0; }
        }

        public BuffSaveData ToSaveData()
        {
            return new BuffSaveData { DataId = DataId, ElapsedTime = ElapsedTime, BonusTime = BonusTime };
        }

        public void FromSaveData(BuffSaveData data)
        {
            this.DataId = data.DataId;
            this.ElapsedTime = data.ElapsedTime;
            this.BonusTime = data.BonusTime;
        }
    }

    [Serializable]
    public class BuffSaveData
    {
        public BuffSaveData()
        {

        }
        public int DataId { get; set; }

        public float ElapsedTime { get; set; }

        public float BonusTime { get; set; }
    }
}
