/*
 * Talks to the ranking server at G.RankingServerUrl. TryUpdateUserStat posts my stats (Facebook
 * id, name, score, country code). TryLoadRankingContext posts them as well and reads back the top
 * list, the list around me, the player count, my global rank and its change since my previous
 * load. It merges the two lists, with an empty entry where ranks are skipped between them, keeps
 * my global rank in MainContext and raises GeRankingContextLoaded. A failed request turns
 * IsEnabledService off until a request succeeds again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Common.Logging;
using Newtonsoft.Json;
using UnityEngine;

namespace Britevex
{
    public class RankingManager : MonoBehaviour
    {
        private class UserStat
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public int Score { get; set; }
            public string CountryCode { get; set; }
        }

        private class RankingContext
        {
            public long GlobalRank { get; set; }
            public int DeltaRank { get; set; }
            public int TotalCount { get; set; }
            public List<RankingData> TopList { get; set; }
            public List<RankingData> AroundList { get; set; }
        }

        private ILog logger;
        private int totalCount;

        public bool IsEnabledService { get; private set; } = true;
        public List<RankingData> RankingDataTopList { get; private set; } = new List<RankingData>();
        public List<RankingData> RankingDataMergeList { get; private set; } = new List<RankingData>();

        /// <summary>
        /// Positive when my global rank went up since my previous load.
        /// </summary>
        public int MyDeltaRank { get; private set; }
        public string MyDeltaRankString
        {
            get { return MyDeltaRank > 0 ? "+" + MyDeltaRank : MyDeltaRank < 0 ? MyDeltaRank.ToString() : string.Empty; }
        }

        private void Start()
        {
            logger = new LogSource("RankingManager");
        }

        public void TryUpdateUserStat()
        {
            if (!FacebookHelper.IsConnected)
                return;

            StartCoroutine(PostUserStat("/ranking/stat", null));
        }

        public void TryLoadRankingContext()
        {
            if (!FacebookHelper.IsConnected)
            {
                G.GameEventSystem.TriggerEvent(new GeRankingContextLoaded { IsSuccess = false });
                return;
            }

            StartCoroutine(PostUserStat("/ranking/context", text =>
            {
                var context = text == null ? null : GameDataJsonSerializer.Deserialize<RankingContext>(text);
                if (context != null)
                {
                    totalCount = context.TotalCount;
                    MyDeltaRank = context.DeltaRank;
                    RankingDataTopList = context.TopList;
                    RankingDataMergeList = new List<RankingData>(context.TopList);
                    foreach (var data in context.AroundList)
                    {
                        if (data.Rank <= RankingDataTopList.Count)
                            continue;
                        if (RankingDataMergeList.Count > 0 && data.Rank > RankingDataMergeList[RankingDataMergeList.Count - 1].Rank + 1)
                            RankingDataMergeList.Add(new RankingData());
                        RankingDataMergeList.Add(data);
                    }
                    G.MainContext.GlobalRank = context.GlobalRank;
                }
                G.GameEventSystem.TriggerEvent(new GeRankingContextLoaded { IsSuccess = context != null });
            }));
        }

        /// <summary>
        /// "Top" percentage of a rank among all ranked players, for example "3%".
        /// </summary>
        public string GetRankPercentileString(long rank)
        {
            var percent = totalCount > 0 ? (int)Math.Ceiling(rank * 100.0 / totalCount) : 100;
            return string.Format("{0}%", Math.Min(Math.Max(percent, 1), 100));
        }

        /// <summary>
        /// onLoad gets the reply text, or null when the request failed.
        /// </summary>
        private IEnumerator PostUserStat(string path, Action<string> onLoad)
        {
            var stat = new UserStat
            {
                Id = FacebookHelper.MyId,
                Name = FacebookHelper.MyName,
                Score = G.MainContext.GetScoreToInt(),
                CountryCode = G.MainContext.CountryCode
            };
            var data = Encoding.UTF8.GetBytes(GameDataJsonSerializer.Serialize(stat, Formatting.None));
            var headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };

            var www = new WWW(G.RankingServerUrl + path, data, headers);
            yield return www;

            IsEnabledService = string.IsNullOrEmpty(www.error);
            if (!IsEnabledService)
            {
                logger.WarnFormat("{0} failed: {1}", path, www.error);
            }
            if (onLoad != null) onLoad(IsEnabledService ? www.text : null);
        }
    }
}
