using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Logging;
using UnityEngine;

namespace Britevex
{
    public class MainContext
    {
        public const int SaveDataVersion = 3;

        // 保存される要素
        // ///////////////////////////////////////////////

        // 所持金
        private MoneyBox cashGem = new MoneyBox();

        // 純資産(所持金+畑資産)
        private MoneyBox myAsset = new MoneyBox();

        // 有効な収支
        private MoneyBox readyMoney = new MoneyBox();

        private long freeGemAdWatchTime;

        // 穴を解放できる状態になているか確認するためのカウンタ
        private int unlockEmptyFarmlandCount = 1;
        private int purchaseEmptyFarmlandCount;

        public int LastFarmlandPage;

        // 畑一覧
        private Dictionary<int, Farmland> farmlandList = new Dictionary<int, Farmland>();
        private Dictionary<int, List<Farmland>> farmlandGroupList = new Dictionary<int, List<Farmland>>();

        // 顧客関係
        private AdCustomer adCustomer = new AdCustomer();
        private EventCustomer eventCustomer = new EventCustomer();
        private RefundCustomer refundCustomer = new RefundCustomer();
        private long customerDisappearTime = DateTime.UtcNow.Ticks;

        // バフ
        private Buff buff = new Buff();
        
        private Buff jackpotBuff = new Buff();
        
        private bool isJackpotOrReserved;

        // アチーブメントの統計値
        private Dictionary<AchievementType, decimal> achievementValueTable = new Dictionary<AchievementType, decimal>();

        // クリア済みのアチーブメントのリスト
        private List<int> completeAchievementiIdList = new List<int>();

        // 各リーグ報酬の受け取り状況ステータス
        private Dictionary<League.T, LeaguePromotionRewardState> leaguePromotionRewardStateTable = new Dictionary<League.T, LeaguePromotionRewardState>();

        // 課金広告の Broad Join 有効時刻
        private long noAdChanceAvailableTime;

        // チュートリアルイベントの発生順序
        public int TutorialIndex { get; set; }
        public bool IsTutorial { get { return TutorialIndex < IfTutorial.TutorialMaxStep; } }

        // 一度だけ扱いたい事柄の使用記録
        private List<string> usedTagList = new List<string>();

        // 言語
        public Language Language;
        private const string LanguageFileFullName = "Language";

        // 基本データ取得
        // ///////////////////////////////////////////////

        public string CountryCode = string.Empty;

        // 現在選択されている畑
        private Farmland currentFarmland;

        private bool isLoading;
        private bool isLoaded;

        // セーブ回数 (SaveFileBackupMaxCount を超えると 0 リセットされる)
        private int saveCount;

        // 商品売却数
        private int totalSellCount;

        private ILog logger;

        public const string SaveFileName = "SaveData";
        public const string SaveFileExtension = "dat";
        public const string SaveFileFullName = SaveFileName + "." + SaveFileExtension;
        private const int SaveFileBackupCount = 5;

        // バックアップの保存上限 (SaveFileBackupCount よりも大きくする)
        private const int SaveFileBackupMaxCount = 10;

        public MainContext(ILog logger)
        {
            this.logger = logger;

            if (G.LocalStorage.ExistFile(LanguageFileFullName))
            {
                string enumName = G.LocalStorage.LoadText(LanguageFileFullName);
                if (!string.IsNullOrEmpty(enumName))
                {
                    Language = (Language) Enum.Parse(typeof(Language), enumName);
                }
            }
            else
            {
                string systemLanguageName = Application.systemLanguage.ToString();
                if (Enum.GetNames(typeof(Language)).Contains(systemLanguageName))
                {
                    Language = (Language) Enum.Parse(typeof(Language), systemLanguageName);
                }
            }
        }

        public bool IsJackpotOrReserved
        {
            get { return jackpotBuff.IsActive || isJackpotOrReserved; }
            set { isJackpotOrReserved = value; }
        }

        public float ProductSpeed
        {
            get { return buff.IsActive && buff.Data.Type == BuffType.ProductSpeed ? buff.Data.F0 : 1f; }
        }

        public float SellMagnification
        {
            get { return buff.IsActive && buff.Data.Type == BuffType.SellVariation ? buff.Data.F0 : 1f; }
        }

        public float RegularCustomerAppearRate
        {
            get { return buff.IsActive && buff.Data.Type == BuffType.CustomerAppearRate ? buff.Data.F0 : 1f; }
        }
        
        public float TappingMagnification
        {
            get { return buff.IsActive && buff.Data.Type == BuffType.Tap && buff.Data.F0 != 0 ? buff.Data.F0 : 1f; }
        }

        public long Rank { get; set; }

        public long RankRewardGiveTime { get; set; }

        public long GlobalRank { get; set; }

        public long RankingButtonUpdateIconShowTime { get; set; }

        public long ReviewPageShowTime { get; set; }

        public int ReviewPageShowMyAssetDigit { get; set; }

        public bool IsMute { get; set; }

        public bool IsConnectFacebook { get; set; }

        public string FacebookUserId { get; set; }

        public string GPGSUserIdHash { get; set; }

        public List<string> SnuidHistory { get; set; }

        // 資産シェア報酬を受け取ったか?
        public bool IsAssetShareRewarded { get; set; }

        // アカウント単位での各値
        public int TotalFreeGem { get; set; }
        public decimal TotalGemUse { get; set; }
        public int TotalAdFreeGem { get; set; }
        public int TotalAdConstruction { get; set; }
        public int TotalAdDamageBreak { get; set; }
        public int TotalAdDebuffReduce { get; set; }
        public int TotalAdDebuffContinue { get; set; }
        public int TotalAdLuckyVideo { get; set; }
        public int TotalAdCleaner { get; set; }
        public int MaxFarmlandCount { get; set; }
        public int MaxFarmlandLevel { get; set; }
        public int TotalSnsShare { get; set; }
        public int TotalFarmlandSellCount { get; set; }

        ///////////////////////////////////////////////

        #region CurrentFarmland

        public Farmland CurrentFarmland
        {
            get { return currentFarmland; }
            set
            {
                if (currentFarmland == value)
                {
                    return;
                }

                currentFarmland = value;

                if (currentFarmland != null && currentFarmland.GetRegularCustomer().IsAppear)
                {
                    currentFarmland.GetRegularCustomer().IsNeedConfirm = false;
				}

                G.GameEventSystem.TriggerEvent(new GeCurrentFarmlandChanged
                {
                    Farmland = currentFarmland,
                });
            }
        }

        #endregion

        #region Load/Save

        public bool IsLoading
        {
            get { return isLoading; }
        }

        public bool IsLoaded
        {
            get { return isLoaded; }
        }

        public bool IsGameStarted { get; set; }

        #endregion

        #region Gem

        /// <summary>
        /// 所持ジェム取得
        /// </summary>
        public decimal GetGem()
        {
            return cashGem.Value;
        }

        /// <summary>
        /// 所持ジェム取得
        /// </summary>
        public string GetGemToString()
        {
            return cashGem.GetValueToString();
        }

        /// <summary>
        /// ジェム増加
        /// </summary>
        public bool IncGem(int gem, bool isSave = true, MoneyChangeReason reason = MoneyChangeReason.None)
        {
            decimal prevValue = cashGem.Value;
            if (cashGem.IncMoney(gem))
            {
                decimal delta = cashGem.Value - prevValue;
                G.GameEventSystem.TriggerEvent(new GeCashGemChanged
                {
                    Reason = reason,
                    Delta = delta
                });

                if (isSave)
                {
                    Save();
                }

                G.ActLogManager.CashGemChange((int)reason, Math.Floor(delta).ToString(), Math.Floor(cashGem.Value).ToString());
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// ジェム減少
        /// </summary>
        public bool DecGem(int gem, bool isSave = true, MoneyChangeReason reason = MoneyChangeReason.None)
        {
            decimal prevValue = cashGem.Value;
            if (cashGem.DecMoney(gem))
            {
                decimal delta = cashGem.Value - prevValue;
                G.GameEventSystem.TriggerEvent(new GeCashGemChanged
                {
                    Reason = reason,
                    Delta = delta
                });

                decimal prevTotalGemUse = TotalGemUse;
                TotalGemUse += gem;
                if (isSave)
                {
                    Save();
                }

                G.ExternalServiceManager.SetCohortGemUse(prevTotalGemUse, TotalGemUse);
                G.ExternalServiceManager.TrackGemUseEventToAppsFlyerAndTapjoy(prevTotalGemUse, TotalGemUse);

                G.ActLogManager.CashGemChange((int)reason, Math.Floor(delta).ToString(), Math.Floor(cashGem.Value).ToString());
                
                return true;
            }

            return false;
        }

        #endregion

        #region MyAsset

        /// <summary>
        /// 純資産の取得
        /// </summary>
        public decimal GetMyAsset()
        {
            return myAsset.Value;
        }

        /// <summary>
        /// 純資産取得
        /// </summary>
        public string GetMyAssetToString()
        {
            return myAsset.GetValueToString();
        }

        /// <summary>
        /// 資産増加
        /// </summary>
        public void IncMyAsset(decimal money, bool isSave = true, MoneyChangeReason reason = MoneyChangeReason.None)
        {
            decimal prevValue = myAsset.Value;
            myAsset.IncMoney(money);
            decimal delta = myAsset.Value - prevValue;

            G.SocialManager.TryUpdateAchievement(AchievementType.Asset, myAsset.Value);
            G.ExternalServiceManager.TrackAssetEventToAppsFlyerAndTapjoy(prevValue, myAsset.Value);
            G.ExternalServiceManager.SetCohortAsset(prevValue, myAsset.Value);
            
            G.GameEventSystem.TriggerEvent(new GeMyAssetChanged
            {
                Reason = reason,
                Delta = delta
            });

            G.ActLogManager.MyAssetChange((int)reason, Math.Floor(delta).ToString(), Math.Floor(myAsset.Value).ToString());
            
            TryShowLeaguePromotionDialog();

            if (isSave)
            {
                Save();
            }
        }

        /// <summary>
        /// 資産減少
        /// </summary>
        public void DecMyAsset(decimal money, bool isSave = true, MoneyChangeReason reason = MoneyChangeReason.None)
        {
            decimal prevValue = myAsset.Value;
            myAsset.DecMoney(Math.Min(money, myAsset.Value));
            decimal delta = myAsset.Value - prevValue;

            G.GameEventSystem.TriggerEvent(new GeMyAssetChanged
            {
                Reason = reason,
                Delta = delta
            });

            G.ActLogManager.MyAssetChange((int)reason, Math.Floor(delta).ToString(), Math.Floor(myAsset.Value).ToString());
            
            if (isSave)
            {
                Save();
            }
        }

        #endregion

        #region ReadyMoney

        /// <summary>
        /// 収支取得
        /// </summary>
        public decimal GetReadyMoney()
        {
            return readyMoney.Value;
        }

        /// <summary>
        /// 収支取得
        /// </summary>
        public string GetReadyMoneyToString()
        {
            return readyMoney.GetValueToString();
        }

        /// <summary>
        /// 収支増加
        /// </summary>
        public void IncReadyMoney(decimal money, bool isSave = true, MoneyChangeReason reason = MoneyChangeReason.None)
        {
            decimal prevValue = readyMoney.Value;
            readyMoney.IncMoney(money);
            decimal delta = readyMoney.Value - prevValue;
            G.GameEventSystem.TriggerEvent(new GeReadyMoneyChanged
            {
                Reason = reason,
                Delta = delta
            });

            G.ActLogManager.ReadyMoneyChange((int)reason, Math.Floor(delta).ToString(), Math.Floor(readyMoney.Value).ToString());
            
            if (isSave)
            {
                Save();
            }
        }

        /// <summary>
        /// 収支減少
        /// </summary>
        public bool DecReadyMoney(decimal money, bool isSave = true, MoneyChangeReason reason = MoneyChangeReason.None)
        {
            decimal prevValue = readyMoney.Value;
            if (readyMoney.DecMoney(money))
            {
                decimal delta = readyMoney.Value - prevValue;
                G.GameEventSystem.TriggerEvent(new GeReadyMoneyChanged
                {
                    Reason = reason,
                    Delta = delta
                });

                G.ActLogManager.ReadyMoneyChange((int)reason, Math.Floor(delta).ToString(), Math.Floor(readyMoney.Value).ToString());
                
                if (isSave)
                {
                    Save();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// 収支増加と純資産増加
        /// </summary>
        public void IncReadyMoneyAndMyAsset(decimal money, bool isSave = true, MoneyChangeReason reason = MoneyChangeReason.None)
        {
            IncMyAsset(money, false, reason);
            IncReadyMoney(money, false, reason);
            if (isSave)
            {
                Save();
            }
        }

        /// <summary>
        /// 収支減少と純資産減少
        /// </summary>
        public bool DecReadyMoneyAndMyAsset(decimal money, bool isSave = true, MoneyChangeReason reason = MoneyChangeReason.None)
        {
            if (DecReadyMoney(money, false, reason))
            {
                DecMyAsset(money, false, reason);
                if (isSave)
                {
                    Save();
                }

                return true;
            }

            return false;
        }

        #endregion

        #region League

        /// <summary>
        /// プレイヤーの純資産の数値情報から、リーグのレベル情報を取得する
        /// </summary>
        public League.T GetLeauge()
        {
            return League.GetType(myAsset.Value);
        }

        /// <summary>
        /// プレイヤーの純資産の数値情報から、リーグのパーセンタイル情報を取得する
        /// </summary>
        public int GetLeaguePercentile()
        {
            return League.CalePercentile(myAsset.Value);
        }

        /// <summary>
        /// リーグ昇格報酬の受け取り状況を取得する
        /// </summary>
        public LeaguePromotionRewardState GetLeaguePromotionRewardState(League.T league)
        {
            LeaguePromotionRewardState result = LeaguePromotionRewardState.None;
            if (leaguePromotionRewardStateTable.TryGetValue(league, out result))
            {
                return result;
            }

            return LeaguePromotionRewardState.None;
        }

        /// <summary>
        ///  昇格ダイアログの表示判断
        /// </summary>
        public void TryShowLeaguePromotionDialog()
        {
            League.T league = GetLeauge();
            if (GetLeaguePromotionRewardState(league) != LeaguePromotionRewardState.None ||
                GameCalculator.CalcLeaguePromotionRewardGemCount(league) <= 0)
            {
                return;
            }

            // 新しく到達したリーグの報酬を受け取り可能にして、昇格ダイアログを表示する
            leaguePromotionRewardStateTable[league] = LeaguePromotionRewardState.Rewardable;
            G.UiManager.ShowModalPrefabByName("LeaguePromotionDialog", UiManager.ModalOption.BlackCurtain);
        }

        /// <summary>
        /// リーグ昇格報酬の受け取り
        /// </summary>
        public void PayLeaguePromotionReward(League.T league)
        {
            if (GetLeaguePromotionRewardState(league) != LeaguePromotionRewardState.Rewardable)
            {
                return;
            }

            leaguePromotionRewardStateTable[league] = LeaguePromotionRewardState.Rewarded;
            IncGem(GameCalculator.CalcLeaguePromotionRewardGemCount(league), true, MoneyChangeReason.LeaguePromotionReward);

            TryShowWriteReviewDialog();
        }

        /// <summary>
        /// リーグ報酬に関わるセーブ情報をクリアする (隠しコマンド用)
        /// </summary>
        public void ResetReward()
        {
            RankRewardGiveTime = 0;
            ReviewPageShowTime = 0;
            ReviewPageShowMyAssetDigit = 0;

            Dictionary<League.T, LeaguePromotionRewardState> resultTable = new Dictionary<League.T, LeaguePromotionRewardState>();
            foreach (KeyValuePair<League.T, LeaguePromotionRewardState> kv in leaguePromotionRewardStateTable)
            {
                resultTable.Add(kv.Key, kv.Value == LeaguePromotionRewardState.Rewarded ? LeaguePromotionRewardState.Rewardable : kv.Value);
            }

            leaguePromotionRewardStateTable = resultTable;
        }

        /// <summary>
        ///  レビューページを表示する
        /// </summary>
        public void TryShowWriteReviewDialog()
        {
            int currentDigit = myAsset.GetDigit();
            DateTime currentDateTime = DateTime.UtcNow;

            if (currentDateTime.Date.Ticks > ReviewPageShowTime &&
                currentDigit >= GameConst.Data.MinReviewPageShowMyAssetDigit &&
                currentDigit > ReviewPageShowMyAssetDigit)
            {
                G.UiManager.ShowModalPrefabByName("WriteReviewDialog");
                ReviewPageShowTime = currentDateTime.Ticks;
                ReviewPageShowMyAssetDigit = currentDigit;
            }
        }

        #endregion

        #region Score
        /// <summary>
        /// スコア取得
        /// </summary>
        public Score GetScore()
        {
            return new Score(myAsset);
        }

        /// <summary>
        /// スコア(長さ制限付き)取得
        /// </summary>
        public int GetScoreToInt()
        {
            return GetScore().ToInt();
        }
        #endregion

        #region FreeGem

        public long GetFreeGemAdWatchTime()
        {
            return freeGemAdWatchTime;
        }

        public void SetNextFreeGemAdWatchTimeAndReward()
        {
            freeGemAdWatchTime = DateTime.UtcNow
                .AddMinutes(GameConst.Data.FreeGemIntervalMinute)
                .Ticks;
            IncGem(GameConst.Data.FreeGemRewardCount, true, MoneyChangeReason.FreeGemAdWatch);

            int prevTotalFreeGem = TotalFreeGem;
            TotalFreeGem += GameConst.Data.FreeGemRewardCount;
            
            G.ExternalServiceManager.SetCohortFreeGem(prevTotalFreeGem, TotalFreeGem);
        }

        #endregion

        #region Farmland
        public int GetFarmlandReprId(int farmlandId)
        {
            return farmlandId / 1000;
        }

        public int GetFarmlandGrade(int farmlandId)
        {
            return farmlandId % 1000;
        }

        private void AddFarmlandList(Farmland farmland)
        {
            int farmlandDataId = farmland.FarmlandData.Id;

            int id = GetFarmlandReprId(farmlandDataId);
            farmlandList.Add(farmlandDataId, farmland);
            if (!farmlandGroupList.ContainsKey(id))
            {
                farmlandGroupList.Add(id, new List<Farmland>());
            }

            farmlandGroupList[id].Add(farmland);

            G.ExternalServiceManager.SetCohortFarmland(farmlandList.Count);
            
            if (MaxFarmlandCount < farmlandList.Count)
            {
                int prevFarmlandCount = MaxFarmlandCount;
                MaxFarmlandCount = farmlandList.Count;
                
                G.ExternalServiceManager.TrackFarmlandMaxCountEventToAppsFlyerAndTapjoy(prevFarmlandCount, MaxFarmlandCount);
            }
        }

        private void RemoveFarmlandList(Farmland farmland)
        {
            int farmlandDataId = farmland.FarmlandData.Id;

            int id = GetFarmlandReprId(farmlandDataId);
            farmlandList.Remove(farmlandDataId);
            farmlandGroupList[id].Remove(farmland);
            
            G.ExternalServiceManager.SetCohortFarmland(farmlandList.Count);
        }

        /// <summary>
        /// 畑を購入する
        /// </summary>
        public bool BuyFarmland(FarmlandData farmlandData)
        {
            if (GetTotalEmptyFarmlandCount() <= farmlandList.Count)
            {
                return false;
            }

            if (farmlandList.ContainsKey(farmlandData.Id))
            {
                return false;
            }

            if (farmlandData.PurchaseGemValue > 0)
            {
                if (!DecGem(farmlandData.PurchaseGemValue, false, MoneyChangeReason.BuyFarmland))
                {
                    return false;
                }
            }
            else
            {
                if (!DecReadyMoney(GameCalculator.CalcFarmlandBuildCost(farmlandData, 1), false, MoneyChangeReason.BuyFarmland))
                {
                    return false;
                }
            }

            Farmland farmland = new Farmland(farmlandData);
            AddFarmlandList(farmland);
            if (CurrentFarmland == null)
            {
                CurrentFarmland = farmland;
            }

            IncAchievementValue(AchievementType.FramlandBuild);
            SetAchievementGreaterValue(AchievementType.FramlandLevel, 1);

            G.GameEventSystem.TriggerEvent(new GeAddFarmland
            {
                Farmland = farmland,
                ScrollDelay = 0.2f,
                IsPageChange = true
            });
            G.ActLogManager.BuyFarmland(farmlandData.Id, (byte)GetFarmlandCount(), (byte)GetTotalEmptyFarmlandCount());
            
            Save();
            return true;
        }

        /// <summary>
        /// 畑を売却する
        /// </summary>
        public bool SellFarmland(Farmland farmland)
        {
            FarmlandData farmlandData = farmland.FarmlandData;
            if (!farmlandList.ContainsKey(farmlandData.Id))
            {
                return false;
            }

            RemoveFarmlandList(farmland);

            IncReadyMoney(GameCalculator.CalcFarmlandSellPrice(farmlandData, farmland.CurrentLevel),
                false, MoneyChangeReason.SellFarmland);

            TotalFarmlandSellCount++;
            
            if (farmland.CurrentLevel == 10)
            {
                IncAchievementValue(AchievementType.SellFarmlandLv10);
            }
            else if (farmland.CurrentLevel == 20)
            {
                IncAchievementValue(AchievementType.SellFarmlandLv20);
            }
            else if (farmland.CurrentLevel == 30)
            {
                IncAchievementValue(AchievementType.SellFarmlandLv30);
            }
            else if (farmland.CurrentLevel == 40)
            {
                IncAchievementValue(AchievementType.SellFarmlandLv40);
            }

            CheckUnlockNewFarmland();

            G.GameEventSystem.TriggerEvent(new GeSoldFarmland
            {
                Farmland = farmland
            });
            G.ActLogManager.SellFarmland(farmlandData.Id, farmland.CurrentLevel, (byte)GetFarmlandCount(), (byte)GetTotalEmptyFarmlandCount());
            G.ExternalServiceManager.TrackFarmlandSellEventToAppsFlyerAndTapjoy(TotalFarmlandSellCount);

            Save();

            return true;
        }

        /// <summary>
        /// 畑の改良を開始する
        /// </summary>
        public bool UpgradeFarmland(Farmland farmland)
        {
            if (farmland.NextLevel <= farmland.CurrentLevel)
            {
                return false;
            }

            decimal cost = GameCalculator.CalcFarmlandBuildCost(farmland.FarmlandData, farmland.NextLevel);
            if (GetReadyMoney() < cost)
            {
                return false;
            }

            if (!farmland.TryUpgrade())
            {
                return false;
            }

            DecReadyMoney(cost, true, MoneyChangeReason.UpgradeFarmland);

            RegularCustomer regularCustomer = farmland.GetRegularCustomer();
            regularCustomer.IsAppear = false;
            
            //  発生中の常連ジャックポットが存在している場合は、削除しておく
            regularCustomer.JackpotBuffId = 0;
            regularCustomer.IsNeedConfirm = false;
            regularCustomer.AppearWaitTimeSpanSecond = 0;

            G.GameEventSystem.TriggerEvent(new GeUpgradeFarmland {Farmland = farmland});

			G.ActLogManager.UpgradeFarmland(farmland.FarmlandData.Id, farmland.NextLevel, false);
            
            return true;
        }

        /// <summary>
        /// 畑建設が完了した
        /// </summary>
        public void CompleteBuildFarmland(Farmland farmland)
        {
            farmland.CompleteBuild();

            G.GameEventSystem.TriggerEvent(new GeBuildedFarmland {Farmland = farmland});

            Save();
        }

        /// <summary>
        /// 畑の改良が完了した
        /// </summary>
        public void CompleteUpgradeFarmland(Farmland farmland)
        {
            farmland.CompleteUpgrade();
            
            SetAchievementGreaterValue(AchievementType.FramlandLevel, farmland.CurrentLevel);
            if (farmland.FarmlandData.MaxLevel == farmland.CurrentLevel)
            {
                IncAchievementValue(AchievementType.MaxLevel);
            }

            G.GameEventSystem.TriggerEvent(new GeUpgradeFarmland {Farmland = farmland, IsCompleted = true});
            G.ActLogManager.UpgradeFarmland(farmland.FarmlandData.Id, farmland.CurrentLevel, true);

            if (MaxFarmlandLevel < farmland.CurrentLevel)
            {
                int prevMaxFarmlandLevel = MaxFarmlandLevel;
                MaxFarmlandLevel = farmland.CurrentLevel;
                
                G.ExternalServiceManager.TrackFarmlandMaxLevelEventToAppsFlyerAndTapjoy(prevMaxFarmlandLevel, MaxFarmlandLevel);
            }

            Save();
        }

        /// <summary>
        /// 畑一覧を取得する
        /// </summary>
        public List<Farmland> GetFarmlandList()
        {
            return farmlandList.Values.ToList();
        }

        /// <summary>
        /// 並び順を設定した畑リストを取得する
        /// </summary>
        public List<Farmland> GetSortedFarmlandList()
        {
            List<Farmland> list = farmlandList.Values.ToList();
            list.Sort(delegate(Farmland f0, Farmland f1)
            {
                return f0.FarmlandData.PlaceSorting.CompareTo(f1.FarmlandData.PlaceSorting);
            });
            return list;
        }

        /// <summary>
        /// 畑を取得する
        /// </summary>
        public Farmland GetFarmland(int id)
        {
            if (farmlandList.ContainsKey(id))
            {
                return farmlandList[id];
            }

            return null;
        }

        /// <summary>
        /// 畑の数取得
        /// </summary>
        public int GetFarmlandCount()
        {
            return farmlandList.Count;
        }

        /// <summary>
        /// 指定した畑を建てているか取得する
        /// </summary>
        public bool IsExistFarmland(int farmlandId)
        {
            return farmlandList.ContainsKey(farmlandId);
        }

        /// <summary>
        /// 売却可能かどうか (すべての畑が空)
        /// </summary>
        public bool IsAllFarmlandEmpty()
        {
            foreach (var kv in farmlandList)
            {
                if (kv.Value.GetWarehouse().CurrentCount > 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 指定した畑よりも低グレードの畑で、リストに存在しているものを取得する
        /// </summary>
        public Farmland GetLowGradeFarmland(int farmlandId)
        {
            int reprId = GetFarmlandReprId(farmlandId);
            int grade = GetFarmlandGrade(farmlandId);

            if (!farmlandGroupList.ContainsKey(reprId))
            {
                return null;
            }

            List<Farmland> list = farmlandGroupList[reprId];
            foreach (Farmland f in list)
            {
                if (GetFarmlandGrade(f.FarmlandData.Id) == grade - 1)
                {
                    return f;
                }
            }

            return null;
        }

        public void UpdateUnlockEmptyFarmlandCount()
        {
            bool isSave = false;
            List<GameEvent> evtList = new List<GameEvent>();
            while (true)
            {
                bool isUnlock = false;
                if (unlockEmptyFarmlandCount >= GameConst.Data.FarmlandMaxCount)
                {
                    break;
                }

                EmptyFarmlandUnlockData unlockData = GameConst.Data.GetEmptyFarmlandUnlockData(unlockEmptyFarmlandCount);
                if (unlockData == null)
                {
                    break;
                }

                switch (unlockData.CheckType)
                {
                    case EmptyFarmlandUnlockData.Type.MyAsset:
                        if (myAsset.Value >= unlockData.Param1)
                        {
                            isUnlock = true;
                        }

                        break;
                    case EmptyFarmlandUnlockData.Type.Farmland:
                        int count = 0;
                        foreach (KeyValuePair<int, Farmland> kv in farmlandList)
                        {
                            if (kv.Value.CurrentLevel >= unlockData.Param1)
                            {
                                count++;
                            }
                        }

                        if (count >= unlockData.Param2)
                        {
                            isUnlock = true;
                        }

                        break;
                    case EmptyFarmlandUnlockData.Type.Sell:
                        if (G.MainContext.GetAchievementValue(AchievementType.Sell) >= unlockData.Param1)
                        {
                            isUnlock = true;
                        }

                        break;
                    case EmptyFarmlandUnlockData.Type.Tap:
                        if (G.MainContext.GetAchievementValue(AchievementType.Tap) >= unlockData.Param1)
                        {
                            isUnlock = true;
                        }

                        break;
                    case EmptyFarmlandUnlockData.Type.HighestSalePrice:
                        if (G.MainContext.GetAchievementValue(AchievementType.HighestSalePrice) >= unlockData.Param1)
                        {
                            isUnlock = true;
                        }

                        break;
                }

                if (isUnlock)
                {
                    isSave = true;
                    int prevUnlockLempyFarmlandCount = unlockEmptyFarmlandCount;
                    unlockEmptyFarmlandCount++;
                    if (!isLoading)
                    {
                        GeEmptyFarmlandUnlocked evt = new GeEmptyFarmlandUnlocked
                        {
                            Reason = GetUnlockEmptyFarmlandMessage(unlockData)
                        };
                        evtList.Add(evt);
                    }
                    
                    G.ExternalServiceManager.TrackFarmlandOpenCountEventToAppsFlyerAndTapjoy(prevUnlockLempyFarmlandCount, unlockEmptyFarmlandCount);
                }
                else
                {
                    break;
                }
            }

            if (isSave && !isLoading)
            {
                if (evtList.Count > 0)
                {
                    evtList.Reverse();
                    foreach (GameEvent evt in evtList)
                    {
                        G.GameEventSystem.TriggerEvent(evt);
                    }
                }

                Save();
            }
        }

        public string GetUnlockEmptyFarmlandMessage(EmptyFarmlandUnlockData unlockData)
        {
            if (unlockData.CheckType == EmptyFarmlandUnlockData.Type.MyAsset)
            {
                return G.StringBag.TranslateFormat("#sb(UnlockLimitMyAsset_d)", StringHelper.NumberToUnitFormat(unlockData.Param1, 7, 4, true));
            }
            
            if (unlockData.CheckType == EmptyFarmlandUnlockData.Type.Farmland)
            {
                return G.StringBag.TranslateFormat("#sb(UnlockLimitFarmland_dd)", unlockData.Param1, unlockData.Param2);
            }

            if (unlockData.CheckType == EmptyFarmlandUnlockData.Type.Sell)
            {
                return G.StringBag.TranslateFormat("#sb(UnlockLimitSell_d)", string.Format("{0:N0}", unlockData.Param1));
            }

            if (unlockData.CheckType == EmptyFarmlandUnlockData.Type.Tap)
            {
                return G.StringBag.TranslateFormat("#sb(UnlockLimitTap_d)", string.Format("{0:N0}", unlockData.Param1));
            }

            if (unlockData.CheckType == EmptyFarmlandUnlockData.Type.HighestSalePrice)
            {
                return G.StringBag.TranslateFormat("#sb(UnlockLimitHighestSalePrice_d)", StringHelper.NumberToUnitFormat(unlockData.Param1, 7, 4, true));
            }

            return string.Empty;
        }

        public int GetPurchaseEmptyFarmlandCount()
        {
            return purchaseEmptyFarmlandCount;
        }

        public int GetTotalEmptyFarmlandCount()
        {
            if (unlockEmptyFarmlandCount + purchaseEmptyFarmlandCount < farmlandList.Count)
            {
                logger.ErrorFormat("TotalEmptyFarmlandCount invalid : {0}+{1} < {2}", unlockEmptyFarmlandCount, purchaseEmptyFarmlandCount, farmlandList.Count);
                return 0;
            }

            return unlockEmptyFarmlandCount + purchaseEmptyFarmlandCount;
        }

        public int GetUnlockEmptyFarmlandCount()
        {
            return unlockEmptyFarmlandCount;
        }

        public void CheckUnlockNewFarmland()
        {
            bool isSave = false;
            List<GameEvent> evtList = new List<GameEvent>();
            foreach (FarmlandData d in FarmlandData.Table.DataList)
            {
                string tag = GetNewFarmlandUnlockConfirmedTag(d.Id);
                if (IsExistUsedTag(tag)) // 確認済み
                {
                    continue;
                }
                
                if (GetFarmland(d.Id) != null) // すでに購入済み
                {
                    continue;
                }

                if (CheckUnlockNewFarmland(d))
                {
                    isSave = true;
                    GeNewFarmlandUnlocked evt = new GeNewFarmlandUnlocked
                    {
                        FarmlandId = d.Id,
                    };
                    evtList.Add(evt);
                }
            }

            foreach (Farmland f in farmlandList.Values)
            {
                int reprId = GetFarmlandReprId(f.FarmlandData.Id);
                int grade = GetFarmlandGrade(f.FarmlandData.Id);

                FarmlandData d = FarmlandData.Table.GetFarmlandDataByGrade(reprId, grade + 1);
                if (d != null)
                {
                    if (!IsExistFarmland(d.Id))
                    {
                        string tag = GetNewFarmlandUnlockConfirmedTag(d.Id);
                        if (IsExistUsedTag(tag)) // 確認済み
                        {
                            continue;
                        }

                        if (CheckUnlockNewFarmland(d))
                        {
                            isSave = true;
                            GeNewFarmlandUnlocked evt = new GeNewFarmlandUnlocked
                            {
                                FarmlandId = d.Id,
                            };
                            evtList.Add(evt);
                        }
                    }
                }
            }

            if (isSave)
            {
                if (evtList.Count > 0)
                {
                    evtList.Reverse();
                    foreach (GameEvent evt in evtList)
                    {
                        G.GameEventSystem.TriggerEvent(evt);
                    }
                }

                Save();
            }
        }

        public bool CheckUnlockNewFarmland(FarmlandData farmlandData)
        {
            switch (farmlandData.UnlockType)
            {
                case FarmlandUnlockType.MyAsset:
                    if (GetMyAsset() >= farmlandData.UnlockValueDec)
                    {
                        return true;
                    }

                    break;
                
                case FarmlandUnlockType.LowGradeLevel:
                    if (GetFarmlandGrade(farmlandData.Id) > 1)
                    {
                        Farmland farmland = GetLowGradeFarmland(farmlandData.Id);
                        if (farmland != null)
                        {
                            if (farmland.CurrentLevel >= farmlandData.UnlockValueDec)
                            {
                                return true;
                            }
                        }
                    }

                    break;

                case FarmlandUnlockType.SellFarmlandLv10:
                    if (G.MainContext.GetAchievementValue(AchievementType.SellFarmlandLv10) >= farmlandData.UnlockValueDec)
                    {
                        return true;
                    }
                    
                    break;

                case FarmlandUnlockType.SellFarmlandLv20:
                    if (G.MainContext.GetAchievementValue(AchievementType.SellFarmlandLv20) >= farmlandData.UnlockValueDec)
                    {
                        return true;
                    }
                    
                    break;

                case FarmlandUnlockType.SellFarmlandLv30:
                    if (G.MainContext.GetAchievementValue(AchievementType.SellFarmlandLv30) >= farmlandData.UnlockValueDec)
                    {
                        return true;
                    }
                    
                    break;
                
                case FarmlandUnlockType.SellFarmlandLv40:
                    if (G.MainContext.GetAchievementValue(AchievementType.SellFarmlandLv40) >= farmlandData.UnlockValueDec)
                    {
                        return true;
                    }
                    
                    break;
                
                case FarmlandUnlockType.Jackpot:
                    if (G.MainContext.GetAchievementValue(AchievementType.Jackpot) >= farmlandData.UnlockValueDec)
                    {
                        return true;
                    }
                    
                    break;
                
                case FarmlandUnlockType.AdWatch:
                    if (G.MainContext.GetAchievementValue(AchievementType.AdWatch) >= farmlandData.UnlockValueDec)
                    {
                        return true;
                    }
                    
                    break;

                case FarmlandUnlockType.MaxLevel:
                    if (G.MainContext.GetAchievementValue(AchievementType.MaxLevel) >= farmlandData.UnlockValueDec)
                    {
                        return true;
                    }
                    
                    break;
            }

            return false;
        }
        
        /// <summary>
        /// 売却価格を取得する
        /// </summary>
        public decimal GetSalePrice(Farmland farmland, int sellCount)
        {
            FarmlandData farmlandData = farmland.FarmlandData;
            decimal defaultPrice = GameCalculator.CalcProductDefaultPrice(farmlandData, farmland.CurrentLevel);

            // 常連が来ているとき
            RegularCustomer rCustomer = farmland.GetRegularCustomer();
            if (rCustomer.IsAppear)
            {
                defaultPrice = rCustomer.CurrentPrice;
            }

            return Math.Round(defaultPrice * (decimal)(sellCount * SellMagnification));
        }

        /// <summary>
        /// 最大売却額を計測する
        /// </summary>
        public decimal MeasureMaxSalePrice()
        {
            decimal maxSalePrice = new decimal(1);

            foreach (var kv in farmlandList)
            {
                Farmland farmland = kv.Value;

                FarmlandData farmlandData = farmland.FarmlandData;
                Warehouse warehouse = farmland.GetWarehouse();
                
                decimal defaultPrice = GameCalculator.CalcProductDefaultPrice(farmlandData, farmland.CurrentLevel);
                decimal salePrice = warehouse.StorageSize * defaultPrice;
                if(salePrice > maxSalePrice)
                {
                    maxSalePrice = salePrice;
                }
            }

            return maxSalePrice;
        }

        /// <summary>
        /// 畑の商品を売却する
        /// </summary>
        public bool SellProduct(Farmland farmland, int sellCount)
        {
            decimal salePrice;
            return SellProduct(farmland, sellCount, out salePrice);
        }

        /// <summary>
        /// 畑の商品を売却する
        /// </summary>
        public bool SellProduct(Farmland farmland, int sellCount, out decimal salePrice)
        {
            FarmlandData farmlandData = farmland.FarmlandData;
            Warehouse warehouse = farmland.GetWarehouse();

            if (warehouse.SpoilCount > 0)
            {
                salePrice = new decimal(0);
                return false;
            }

            if (!warehouse.RemoveProduct(sellCount))
            {
                salePrice = new decimal(0);
                return false;
            }

            if (farmland.GetWorkData().State == Farmland.WorkState.WarehouseFull)
            {
                farmland.GetWorkData().ProductTimeSpanSecond = 0;
                farmland.GetWorkData().State = Farmland.WorkState.Working;
            }
            
            salePrice = GetSalePrice(farmland, sellCount);

            IncAchievementValue(AchievementType.Sell);
            SetAchievementGreaterValue(AchievementType.HighestSalePrice, salePrice);

            IncReadyMoneyAndMyAsset(salePrice, true, MoneyChangeReason.SellProduct);
            totalSellCount++;

            return true;
        }

        /// <summary>
        /// すべての畑のスポイル完了時刻をリセット
        /// </summary>
        public void ResetAllSpoilTime()
        {
            foreach (var kv in farmlandList)
            {
                kv.Value.GetWarehouse().ResetSpoilTimeLessThan(GameCalculator.CalcProductExpirationDay(kv.Value.FarmlandData, kv.Value.CurrentLevel));
            }
        }

        /// <summary>
        /// すべての畑のスポイル完了時刻を延長
        /// </summary>
        public void ExtendAllSpoilTime(int day)
        {
            foreach (var kv in farmlandList)
            {
                kv.Value.GetWarehouse().ExtendSpoilTime(day);
            }
        }

        /// <summary>
        /// 畑の腐った商品を回復する
        /// </summary>
        public bool ReviveSpoilProduct(Farmland farmland, bool? isPayByMoney = null)
        {
            FarmlandData farmlandData = farmland.FarmlandData;
            Warehouse warehouse = farmland.GetWarehouse();

            int spoilCount = warehouse.SpoilCount;
            decimal firstProductPrice = GameCalculator.CalcProductDefaultPrice(farmlandData, farmland.CurrentLevel);
            decimal moneyFee = GameCalculator.CalcDiscardSpoilProductMoneyFee(firstProductPrice, spoilCount);
            int gemFee = GameCalculator.CalcDiscardSpoilProductGemFee(moneyFee);

            if (isPayByMoney != null)
            {
                if (isPayByMoney.Value)
                {
                    if (readyMoney.Value < moneyFee)
                    {
                        return false;
                    }
                }
                else
                {
                    if (cashGem.Value < gemFee)
                    {
                        return false;
                    }
                }
            }

            int spoilTimeSpanDay = GameCalculator.CalcProductExpirationDay(farmlandData, farmland.CurrentLevel);
            if (!warehouse.ReviveSpoilProduct(spoilTimeSpanDay))
            {
                return false;
            }

            if (isPayByMoney != null)
            {
                if (isPayByMoney.Value)
                {
                    DecReadyMoney(moneyFee, false, MoneyChangeReason.ReviveSpoilProduct);
                }
                else
                {
                    DecGem(gemFee, false, MoneyChangeReason.ReviveSpoilProduct);
                }
            }

            Save();

            return true;
        }

        /// <summary>
        /// すべての畑の倉庫を空にする
        /// </summary>
        public void ClearAllWarehouse()
        {
            foreach (var kv in farmlandList)
            {
                kv.Value.GetWarehouse().Clear();
            }
        }

        #endregion

        #region Customer
        public AdCustomer GetAdCustomer()
        {
            return adCustomer;
        }

        public EventCustomer GetEventCustomer()
        {
            return eventCustomer;
        }

        public RefundCustomer GetRefundCustomer()
        {
            return refundCustomer;
        }

        public void SetCustomerDisappearTime()
        {
            customerDisappearTime = DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// 顧客出現可能か取得する
        /// </summary>
        public bool IsPossibleGlobalCustomerAppear()
        {
            TimeSpan elapsed = new TimeSpan(DateTime.UtcNow.Ticks - customerDisappearTime);
            return elapsed.TotalSeconds >= GameConst.Data.GlobalCustomerAppearMinSecond;
        }

        /// <summary>
        /// 払い戻し額取得
        /// </summary>
        public decimal GetRefundMoney()
        {
            return refundCustomer.Money;
        }

        public bool IsAppearGlobalTypeCustomer()
        {
            return adCustomer.IsAppear || eventCustomer.IsAppear || refundCustomer.IsAppear;
        }

        public void PlayCustomerSound(string name, int count)
        {
            G.SoundManager.Play(string.Format("{0}_{1:00}", name, UnityEngine.Random.Range(0, count) + 1));
        }

        #endregion

        #region SpeedUp
        public Buff GetBuff()
        {
            return buff;
        }

        /// <summary>
        /// 副効果付与
        /// </summary>
        public void AttachBuff(int buffId)
        {
            BuffData buffData = BuffData.Table.Get(buffId);
            if (buffData == null)
            {
                return;
            }

            buff = new Buff {DataId = buffId, IsActive = true, ElapsedTime = 0};
            SetBuffSound(true, buff.IsDebuff);

            G.GameEventSystem.TriggerEvent(new GeBuffChanged
            {
                IsAttached = true
            });
            G.ActLogManager.AttachBuff(buffId);
        }

        /// <summary>
        /// 副効果去伴
        /// </summary>
        public void DetachBuff()
        {
            int id = buff.DataId;
            
            SetBuffSound(false, buff.IsDebuff);

            buff.DataId = 0;
            buff.IsActive = false;
            buff.ElapsedTime = 0;
            buff.BonusTime = 0;

            G.GameEventSystem.TriggerEvent(new GeBuffChanged
            {
                IsAttached = false
            });
            G.ActLogManager.DetachBuff(id);
        }

        public void SetBuffSound(bool isPlay, bool isDebuff)
        {
            if (isPlay)
            {
                G.SoundManager.Play(isDebuff ? "debuff" : "buff", true);
            }
            else
            {
                G.SoundManager.Stop(buff.IsDebuff ? "debuff" : "buff");
            }
        }

        public void AutoElapseBuffTimer()
        {
            if (buff == null || !buff.IsActive)
            {
                return;
            }
            
            buff.ElapsedTime += GameCalculator.CalcAutoElapsedBuffTime(buff.Duration);
        }

        /// <summary>
        /// バフのボーナスタイムを設定する
        /// </summary>
        public void SetBuffBonusTime(float time)
        {
            if (buff == null || !buff.IsActive)
            {
                return;
            }
            
            buff.BonusTime = time;
        }

        /// <summary>
        /// バフ状態の常連が出てこないようにするバフを持っているか
        /// </summary>
        public bool HasBadEventGuardBuff()
        {
            if (buff != null && buff.IsActive && buff.Data.Type == BuffType.BadEventGuard)
            {
                return true;
            }
            return false;
        }

        #endregion
        
        #region Jackpot
        
        public Buff GetJackpotBuff()
        {
            return jackpotBuff;
        }

        public void AttachJackpotBuff(int buffId)
        {
            Buff buff = GetBuff();
            if (buff.IsActive && buff.IsDebuff && 
                buff.Data.Type == BuffType.ProductSpeed && buff.Data.F0 == 0)
            {
                // 売却額を 0% にしてるときはジャックポット付与しない
                return;
            }
            
            BuffData buffData = BuffData.Table.Get(buffId);
            if (buffData == null)
            {
                return;
            }
            
            jackpotBuff = new Buff {DataId = buffData.Id, IsActive = true, ElapsedTime = 0};

            G.GameEventSystem.TriggerEvent(new GeJackpotBuffChanged
            {
                IsAttached = true
            });
            G.ActLogManager.AttachJackpotBuff(buffId);
        }
        
        public void DetachJackpotBuff()
        {
            int id = jackpotBuff.DataId;

            jackpotBuff.DataId = 0;
            jackpotBuff.IsActive = false;
            jackpotBuff.ElapsedTime = 0;

            isJackpotOrReserved = false;

            G.GameEventSystem.TriggerEvent(new GeJackpotBuffChanged
            {
                IsAttached = false
            });
            G.ActLogManager.DetachJackpotBuff(id);
            
            this.TryShowWriteReviewDialog();
        }

        //タップしたら何秒加速するか
       public float GetTappingReduceTime()
       {
            float tapMagnification = 1f;

            Buff jackpotBuff = GetJackpotBuff();

            if (jackpotBuff.IsActive)
            {
                if (jackpotBuff.Data.Type == BuffType.Tap)
                {
                    tapMagnification = jackpotBuff.Data.F0;
                }
            }

            return GameConst.Data.TappingReduceSecond * G.MainContext.TappingMagnification * tapMagnification;
        }

        #endregion

        #region Achievement

        /// <summary>
        /// アチーブメント達成状況で使用される値を取得する
        /// </summary>
        public decimal GetAchievementValue(AchievementType type)
        {
            if (achievementValueTable.ContainsKey(type))
            {
                return achievementValueTable[type];
            }

            return new decimal(0);
        }

        /// <summary>
        /// 現在値より大きいときだけアチーブメントの値を更新する
        /// </summary>
        public void SetAchievementGreaterValue(AchievementType type, decimal value)
        {
            decimal prevValue = GetAchievementValue(type);
            if(prevValue < value)
            {
                IncAchievementValue(type, value - prevValue);
            }
        }

        /// <summary>
        /// アチーブメント達成状況で使用される値をインクリメントする
        /// </summary>
        public void IncAchievementValue(AchievementType type)
        {
            IncAchievementValue(type, new decimal(1));
        }

        public void IncAchievementValue(AchievementType type, decimal value)
        {
            if (type == AchievementType.None)
            {
                return;
            }

            if (achievementValueTable.ContainsKey(type))
            {
                achievementValueTable[type] += value;
            }
            else
            {
                achievementValueTable[type] = value;
            }

            switch (type)
            {
                case AchievementType.Tap:
                    G.MainContext.UpdateUnlockEmptyFarmlandCount();
                    break;

                //  Jackポット常連アチーブメント
                case AchievementType.Jackpot:
                    G.MainContext.CheckUnlockNewFarmland();
                    break;
            }

            G.SocialManager.TryUpdateAchievement(type, achievementValueTable[type]);
        }

        /// <summary>
        /// クリア済みのアチーブメントIDを追加する
        /// </summary>
        public void AddCompleteAchievementId(int id)
        {
            if (IsCompleteAchievementId(id))
            {
                return;
            }

            completeAchievementiIdList.Add(id);
        }

        /// <summary>
        /// クリア済みのアチーブメントか
        /// </summary>
        public bool IsCompleteAchievementId(int id)
        {
            return completeAchievementiIdList.Contains(id);
        }

        #endregion

        #region FunctionalItem

        /// <summary>
        /// 機能アイテムを使用する
        /// </summary>
        public bool UseFunctionalItem(ItemData itemData)
        {
            if (itemData.GemPrice > 0)
            {
                if (!DecGem(itemData.GemPrice, false, MoneyChangeReason.FunctionalItem))
                {
                    return false;
                }
            }
            else
            {
                if (!DecReadyMoney(itemData.MoneyPrice, false, MoneyChangeReason.FunctionalItem))
                {
                    return false;
                }
            }

            if (itemData.IsDisposable)
            {
                G.MainContext.AddUsedTag(G.MainContext.GetPurchasedDisposableItemTag(itemData.Id));
            }

            int farmlandFuncCount = 0;
            switch (itemData.Type)
            {
                case ItemType.Gem:
                    IncGem(itemData.Param, false, MoneyChangeReason.FunctionalItem);
                    break;

                case ItemType.Money:
                    IncReadyMoneyAndMyAsset(itemData.Param, false, MoneyChangeReason.FunctionalItem);
                    break;

                case ItemType.ExpirationDay:
                    ExtendAllSpoilTime(itemData.Param);
                    break;

                case ItemType.Buff:
                    AttachBuff(itemData.Param);
                    break;

                case ItemType.Farmland:
                    purchaseEmptyFarmlandCount += itemData.Param;
                    string reason = string.Format("#sb(Item{0})", itemData.Id % 1000000);

                    GeEmptyFarmlandUnlocked evt = new GeEmptyFarmlandUnlocked
                    {
                        Reason = G.StringBag.Translate(reason),
                    };
                    G.GameEventSystem.TriggerEvent(evt);
                    
                    farmlandFuncCount = purchaseEmptyFarmlandCount;
                    bool isGemPurchased = itemData.GemPrice > 0;
                    
                    G.ExternalServiceManager.TrackFarmlandOpenByItemEventToAppsFlyerAndTapjoy(isGemPurchased);
                    break;

                default:
                    logger.ErrorFormat("FunctionalItem id invalid ({0})", itemData.Id);
                    return false;
            }

            G.ActLogManager.FunctionalItem(itemData.Id, farmlandFuncCount);
            
            Save();
            return true;
        }

        public bool IsExistUsedTag(string key)
        {
            return usedTagList.Exists(s => s == key);
        }

        /// <summary>
        /// 何度も通知したくないので使用済みにするタグリスト
        /// </summary>
        public void AddUsedTag(string key)
        {
            if (usedTagList.Exists(s => s == key))
            {
                return;
            }

            usedTagList.Add(key);
        }

        #endregion

        /// <summary>
        /// 課金広告の Broad Join 利用可能状態か?
        /// </summary>
        public bool IsNoAdChanceAvailable()
        {
            return G.IapManager.IsInitialized && noAdChanceAvailableTime < DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// 課金広告の Broad Join を使ったので一定時間経過しなければ使えないようにする
        /// </summary>
        public void SetNoAdChanceAvailableTime()
        {
            noAdChanceAvailableTime = (DateTime.UtcNow + new TimeSpan(GameConst.Data.NoAdChanceResetTimeHour, 0, 0)).Ticks;
        }

        /// <summary>
        /// 新規畑の解放 NEW 表示を保証するためのキー
        /// </summary>
        public string GetNewFarmlandUnlockConfirmedTag(int farmlandId)
        {
            return string.Format("NFU{0}", farmlandId);
        }

        /// <summary>
        /// 使い捨てアイテムの購入済みを保存するためのキー
        /// </summary>
        public string GetPurchasedDisposableItemTag(int itemId)
        {
            return string.Format("PDI{0}", itemId);
        }

        public void SetLanguage(Language language, bool isSave = false, bool isNotify = false)
        {
            Language = language;
            if (isSave)
            {
                if (!G.LocalStorage.SaveText(LanguageFileFullName, Language.ToString()))
                {
                    logger.ErrorFormat("LanguageFile Save Failed ({0})", Language.ToString());
                }
            }

            if (isNotify)
            {
                G.GameEventSystem.TriggerEvent(new GeLanguageChanged());
            }
        }
        
        public void IncAdShownCount(PlacementType type)
        {
            int adShownCount;
            
            if (type == PlacementType.FreeGem)
            {
                TotalAdFreeGem++;
                adShownCount = TotalAdFreeGem;
            }
            else if (type == PlacementType.Construction)
            {
                TotalAdConstruction++;
                adShownCount = TotalAdConstruction;
            }
            else if (type == PlacementType.DamageBreak)
            {
                TotalAdDamageBreak++;
                adShownCount = TotalAdDamageBreak;
            }
            else if (type == PlacementType.DebuffReduce)
            {
                TotalAdDebuffReduce++;
                adShownCount = TotalAdDebuffReduce;
            }
            else if (type == PlacementType.DebuffContinue)
            {
                TotalAdDebuffContinue++;
                adShownCount = TotalAdDebuffContinue;
            }
            else if (type == PlacementType.LuckyVideo)
            {
                TotalAdLuckyVideo++;
                adShownCount = TotalAdLuckyVideo;
            }
            else if (type == PlacementType.Cleaner)
            {
                TotalAdCleaner++;
                adShownCount = TotalAdCleaner;
            }
            else
            {
                return;
            }
            
            G.ExternalServiceManager.TrackAdEventToAppsFlyer(type, adShownCount);

            int totalAdShowCount = TotalAdFreeGem + TotalAdConstruction + TotalAdDamageBreak + TotalAdDebuffReduce +
                                   TotalAdDebuffContinue + TotalAdLuckyVideo + TotalAdCleaner;
            G.ExternalServiceManager.TrackAdEventToTapjoy(totalAdShowCount);
        }

        public void IncTotalSnsShare()
        {
            TotalSnsShare++;
            
            G.ExternalServiceManager.TrackSnsShareEventToAppsFlyerAndTapjoy(TotalSnsShare);
        }

        public void IncTutorialIndex()
        {
            TutorialIndex++;

            if (!IsTutorial)
            {
                G.ExternalServiceManager.TrackEventToAppsFlyer("af_tutorial_completion");
                G.ExternalServiceManager.TrackEventToTapjoy("af_tutorial_completion", "af_tutorial_completion", 0);
            }
        }

        public void DecTutorialIndex()
        {
            TutorialIndex--;
        }

        public bool IsFirstRunAfterInstall()
        {
            return !G.LocalStorage.ExistFile(SaveFileFullName);
        }

        public enum InitializeReason
        {
            Install = 0,
            Reset   = 1,
        }

        public void Initialize(InitializeReason reason)
        {
            SaveData restoreDate = null;
            string restoreFarmland = string.Empty;
            if (reason == InitializeReason.Reset)
            {
                restoreDate = new SaveData
                {
                    MyAsset = myAsset.Value,
                    ReadyMoney = readyMoney.Value,
                    CashGem = cashGem.Value,
                    UnlockEmptyFarmlandCount = unlockEmptyFarmlandCount,
                    PurchaseEmptyFarmlandCount = purchaseEmptyFarmlandCount,
                    IsConnectFacebook = IsConnectFacebook,
                    FacebookUserId = FacebookUserId,
                    GPGSUserIdHash = GPGSUserIdHash,
                };
                restoreFarmland = string.Join("|",
                farmlandList.ToList().ConvertAll(kv => kv.Value.FarmlandData.Id.ToString()).ToArray());

                if (G.Ac.AvailableInternet())
                {
                    FacebookHelper.TryDisconnect(null);
                }
            }

            G.GameEventSystem.TriggerEvent(new GeGameReset());
            IfNewFarmlandDialog.LastScrollPos = 0;
            IfShopDialog.LastScrollPos = 0;

            unlockEmptyFarmlandCount = 1;
            purchaseEmptyFarmlandCount = 0;

            IsJackpotOrReserved = false;

            TutorialIndex = 0;
            CurrentFarmland = null;
            
            SaveData saveData = new SaveData
            {
                MyAsset = GameConst.Data.SeedMoney,
                ReadyMoney = GameConst.Data.SeedMoney,
                CashGem = GameConst.Data.SeedGem,
                UnlockEmptyFarmlandCount = unlockEmptyFarmlandCount,
                PurchaseEmptyFarmlandCount = purchaseEmptyFarmlandCount,
                Rank = 0,
                IsMute = false,
                IsAssetShareRewarded = false,
            };

            string saveDataText = SaveData.ToXorEncrypt(saveData);
            if (saveDataText == null)
            {
                return;
            }

            if (!G.LocalStorage.SaveText(SaveFileFullName, saveDataText))
            {
                logger.Fatal("Failed Initialize Game Save");
                return;
            }
            
            Load();

            G.ExternalServiceManager.SetCohortAll(myAsset.Value, TotalFreeGem, farmlandList.Count, TotalGemUse);
            
            bool isEmulator = false;
#if UNITY_ANDROID && !UNITY_EDITOR
            using (AndroidJavaClass jc = new AndroidJavaClass("com.mogloogames.appsolidwrapper.SmUnityPlayerActivity"))
            {
                if (jc != null)
                {
                    isEmulator = jc.CallStatic<bool>("IsEmulator");
                }
            }
#endif

            if (reason == InitializeReason.Install)
            {
                G.ActLogManager.GameInitialize((int) reason, isEmulator, string.Format("{0}, {1}, {2}, {3}", SystemInfo.operatingSystem, 
                    SystemInfo.deviceModel, SystemInfo.deviceName, SystemInfo.deviceType));
            }
            else if (reason == InitializeReason.Reset)
            {
                G.ExternalServiceManager.TrackAssetEventToAppsFlyerAndTapjoy(0, G.MainContext.GetMyAsset());
                G.ExternalServiceManager.SetCohortAsset(0, G.MainContext.GetMyAsset());
                G.ExternalServiceManager.SetCohortFarmland(G.MainContext.GetFarmlandCount());
                
                G.ActLogManager.GameInitialize((int) reason, isEmulator,
                    string.Format("{0},{1},{2},{3},{4},{5},{6},{7}", restoreDate.MyAsset, restoreDate.ReadyMoney,
                    restoreDate.CashGem, restoreFarmland, restoreDate.UnlockEmptyFarmlandCount, restoreDate.PurchaseEmptyFarmlandCount,
                    restoreDate.FacebookUserId, restoreDate.GPGSUserIdHash));
            }
        }

        /// <summary>
        /// セーブファイルを復旧を試みる
        /// </summary>
        public bool SaveFileRestore()
        {
            bool result = G.LocalStorage.RestoreZeroFile(SaveFileName, SaveFileExtension);
            if (!result)
            {
                logger.Fatal("Failed Restore Save File");
            }

            return result;
        }

        public void DeleteOldSaveFile()
        {
            G.LocalStorage.DeleteOldBackupFile(string.Format("{0}_", SaveFileName), SaveFileExtension, SaveFileBackupCount);
        }

        public bool Save()
        {
            if (G.IsForcedQuit)
            {
                return false;
            }

            if (!isLoaded || isLoading)
            {
                logger.Debug("Game Save Failed Not Loaded Yet");
                return false;
            }

            string snuid = ExternalServiceManager.GetSnuid();
            if (!string.IsNullOrEmpty(snuid))
            {
                if (SnuidHistory == null)
                {
                    SnuidHistory = new List<string>();
                }

                if (SnuidHistory.Count == 0 || SnuidHistory.Last() != snuid)
                {
                    SnuidHistory.Add(snuid);
                }
            }

            var saveData = ToSaveData();
            string saveDataText = SaveData.ToXorEncrypt(saveData);
            if (saveDataText == null)
            { 
                return false;
            }

            if (!G.LocalStorage.SaveText(SaveFileFullName, saveDataText))
            {
                logger.Fatal("Game Save Failed");
                return false;
            }

            G.LocalStorage.CopyFile(SaveFileFullName, string.Format("{0}_{1}.{2}", SaveFileName, DateTime.UtcNow.ToString("yyyyMMddHHmmss"), SaveFileExtension));
            saveCount++;
            if (saveCount > SaveFileBackupMaxCount)
            {
                saveCount = 0;
                DeleteOldSaveFile();
            }

            Debug.Log("Game Save Succeed!");
            G.ActLogManager.GameDataSave(false, 0);

            return true;
        }

        public bool CloudSave()
        {
            if (!isLoaded || isLoading)
            {
                logger.Debug("CloudSave Failed Not Loaded Yet");
                return false;
            }

            string snuid = ExternalServiceManager.GetSnuid();
            if (!string.IsNullOrEmpty(snuid))
            {
                if (SnuidHistory == null)
                {
                    SnuidHistory = new List<string>();
                }

                if (SnuidHistory.Count == 0 || SnuidHistory.Last() != snuid)
                {
                    SnuidHistory.Add(snuid);
                }
            }

            var saveData = ToSaveData();
            string saveDataText = SaveData.ToXorEncrypt(saveData);
            if (saveDataText == null)
            {
                return false;
            }

            bool isHide = false;

            G.SocialManager.TryConnectAndAction(() =>
            {
                UiDialogHandle handle = G.UiManager.ShowModalPrefabByName("WaitDialog");
                if (handle == null)
                {
                    return;
                }
                handle.Hidden = (dlg, resultValue) => { isHide = true; };
                IfWaitDialog waitDialog = handle.Dialog as IfWaitDialog;
                waitDialog.ShowPopup("#sb(SaveStart)");

                G.SocialManager.TrySave(SaveFileName, Encoding.ASCII.GetBytes(saveDataText), (isSuccess, error) =>
                {
                    string message = isSuccess ? "#sb(SaveSuccess)" : "#sb(SaveFail)";
                    G.ActLogManager.GameDataSave(true, (byte)error);

                    if (isHide)
                    {
                        handle = G.UiManager.ShowModalPrefabByName("WaitDialog");
                        if (handle == null)
                        {
                            return;
                        }

                        waitDialog = handle.Dialog as IfWaitDialog;
                        waitDialog.ShowPopup(message);
                        waitDialog.Hide();
                    }
                    else
                    {
                        waitDialog.SetMessage(message);
                        waitDialog.Hide();
                    }
                });
            });

            return true;
        }
        
        public SaveData ToSaveData()
        {
            SaveData saveData = new SaveData();

            saveData.Version = SaveDataVersion;
            saveData.SaveTime = DateTime.UtcNow.Ticks;

            saveData.CashGem = cashGem.Value;
            saveData.MyAsset = myAsset.Value;
            saveData.ReadyMoney = readyMoney.Value;

            saveData.FreeGemAdWatchTime = freeGemAdWatchTime;
            if (buff.IsActive)
            {
                saveData.BuffSaveData = buff.ToSaveData();
            }
            
            if (jackpotBuff.IsActive)
            {
                saveData.JackpotBuffSaveData = jackpotBuff.ToSaveData();
            }

            saveData.UnlockEmptyFarmlandCount = unlockEmptyFarmlandCount;
            saveData.PurchaseEmptyFarmlandCount = purchaseEmptyFarmlandCount;

            saveData.LastFarmlandPage = LastFarmlandPage;
            saveData.FarmlandList = new List<FarmlandSaveData>();
            foreach (var kv in farmlandList)
            {
                saveData.FarmlandList.Add(kv.Value.ToSaveData());
            }
            saveData.AdCustomerSaveData = adCustomer.ToSaveData();
            saveData.RefundCustomerSaveData = refundCustomer.ToSaveData();
            saveData.EventCustomerSaveData = eventCustomer.ToSaveData();
            saveData.CustomerDisappearTime = customerDisappearTime;

            saveData.AchievementValueTable = achievementValueTable;
            saveData.CompleteAchievementiIdList = completeAchievementiIdList;
            saveData.LeaguePromotionRewardStateTable = leaguePromotionRewardStateTable;
            
            saveData.NoAdChanceAvailableTime = noAdChanceAvailableTime;

            saveData.CountryCode = CountryCode;
            saveData.UsedTagList = usedTagList;

            saveData.Rank = Rank;
            saveData.RankRewardGiveTime = RankRewardGiveTime;
            saveData.GlobalRank = GlobalRank;

            saveData.RankingButtonUpdateIconShowTime = RankingButtonUpdateIconShowTime;
            saveData.ReviewPageShowTime = ReviewPageShowTime;
            saveData.ReviewPageShowMyAssetDigit = ReviewPageShowMyAssetDigit;

            saveData.IsMute = IsMute;
            saveData.IsConnectFacebook = IsConnectFacebook;
            saveData.FacebookUserId = FacebookUserId;
            saveData.GPGSUserIdHash = GPGSUserIdHash;
            saveData.SnuidHistory = SnuidHistory;
            saveData.IsAssetShareRewarded = IsAssetShareRewarded;

            saveData.TutorialIndex = TutorialIndex;

            saveData.TotalFreeGem = TotalFreeGem;
            saveData.TotalGemUse = TotalGemUse;
            saveData.TotalAdFreeGem = TotalAdFreeGem;
            saveData.TotalAdConstruction = TotalAdConstruction;
            saveData.TotalAdDamageBreak = TotalAdDamageBreak;
            saveData.TotalAdDebuffReduce = TotalAdDebuffReduce;
            saveData.TotalAdDebuffContinue = TotalAdDebuffContinue;
            saveData.TotalAdLuckyVideo = TotalAdLuckyVideo;
            saveData.TotalAdCleaner = TotalAdCleaner;
            saveData.MaxFarmlandCount = MaxFarmlandCount;
            saveData.MaxFarmlandLevel = MaxFarmlandLevel;
            saveData.TotalSnsShare = TotalSnsShare;
            saveData.TotalFarmlandSellCount = TotalFarmlandSellCount;

            return saveData;
        }
        
        public bool Load(bool isFarmlandUiRemake = true)
        {
            G.ActLogManager.GameDataLoad(false, false, 0);

            SaveData saveData = null;
            for (int i = 0; i < SaveFileBackupCount; ++i)
            {
                string saveDataText = G.LocalStorage.LoadText(SaveFileFullName);
                if (!string.IsNullOrEmpty(saveDataText))
                {
                    saveData = SaveData.FromXorEncrypt(saveDataText);
                }

                if (saveData != null)
                {
                    break;
                }

                if (!G.LocalStorage.ReplaceFromLastBackupFile(SaveFileName, SaveFileExtension, i))
                {
                    break;
                }
            }

            if (saveData == null)
            {
                logger.FatalFormat("Game Load Failed {0} {1}", G.LocalStorage.ExistFile(SaveFileFullName), Environment.StackTrace);
                return false;
            }

            FromSaveData(saveData, isFarmlandUiRemake);

            Debug.Log("Game Load Succeed!");
            G.ActLogManager.GameDataLoad(true, false, 0);
            return true;
        }

        public void CloudLoad()
        {
            bool isHide = false;

            G.SocialManager.TryConnectAndAction(() =>
            {
                UiDialogHandle handle = G.UiManager.ShowModalPrefabByName("WaitDialog");
                if (handle == null)
                {
                    return;
                }
                handle.Hidden = (dlg, resultValue) => { isHide = true; };
                IfWaitDialog waitDialog = handle.Dialog as IfWaitDialog;
                waitDialog.ShowPopup("#sb(LoadStart)");

                G.ActLogManager.GameDataLoad(false, true, 0);
                
                G.SocialManager.TryLoad(SaveFileName, (data, error) =>
                {
                    Action<bool> closeWaitDialog = (isSuccess) =>
                    {
                        G.ActLogManager.GameDataLoad(true, true, (byte)error);

                        string message = string.Empty;
                        switch (error)
                        {
                            case SocialCloudDocError.T.None:
                                message = "#sb(LoadSuccess)";
                                break;
                            case SocialCloudDocError.T.DocumentNotFound:
                                message = "#sb(DocumentNotFound)";
                                break;
                            default:
                                message = "#sb(LoadFail)";
                                break;
                        }

                        if (isHide)
                        {
                            handle = G.UiManager.ShowModalPrefabByName("WaitDialog");
                            if (handle == null)
                            {
                                return;
                            }

                            waitDialog = handle.Dialog as IfWaitDialog;
                            waitDialog.ShowPopup(message);
                            waitDialog.Hide();
                        }
                        else
                        {
                            waitDialog.SetMessage(message);
                            waitDialog.Hide();
                        }
                    };

                    if (data == null)
                    {
                        closeWaitDialog(false);
                        return;
                    }

                    SaveData saveData = SaveData.FromXorEncrypt(Encoding.ASCII.GetString(data));
                    if (saveData == null)
                    {
                        closeWaitDialog(false);
                        return;
                    }

                    FromSaveData(saveData, true);

                    if (FacebookHelper.IsNotMatchFacebookId)
                    {
                        FacebookHelper.TryDisconnect(null);
                    }

                    closeWaitDialog(true);
                });
            });
        }

        private void SaveDataMigration(SaveData saveData)
        {
            if (saveData.Version >= SaveDataVersion)
            {
                return;
            }
            
            if (saveData.Version == 1)
            {
                SaveDataMigrationV1ToV2(saveData);
            }
            if (saveData.Version == 2)
            {
                SaveDataMigrationV2ToV3(saveData);
            }
        }

        private void SaveDataMigrationV1ToV2(SaveData saveData)
        {
            if (TutorialIndex >= 8)
            {
                if (TutorialIndex < 16)
                {
                    TutorialIndex += 4;
                }
                else
                {
                    TutorialIndex = IfTutorial.TutorialMaxStep;
                }
            }
            saveData.Version = 2;
        }

        private void SaveDataMigrationV2ToV3(SaveData saveData)
        {
            foreach (KeyValuePair<int, Farmland> farmland in farmlandList)
            {
                farmland.Value.GetWarehouse().ResetSpoilTimeLessThan(36500);
            }

            saveData.Version = 3;
        }

        public void FromSaveData(SaveData saveData, bool isFarmlandUiRemake)
        {
            isLoading = true;
            G.GameEventSystem.TriggerEvent(new GeGameDataLoadStart {IsFarmlandUiRemake = isFarmlandUiRemake});

            DateTime saveDateTime = new DateTime(saveData.SaveTime);

            cashGem = new MoneyBox(saveData.CashGem);
            myAsset = new MoneyBox(saveData.MyAsset);
            readyMoney = new MoneyBox(saveData.ReadyMoney);

            freeGemAdWatchTime = saveData.FreeGemAdWatchTime;
            if (saveData.BuffSaveData != null)
            {
                buff.FromSaveData(saveData.BuffSaveData);
                buff.IsActive = true;
            }
            else if (buff.IsActive)
            {
                DetachBuff();
            }

            if (saveData.JackpotBuffSaveData != null)
            {
                jackpotBuff.FromSaveData(saveData.JackpotBuffSaveData);
                jackpotBuff.IsActive = true;
            }
            else if (jackpotBuff.IsActive)
            {
                DetachJackpotBuff();
            }

            unlockEmptyFarmlandCount = saveData.UnlockEmptyFarmlandCount;
            purchaseEmptyFarmlandCount = saveData.PurchaseEmptyFarmlandCount;

            LastFarmlandPage = saveData.LastFarmlandPage;

            farmlandList = new Dictionary<int, Farmland>();
            farmlandGroupList = new Dictionary<int, List<Farmland>>();
            if (saveData.FarmlandList != null)
            {
                foreach (FarmlandSaveData data in saveData.FarmlandList)
                {
                    Farmland farmland = new Farmland(FarmlandData.Table.Get(data.DataId));
                    farmland.FromSaveData(data);
                    AddFarmlandList(farmland);
                }
            }

            adCustomer = new AdCustomer();
            if (saveData.AdCustomerSaveData != null)
            {
                adCustomer.FromSaveData(saveData.AdCustomerSaveData);
            }
            refundCustomer = new RefundCustomer();
            if (saveData.RefundCustomerSaveData != null)
            {
                refundCustomer.FromSaveData(saveData.RefundCustomerSaveData);
            }
            eventCustomer = new EventCustomer();
            if (saveData.EventCustomerSaveData != null)
            {
                eventCustomer.FromSaveData(saveData.EventCustomerSaveData);
            }
            customerDisappearTime = saveData.CustomerDisappearTime;

            achievementValueTable = new Dictionary<AchievementType, decimal>();
            if (saveData.AchievementValueTable != null)
            {
                achievementValueTable = saveData.AchievementValueTable;
            }

            completeAchievementiIdList = new List<int>();
            if (saveData.CompleteAchievementiIdList != null)
            {
                completeAchievementiIdList = saveData.CompleteAchievementiIdList;
            }

            leaguePromotionRewardStateTable = new Dictionary<League.T, LeaguePromotionRewardState>();
            if (saveData.LeaguePromotionRewardStateTable != null)
            {
                leaguePromotionRewardStateTable = saveData.LeaguePromotionRewardStateTable;
            }

            usedTagList = new List<string>();
            if (saveData.UsedTagList != null)
            {
                usedTagList.AddRange(saveData.UsedTagList);
            }

            noAdChanceAvailableTime = saveData.NoAdChanceAvailableTime;

            if (!string.IsNullOrEmpty(saveData.CountryCode))
            {
                CountryCode = Country.ConvAvailableCountryCode(saveData.CountryCode);
            }

            Rank = saveData.Rank;
            RankRewardGiveTime = saveData.RankRewardGiveTime;
            GlobalRank = saveData.GlobalRank;
            RankingButtonUpdateIconShowTime = saveData.RankingButtonUpdateIconShowTime;
            ReviewPageShowTime = saveData.ReviewPageShowTime;
            ReviewPageShowMyAssetDigit = saveData.ReviewPageShowMyAssetDigit;

            IsMute = saveData.IsMute;
            IsConnectFacebook = saveData.IsConnectFacebook;
            FacebookUserId = saveData.FacebookUserId;
            GPGSUserIdHash = saveData.GPGSUserIdHash;
            SnuidHistory = saveData.SnuidHistory;
            IsAssetShareRewarded = saveData.IsAssetShareRewarded;

            TutorialIndex = saveData.TutorialIndex;

            TotalFreeGem = saveData.TotalFreeGem;
            TotalGemUse = saveData.TotalGemUse;
            TotalAdFreeGem = saveData.TotalAdFreeGem;
            TotalAdConstruction = saveData.TotalAdConstruction;
            TotalAdDamageBreak = saveData.TotalAdDamageBreak;
            TotalAdDebuffReduce = saveData.TotalAdDebuffReduce;
            TotalAdDebuffContinue = saveData.TotalAdDebuffContinue;
            TotalAdLuckyVideo = saveData.TotalAdLuckyVideo;
            TotalAdCleaner = saveData.TotalAdCleaner;
            MaxFarmlandCount = saveData.MaxFarmlandCount;
            MaxFarmlandLevel = saveData.MaxFarmlandLevel;
            TotalSnsShare = saveData.TotalSnsShare;
            TotalFarmlandSellCount = saveData.TotalFarmlandSellCount;

            G.SoundManager.SetVolume(saveData.IsMute ? 0 : 1, 0);

            SaveDataMigration(saveData);
            Restart(saveDateTime);

            isLoading = false;
            isLoaded = true;
            G.GameEventSystem.TriggerEvent(new GeGameDataLoadFinished {IsFarmlandUiRemake = isFarmlandUiRemake});
            G.GameEventSystem.TriggerEvent(new GeLanguageChanged());
        }

        /// <summary>
        /// 前回動作停止時:saveDateTime から現在時刻までの動作を補う
        /// </summary>
        private void Restart(DateTime saveDateTime)
        {
            DateTime now = DateTime.UtcNow;
            Debug.LogFormat("SaveTime={0} NowTime={1}", saveDateTime, now);
            long nowTicks = now.Ticks;
            long saveTicks = saveDateTime.Ticks;

            bool isRemainProductSpeedBuff = false;
            bool isProductSpeedBuffAndSellZero = false;
            bool isRemainTapBuff = false;
            bool isRemainAppearRateBuff = false;
            float tapMagnification = 1f;
            long buffEndTicks = 0;
            if (buff.IsActive)
            {
                if (buff.Data.Type == BuffType.ProductSpeed)
                {
                    isRemainProductSpeedBuff = true;

                    if (buff.Data.F0 == 0)
                    {
                        isProductSpeedBuffAndSellZero = true;
                    }
                }
                else if (buff.Data.Type == BuffType.Tap && buff.Data.F0 == 0)
                {
                    isRemainTapBuff = true;
                }
                else if (buff.Data.Type == BuffType.CustomerAppearRate)
                {
                    isRemainAppearRateBuff = true;
                }

                long saveBuffTime = saveTicks - TimeSpan.FromSeconds(buff.ElapsedTime).Ticks;
                buffEndTicks = saveBuffTime + TimeSpan.FromSeconds(buff.Duration).Ticks;
            }

            if (isRemainTapBuff)
            {
                tapMagnification = 1 + GameConst.Data.TappingReduceSecond * (1.0f / buff.Data.F1);
            }

            List<Farmland> list = GetSortedFarmlandList();
            foreach (Farmland farmland in list)
            {
                FarmlandData farmlandData = farmland.FarmlandData;
                Warehouse warehouse = farmland.GetWarehouse();
                Farmland.WorkData workData = farmland.GetWorkData();
                RegularCustomer rCustomer = farmland.GetRegularCustomer();

                bool isRemainProductSpeedBuffOrg = isRemainProductSpeedBuff;
                bool isProductSpeedBuffAndSellZeroOrg = isProductSpeedBuffAndSellZero;
                bool isRemainTapBuffOrg = isRemainTapBuff;
                bool isRemainAppearRateBuffOrg = isRemainAppearRateBuff;

                // 倉庫に空きがあれば生産を再開する
                if (workData.State == Farmland.WorkState.WarehouseFull && !warehouse.IsFull)
                {
                    workData.ProductTimeSpanSecond = 0;
                    workData.State = Farmland.WorkState.Working;
                }
                
                long elapsedBuildTime = 0;
                if (workData.IsBuildOrUpgradeState)
                {
                    float buildSecondOrg = GameCalculator.CalcFarmlandBuildSecond(farmlandData, farmland.BuildLevel);
                    long buildNumTicks = TimeSpan.FromSeconds(buildSecondOrg).Ticks;
                    long remainBeginNumTicks = TimeSpan.FromSeconds(workData.BuildTimeSpanSecond).Ticks;
                    
                    long deltaTicks = 0;
                    long workEndTicks = 0;

                    if (isRemainTapBuffOrg)
                    {
                        long remainTick = buildNumTicks - remainBeginNumTicks;
                        long workEndTickIfNotRemainJackpot = (long) (saveTicks + remainTick / tapMagnification);
                        if (buffEndTicks > nowTicks)
                        {
                            workEndTicks = workEndTickIfNotRemainJackpot;
                            deltaTicks = (long) ((nowTicks - saveTicks) * tapMagnification);
                        }
                        else
                        {
                            long toBuffendTick = buffEndTicks - saveTicks;
                            long neededTick = (long) (remainTick / tapMagnification);

                            if (neededTick < toBuffendTick)
                            {
                                workEndTicks = workEndTickIfNotRemainJackpot;
                            }
                            else
                            {
                                isRemainTapBuffOrg = false;
                                long notmalSpeedWorkTime = (long) ((neededTick - toBuffendTick) * tapMagnification);
                                workEndTicks =
                                    saveTicks + toBuffendTick + notmalSpeedWorkTime;
                                long jackpotWorkTime = nowTicks - saveTicks;
                                deltaTicks = (long) (toBuffendTick * tapMagnification + (jackpotWorkTime - toBuffendTick));
                            }
                        }
                    }
                    else
                    {
                        workEndTicks = saveTicks + (buildNumTicks - remainBeginNumTicks);
                        deltaTicks = nowTicks - saveTicks;
                    }
                    
                    if(workEndTicks > nowTicks)
                    {
                        workData.BuildTimeSpanSecond += (float) new TimeSpan(deltaTicks).TotalSeconds;
                    }
                    else
                    {
                        if (workData.State == Farmland.WorkState.Build)
                        {
                            G.MainContext.CompleteBuildFarmland(farmland);
                        }
                        else if (workData.State == Farmland.WorkState.Upgrade)
                        {
                            G.MainContext.CompleteUpgradeFarmland(farmland);
                        }

                        // 建設完了までの経過時間
                        elapsedBuildTime = (workEndTicks) - saveTicks;
                    }
                }

                long elapsedProductTime = 0;
                if (isRemainProductSpeedBuffOrg && isProductSpeedBuffAndSellZeroOrg)
                {
                    if (nowTicks > buffEndTicks)
                    {
                        elapsedProductTime = buffEndTicks - saveTicks;
                        isRemainProductSpeedBuffOrg = false;
                    }
                    else
                    {
                        elapsedProductTime = -1;
                    }
                }

                if (workData.State == Farmland.WorkState.Working && elapsedProductTime >= 0)
                {
                    long beginProductNumTicks = System.TimeSpan.FromSeconds(workData.ProductTimeSpanSecond).Ticks;
                    float productSecondOrg = GameCalculator.CalcProductSecond(farmlandData, farmland.CurrentLevel);
                    long productNumTicksOrg = System.TimeSpan.FromSeconds(productSecondOrg).Ticks;
                    long remainTimespan = productNumTicksOrg - beginProductNumTicks;

                    long offlineNumTicks = saveTicks + elapsedBuildTime + elapsedProductTime;
                    
                    if (buffEndTicks < offlineNumTicks)
                    {
                        isRemainProductSpeedBuffOrg = isRemainTapBuffOrg = false;
                    }
                    
                    if(isRemainProductSpeedBuffOrg || isRemainTapBuffOrg)
                    {
                        float magnification = isRemainProductSpeedBuffOrg ? ProductSpeed : tapMagnification;

                        long calcuratedTips = (long) (remainTimespan / magnification);
                        // バフ終了までの時間
                        long bufferForJumping = buffEndTicks - offlineNumTicks;
                        
                        if(bufferForJumping < calcuratedTips)
                        {
                            float elapsedCalcPerSecond = (float) bufferForJumping / calcuratedTips;

                            long calculatedStoppedTicks = (long) (elapsedCalcPerSecond * calcuratedTips);
                            long calculatedStartedTicks = (long) (remainTimespan * (1f - elapsedCalcPerSecond));

                            remainTimespan = calculatedStoppedTicks + calculatedStartedTicks;

                            if (offlineNumTicks + remainTimespan < nowTicks)
                            {
                                isRemainProductSpeedBuffOrg = isRemainTapBuffOrg = false;
                            }
                        }
                        else
                        {
                            remainTimespan = calcuratedTips;
                        }
                    }

                    if (offlineNumTicks + remainTimespan < nowTicks) // ファーミング完了
                    {
                        int spoilTimeDayOrg = GameCalculator.CalcProductExpirationDay(farmlandData, farmland.CurrentLevel);
                        int amountOrg = GameCalculator.CalcProductAmount(farmlandData, farmland.CurrentLevel);

                        offlineNumTicks += remainTimespan;
                        warehouse.AddProduct(new DateTime(offlineNumTicks), spoilTimeDayOrg, amountOrg);
                        workData.ProductTimeSpanSecond = 0;

                        List<KeyValuePair<int, long>> remainElapseProducted = new List<KeyValuePair<int, long>>();

                        if (isRemainProductSpeedBuffOrg || isRemainTapBuffOrg)
                        {
                            float magnification = isRemainProductSpeedBuffOrg ? ProductSpeed : tapMagnification;
                            long calcuratedTips = (long)((productNumTicksOrg / magnification));

                            if (buffEndTicks < nowTicks)
                            {
                                int maxPossibleBuffedTime = (int) ((float) (buffEndTicks - offlineNumTicks) / calcuratedTips);
                                remainElapseProducted.Add(new KeyValuePair<int, long>(maxPossibleBuffedTime, calcuratedTips));

                                long remainTakenTime = offlineNumTicks + (maxPossibleBuffedTime * calcuratedTips);
                                long remainNoBuffedTime = buffEndTicks - remainTakenTime;
                                
                                float elapsedCalcPerSecond = (float)remainNoBuffedTime / calcuratedTips;
                                
                                long calculatedStoppedTicks = (long) (elapsedCalcPerSecond * calcuratedTips);
                                long calculatedStartedTicks = (long) (productNumTicksOrg * (1f - elapsedCalcPerSecond));

                                calcuratedTips = calculatedStoppedTicks + calculatedStartedTicks;

                                if (remainTakenTime + calcuratedTips < nowTicks)
                                {
                                    isRemainProductSpeedBuffOrg = isRemainTapBuffOrg = false;
                                    
                                    remainElapseProducted.Add(new KeyValuePair<int, long>(1, calcuratedTips));
                                    remainTakenTime += calcuratedTips;

                                    if (remainTakenTime + productNumTicksOrg < nowTicks)
                                    {
                                        maxPossibleBuffedTime = (int) ((float) (nowTicks - remainTakenTime) / productNumTicksOrg);
                                        remainElapseProducted.Add(new KeyValuePair<int, long>(maxPossibleBuffedTime, productNumTicksOrg));
                                    }
                                }
                            }
                            else
                            {
                                int maxPossibleBuffedTime = (int) ((float) (nowTicks - offlineNumTicks) / calcuratedTips);
                                remainElapseProducted.Add(new KeyValuePair<int, long>(maxPossibleBuffedTime,calcuratedTips));
                            }
                        }
                        else
                        {
                            int maxPossibleTakenTime = (int) ((float) (nowTicks - offlineNumTicks) / productNumTicksOrg);
                            remainElapseProducted.Add(new KeyValuePair<int, long>(maxPossibleTakenTime, productNumTicksOrg));
                        }

                        foreach (var pair in remainElapseProducted)
                        {
                            for (int i = 1; i <= pair.Key; ++i)
                            {
                                offlineNumTicks += pair.Value;
                            
                                warehouse.AddProduct(new DateTime(offlineNumTicks), spoilTimeDayOrg, amountOrg);
                                if (warehouse.IsFull)
                                {
                                    offlineNumTicks += pair.Value * (pair.Key - i);
                                
                                    break;
                                }
                            }
                        }
                    }

                    // 残り時間をさっきの生成時間からまた計算する
                    long remainProductedTicks = nowTicks - offlineNumTicks;
                    if (isRemainProductSpeedBuffOrg || isRemainTapBuffOrg)
                    {
                        float magnification = isRemainProductSpeedBuffOrg ? ProductSpeed : tapMagnification;

                        long bufferForJumping = buffEndTicks - offlineNumTicks;
                        if (bufferForJumping < remainProductedTicks)
                        {
                            isRemainProductSpeedBuffOrg = isRemainTapBuffOrg = false;
                            
                            float elapsedCalcPerSecond = (float) bufferForJumping / remainProductedTicks;

                            long calculatedStoppedTicks = (long)(elapsedCalcPerSecond * remainProductedTicks * magnification);
                            long calculatedStartedTicks = (long) (remainProductedTicks * (1 - elapsedCalcPerSecond));

                            remainProductedTicks = calculatedStoppedTicks + calculatedStartedTicks;
                        }
                        else
                        {
                            remainProductedTicks = (long) (remainProductedTicks * magnification);
                        }
                    }
                    workData.ProductTimeSpanSecond += (float) new TimeSpan(remainProductedTicks).TotalSeconds;
                    
                    if (warehouse.IsFull)
                    {
                        workData.State = Farmland.WorkState.WarehouseFull;
                    }
                }

                int fixedCustomerWarehouseCount = warehouse.CurrentCount;
                int fixedCustomerWarehouseSpoilCount = warehouse.SpoilCount;

                if (fixedCustomerWarehouseSpoilCount == 0 && nowTicks - saveTicks > 0)
                {
                    long rCustomerWaitNumtick = TimeSpan.FromSeconds(rCustomer.DisappearWaitTimeSpanSecond).Ticks;
                    long rCustomerWaitNumtick2 = TimeSpan.FromSeconds(rCustomer.AppearWaitTimeSpanSecond).Ticks;
                    long rCustomerWaitNumtickMax = TimeSpan.FromSeconds(farmland.CustomerAppearPeriodSecond).Ticks;
                    long rCustomerWaitNumtick2Max = TimeSpan.FromSeconds(farmland.CustomerAppearIntervalSecond).Ticks;
                    
                    bool isRegularCustomerAppear = rCustomer.IsAppear;

                    // お客さんが既にいる状態か、次のお客さんが準備状態か分岐して処理を作る
                    long offlineNumTicks = saveTicks;

                    long offlineWaitTicks = 0;
                    if (isRegularCustomerAppear)
                    {
                        long elapseBeginWorkTicks = rCustomerWaitNumtickMax - rCustomerWaitNumtick;
                        offlineWaitTicks = elapseBeginWorkTicks;
                    }
                    else
                    {
                        long reserveBeginWorkTicks = rCustomerWaitNumtick2Max - rCustomerWaitNumtick2;

                        if (isRemainAppearRateBuffOrg)
                        {
                            long offsetArrivalToOthersTiming = (long) (reserveBeginWorkTicks / RegularCustomerAppearRate);
                            long bufferForJumping = buffEndTicks - offlineNumTicks;

                            if (bufferForJumping < offsetArrivalToOthersTiming)
                            {
                                isRemainAppearRateBuffOrg = false;
                                float elapsedCalcPerSecond = (float) bufferForJumping / offsetArrivalToOthersTiming;

                                long calculatedStoppedTicks = (long) (elapsedCalcPerSecond * offsetArrivalToOthersTiming);
                                long calculatedStartedTicks =
                                    (long) (offsetArrivalToOthersTiming * (1.0f - elapsedCalcPerSecond));

                                reserveBeginWorkTicks = calculatedStoppedTicks + calculatedStartedTicks;
                            }
                            else
                            {
                                reserveBeginWorkTicks = offsetArrivalToOthersTiming;
                            }
                        }

                        offlineWaitTicks = reserveBeginWorkTicks;
                    }

                    // タイマーは着々と進んでた前提のデータ置き換え
                    if (offlineNumTicks + offlineWaitTicks < nowTicks)
                    {
                        offlineNumTicks += offlineWaitTicks;
                        isRegularCustomerAppear = !isRegularCustomerAppear;
                        rCustomer.AppearWaitTimeSpanSecond = 0;
                        rCustomer.DisappearWaitTimeSpanSecond = 0;

                        while (true)
                        {
                            long stayedDiffTimeTicks = offlineNumTicks;
                            if (isRegularCustomerAppear)
                            {
                                stayedDiffTimeTicks += rCustomerWaitNumtickMax;
                            }
                            else
                            {
                                if (isRemainAppearRateBuffOrg)
                                {
                                    long calcuratedTips = (long) (rCustomerWaitNumtick2Max / RegularCustomerAppearRate);
                                    long bufferForJumping = buffEndTicks - offlineNumTicks;
                                    
                                    if (bufferForJumping < calcuratedTips)
                                    {
                                        float elapsedCalcPerSecond = (float) bufferForJumping / calcuratedTips;

                                        long calculatedStoppedTicks = (long) (elapsedCalcPerSecond * calcuratedTips);
                                        long calculatedStartedTicks =
                                            (long) (rCustomerWaitNumtick2Max * (1.0f - elapsedCalcPerSecond));

                                        calcuratedTips = calculatedStoppedTicks + calculatedStartedTicks;

                                        if (stayedDiffTimeTicks + calcuratedTips < nowTicks)
                                        {
                                            isRemainAppearRateBuffOrg = false;
                                        }
                                    }

                                    stayedDiffTimeTicks += calcuratedTips;
                                }
                                else
                                {
                                    stayedDiffTimeTicks += rCustomerWaitNumtick2Max;
                                }
                            }

                            if (stayedDiffTimeTicks < nowTicks) // 滞留完了
                            {
                                offlineNumTicks = stayedDiffTimeTicks;
                                isRegularCustomerAppear = !isRegularCustomerAppear;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    long remainTicks = nowTicks - offlineNumTicks;
                    
                    // 出現中かどうかで残り時間の加算先を変える
                    if (isRegularCustomerAppear)
                    {
                        rCustomer.DisappearWaitTimeSpanSecond += (float) new TimeSpan(remainTicks).TotalSeconds;
                        rCustomer.AppearWaitTimeSpanSecond = 0;
                    }
                    else
                    {
                        if (isRemainAppearRateBuffOrg)
                        {
                            long bufferForJumping = buffEndTicks - offlineNumTicks;
                            if (bufferForJumping < remainTicks)
                            {
                                isRemainAppearRateBuffOrg = false;
                                
                                float elapsedCalcPerSecond = (float) bufferForJumping / remainTicks;
                                
                                long calculatedStoppedTicks = (long) (elapsedCalcPerSecond * remainTicks * RegularCustomerAppearRate);
                                long calculatedStartedTicks =
                                    (long) (remainTicks * (1.0f - elapsedCalcPerSecond));

                                remainTicks = calculatedStoppedTicks + calculatedStartedTicks;
                            }
                            else
                            {
                                remainTicks =
                                    (long) (remainTicks * RegularCustomerAppearRate);
                            }
                        }

                        rCustomer.AppearWaitTimeSpanSecond += (float) new TimeSpan(remainTicks).TotalSeconds;
                        rCustomer.DisappearWaitTimeSpanSecond = 0;
                    }

                    if (!rCustomer.IsAppear && isRegularCustomerAppear) // 常連が滞留完了後出現したら
                    {
                        // ジャックポット判定
                        int buffId = GameConst.Data.GetJackpotBuffIdByMyAsset(GetMyAsset());
                        float warehouseRatio = (float) fixedCustomerWarehouseCount / warehouse.StorageSize;

                        float jackpotPercentStrand = buffId != 0 ? GameConst.Data.JackpotPercentByWarehouse.Calculate(warehouseRatio) : 0;

                        float stressPercent;
                        bool isJackpot;
                        rCustomer.CurrentPrice = farmland.CalcRegularCustomerPrice(jackpotPercentStrand, out stressPercent, out isJackpot);
                        if (isJackpot)
                        {
                            rCustomer.JackpotBuffId = buffId;
                        }
                        rCustomer.VariationPercent = stressPercent;
                        rCustomer.DataId = CustomerData.Table.PickRandomForRegularId();
                    }

                    rCustomer.IsAppear = isRegularCustomerAppear;
                    if (!rCustomer.IsAppear)
                    {
                        rCustomer.IsNeedConfirm = false;
                    }
                }
                else if (fixedCustomerWarehouseSpoilCount > 0) // 常連は来ないが、腐ったものがある場合
                {
                    if (rCustomer.IsAppear)
                    {
                        rCustomer.AppearWaitTimeSpanSecond = 0;
                    }

                    rCustomer.IsAppear = false;
                    rCustomer.IsNeedConfirm = false;
                }
            }

            CurrentFarmland = null;
            if (LastFarmlandPage < list.Count)
            {
                CurrentFarmland = list[LastFarmlandPage];
            }

            UpdateUnlockEmptyFarmlandCount();

            if (buffEndTicks > 0)
            {
                if (buffEndTicks < nowTicks)
                {
                    DetachBuff();
                }
                else
                {
                    buff.ElapsedTime += (float) new TimeSpan(nowTicks - saveTicks).TotalSeconds;
                    SetBuffSound(true, buff.IsDebuff);
                    G.GameEventSystem.TriggerEvent(new GeBuffChanged
                    {
                        IsAttached = true
                    });
                }
            }

            if (jackpotBuff.IsActive)
            {
                jackpotBuff.ElapsedTime += (float) new TimeSpan(nowTicks - saveTicks).TotalSeconds;
                if (jackpotBuff.RemainTime <= 0)
                {
                    DetachJackpotBuff();
                }
                else
                {
                    G.GameEventSystem.TriggerEvent(new GeJackpotBuffChanged());
                }
            }
            
            if (adCustomer.AppearNextTime == 0 || adCustomer.AppearNextTime <= nowTicks)
            {
                adCustomer.AppearNextTime = GameCalculator.CalcAdCustomerAppearNextTime(now);
            }

            refundCustomer.IsAppear = false;

            Debug.LogFormat("Restart ElapsedTime = {0}sec", (DateTime.UtcNow.Ticks - nowTicks) / 10000000f);
        }
    }
}
