/*
 * Wraps Unity's Social API, Google Play Games and an iCloud document layer behind callback-style
 * methods. Start activates Play Games with saved games enabled. TryConnect authenticates, logs the
 * login, fires OnConnect and refills achievementTable through TryLoadAchievements. Achievement
 * updates go through achievementReqCtxQueue and are reported one at a time, with each
 * ReportProgress callback starting the next. Saves and loads go to Play Games saved games on
 * Android, or to a coroutine that polls an iCloud operation on iOS; results come back as
 * SocialCloudDocError.T codes. Several methods return silently, without calling their callback,
 * when the user is not authenticated.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SocialPlatforms;
using Common.Logging;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames.BasicApi;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Collections;
using System.Text;

namespace Britevex
{
    public class SocialManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start, so every method that logs needs Start to have run first.
        /// </summary>
        private ILog logger;

        public Action OnConnect;
        public Action OnDisconnect;
        /// <summary>
        /// Receives the game's own achievement Id, not the platform achievement id.
        /// </summary>
        public Action<int> OnAchievementComplete;
        public Action OnAchievementLoaded;

        public bool IsConnected { get { return Social.localUser.authenticated; } }
        public string UserId { get { return Social.localUser.id; } }
        /// <summary>
        /// MD5 of the UTF-8 user id as 32 lowercase hex characters (16 bytes, two "X2" characters
        /// each, then lowercased); the empty string when there is no id.
        /// </summary>
        public string UserIdHash
        {
            get
            {
                if (string.IsNullOrEmpty(Social.localUser.id)) return string.Empty;

                byte[] hash;
                using (var md5 = MD5.Create())
                {
                    hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Social.localUser.id.ToArray()));
                }
                var sb = new StringBuilder();
                for (int i = 0; i < hash.Length; ++i)
                {
                    sb.Append(hash[i].ToString("X2"));
                }

                return sb.ToString().ToLower();
            }
        }

        /// <summary>
        /// Keyed by the game's achievement Id and rebuilt by TryLoadAchievements; updates for ids
        /// missing here are skipped, so nothing is reported before a load.
        /// </summary>
        private Dictionary<int, Achievement> achievementTable = new Dictionary<int, Achievement>();
        /// <summary>
        /// The head entry is the request currently being reported; the later entries are still
        /// waiting.
        /// </summary>
        private Queue<AchievementReqCtx> achievementReqCtxQueue = new Queue<AchievementReqCtx>();

        private void Start()
        {
            this.logger = new LogSource("Social");
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
                .EnableSavedGames()
                .Build();
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.Activate();
            GooglePlayGames.OurUtils.Logger.DebugLogEnabled = false;
            GooglePlayGames.OurUtils.Logger.WarningLogEnabled = false;
            // On iOS, Game Center shows its own banner when an achievement completes.
            if (G.IsIOS) UnityEngine.SocialPlatforms.GameCenter.GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
        }

        public void TryConnect(Action<bool> callback = null)
        {
            // An already-connected call returns without invoking the callback, so callers must not
            // wait on it in that case.
            if (IsConnected) return;
            // The editor and other platforms fail at once without attempting authentication.
            if (G.IsEditor == true || (G.IsIOS == false && G.IsAndroid == false))
            {
                if (callback != null) callback(false);
                return;
            }

            Social.localUser.Authenticate(delegate (bool isSuccess)
            {
                // The Android hash is stored only while the saved value is empty, so the first
                // successful login's hash is kept.
                if (G.IsAndroid == true && isSuccess == true && string.IsNullOrEmpty(G.MainContext.GPGSUserIdHash) == true) G.MainContext.GPGSUserIdHash = G.SocialManager.UserIdHash;
                if (isSuccess == true)
                {
                    if (G.MainContext.SnuidHistory == null)
                        G.ActLogManager.SocialLogin(G.SocialManager.UserId, 0, string.Empty);
                    else
                        G.ActLogManager.SocialLogin(G.SocialManager.UserId, G.MainContext.SnuidHistory.Count, GameDataJsonSerializer.Serialize(G.MainContext.SnuidHistory));
                }
                if (callback != null) callback(isSuccess);
                if (isSuccess == true && OnConnect != null) OnConnect();
                // Runs even after a failed login; it returns at once when not authenticated.
                this.TryLoadAchievements();
                logger.Info(isSuccess ? "Login Success" : "Login Fail");
            });
        }

        public void TryDisconnect(Action<bool> callback = null)
        {
            if (IsConnected == false) return;
            // Only Android can sign out. Elsewhere the callback gets false and all state is kept.
            if (G.IsAndroid == true)
            {
            achievementTable.Clear();
            // Dropping queued reports means a report still in flight finds the queue empty in its
            // callback and stops the chain.
            achievementReqCtxQueue.Clear();
            PlayGamesPlatform.Instance.SignOut();
            if (callback != null) callback(true);
            if (OnDisconnect != null) OnDisconnect();
            }
            else
            {
                if (callback != null) callback(false);
            }
        }

        public void TryConnectAndAction(Action onAction)
        {
            if (onAction == null) return;

            if (IsConnected == true)
                onAction();
            else
            {
                // onAction runs once the connect attempt ends, whether it succeeded or not.
                this.TryConnect(delegate (bool isSuccess) { onAction(); });
            }
        }

        public void TryLoadAchievements()
        {
            if (IsConnected == false) return;

            // Every known achievement is reset to progress 0 and Normal first, so entries the
            // platform does not return stay at those values.
            achievementTable.Clear();
            for (int i = 0; i < AchievementData.Table.DataList.Count; i++)
            {
                AchievementData data = AchievementData.Table.DataList[i];
                achievementTable.Add(data.Id, new Achievement { Id = data.Id, Progress = 0, State = AchievementState.Normal });
            }

            Social.LoadAchievements(delegate (IAchievement[] achievements)
            {
                // On a null result the table keeps the reset values and OnAchievementLoaded is not
                // fired.
                if (achievements == null)
                {
                    logger.InfoFormat("TryLoadAchievements fail");
                    return;
                }

                foreach (IAchievement achievement in achievements)
                {
                    int id = AchievementData.Table.GetId(achievement.id);
                    // GetId gives 0 for a platform id that has no matching game entry.
                    if (id == 0)
                    {
                        logger.InfoFormat("TryLoadAchievements nothing GPGSId : {0}", achievement.id);
                        continue;
                    }
                    else
                    {
                        if (G.IsAndroid == true)
                        {
                            // On Android only the completed flag is used, so progress is either
                            // ProgressCompleted or 0; iOS takes percentCompleted.
                            achievementTable[id].Progress = achievement.completed == true ? Achievement.ProgressCompleted : 0;
                        }
                        else
                        {
                            achievementTable[id].Progress = achievement.percentCompleted;
                        }
                        achievementTable[id].State = achievement.completed ? AchievementState.Completed : AchievementState.Normal;
                    }
                }
                if (OnAchievementLoaded != null) OnAchievementLoaded();
                logger.InfoFormat("TryLoadAchievements count {0}", achievements.Length);
            });
        }

        public void TryUpdateAchievement(AchievementType type, decimal value)
        {
            if (IsConnected == false) return;

            List<AchievementData> achievements = AchievementData.Table.GetAchievementDataList(type);
            foreach (var item in achievements)
            {
                Achievement achievement;
                if (achievementTable.TryGetValue(item.Id, out achievement) == false) continue;

                // Progress is on a 0–100 scale: a value of 30 against ValueDec 120 gives 0.25 ×
                // 100 = 25; any value at or above ValueDec gives ProgressCompleted.
                double progress = value >= item.ValueDec ? Achievement.ProgressCompleted : decimal.ToDouble(value / item.ValueDec) * 100;
                if (achievement.IsUpdatable(progress) == true)
                    TryUpdateAchievement(item.Id, progress);
            }
        }

        private void TryUpdateAchievement(int id, double progress)
        {
            if (IsConnected == false) return;

            foreach (AchievementReqCtx reqCtx in achievementReqCtxQueue.Skip(1)) // 현재 큐에 들어간 첫번째 아이템은 오퍼레이션중이므로 제외
            {
                // A waiting request for the same id only gets its progress overwritten, so just
                // the newest value is sent.
                if (reqCtx.Id == id)
                {
                    reqCtx.Progress = progress;
                    return;
                }
            }

            achievementReqCtxQueue.Enqueue(new AchievementReqCtx { Id = id, Progress = progress });
            // A count of 1 means nothing was in flight, so sending starts here; otherwise the
            // running callback will reach this entry.
            if (achievementReqCtxQueue.Count == 1)
                TryUpdateAchievement();
        }

        private void TryUpdateAchievement()
        {
            if (achievementReqCtxQueue.Count == 0) return;

            // Peek leaves the entry at the head while it is in flight, which is what makes the
            // Skip(1) above pass over it.
            AchievementReqCtx ctx = achievementReqCtxQueue.Peek();
            AchievementData data = AchievementData.Table.Get(ctx.Id);
            Social.ReportProgress(data.GPGSId, ctx.Progress, delegate (bool isSuccess)
            {
                // The queue may have been cleared by TryDisconnect while the report was pending.
                if (achievementReqCtxQueue.Count == 0) return;

                // The entry is removed even on failure, so a failed report is dropped rather than
                // retried.
                achievementReqCtxQueue.Dequeue();

                Achievement achievement;
                if (isSuccess == true && achievementTable.TryGetValue(data.Id, out achievement))
                {
                    achievement.Progress = ctx.Progress;
                    achievement.State = ctx.IsComplete ? AchievementState.Completed : AchievementState.Normal;
                    if (ctx.IsComplete == true && OnAchievementComplete != null) OnAchievementComplete(data.Id);
                }
                logger.InfoFormat("TryUpdateAchievement {0} {1} {2}", isSuccess ? "success" : "fail", data.Id, ctx.Progress);

                // Continues with the next queued request, if there is one.
                this.TryUpdateAchievement(); // remain achievement request
            });
        }

        public void TryShowAchievementsUI()
        {
            if (IsConnected == false) return;
            Social.ShowAchievementsUI();
        }

        public void TryResetAllAchievements()
        {
            if (IsConnected == false) return;
            // Resetting is done only on iOS; on other platforms this call does nothing.
            if (G.IsIOS == true)
            {
                UnityEngine.SocialPlatforms.GameCenter.GameCenterPlatform.ResetAllAchievements(delegate (bool isSuccess)
                {
                    logger.InfoFormat("TryResetAllAchievements {0}", isSuccess ? "success" : "fail");
                });
            }
        }

        public void TryLoadScores(string leaderboardId, Action<List<SocialUser>> result)
        {
            if (IsConnected == false) return;
            Action<IScore[]> onloadScores = (IScore[] scores) =>
            {
                if (scores.Length == 0)
                {
                    // No scores gives null, not an empty list.
                    if (result != null) result(null);
                    logger.InfoFormat("TryLoadScores scores count is 0");
                    return;
                }

                Action<IUserProfile[]> onLoadUsers = (IUserProfile[] profiles) =>
                {
                    if (profiles.Length == 0)
                    {
                        if (result != null) result(null);
                        logger.InfoFormat("TryLoadScores profiles count is 0");
                        return;
                    }

                    List<SocialUser> users = new List<SocialUser>();
                    foreach (IScore score in scores)
                    {
                        IUserProfile profile = profiles.FirstOrDefault(p => p.id == score.userID);
                        // Scores whose user profile did not load are skipped, so the list can be
                        // shorter than the scores.
                        if (profile == null) continue;

                        users.Add(new SocialUser { Score = score, Profile = profile });
                    }
                    if (result != null) result(users);
                    logger.InfoFormat("TryLoadScores success");
                };

                Social.LoadUsers(scores.Select(s => s.userID).ToArray(), onLoadUsers);
            };

            Social.LoadScores(leaderboardId, onloadScores);
        }

        public void TryUpdateScore(long score, string leaderboardId, Action<bool> result)
        {
            if (IsConnected == false) return;
            Action<bool> onUpdateScore = (bool isSuccess) =>
            {
                if (result != null) result(isSuccess);
                logger.InfoFormat("TryUpdateScore {0}", isSuccess ? "success" : "fail");
            };
            Social.ReportScore(score, leaderboardId, onUpdateScore);
        }

        public void TryShowLeaderboardUI()
        {
            if (IsConnected == false) return;
            Social.ShowLeaderboardUI();
        }
        
        public void TryShowSelectSavedGameUI()
        {
            Action<SelectUIStatus, ISavedGameMetadata> onShowSelectSavedGameUICompleted = (SelectUIStatus status, ISavedGameMetadata game) =>
            {
            };

            // Shows at most 5 saved games, with no create option and with deleting allowed. There
            // is no connection check here.
            PlayGamesPlatform.Instance.SavedGame.ShowSelectSavedGameUI("select saved game", 5, false, true, onShowSelectSavedGameUICompleted);
        }

        public void TrySave(string fileName, byte[] data, Action<bool, SocialCloudDocError.T> result = null)
        {
            if(IsConnected == false)
            {
                if (result != null) result(false, SocialCloudDocError.T.NetworkDisconnect);
                return;
            }

            // If the platform is neither Android nor iOS, the result callback is never called.
            if (G.IsAndroid == true)
            {
                TrySaveFromGPGS(fileName, data, result);
            }
            if (G.IsIOS == true)
            {
                StartCoroutine(TrySaveFromICloud(fileName, data, result));
            }
        }

        public void TryLoad(string fileName, Action<byte[], SocialCloudDocError.T> result)
        {
            if (IsConnected == false)
            {
                if (result != null) result(null, SocialCloudDocError.T.NetworkDisconnect);
                return;
            }

            if (G.IsAndroid == true)
            {
                TryLoadFromGPGS(fileName, result);
            }
            if (G.IsIOS == true)
            {
                StartCoroutine(TryLoadFromICloud(fileName, result));
            }
        }
        

        private void TrySaveFromGPGS(string fileName, byte[] data, Action<bool, SocialCloudDocError.T> result = null)
        {
            // When the open fails, this save path reports DocumentNotFound.
            Action<ISavedGameMetadata> openComplete = (ISavedGameMetadata metadata) =>
             {
                 if (metadata == null)
                 {
                     if (result != null) result(false, SocialCloudDocError.T.DocumentNotFound);
                     return;
                 }

                 // Each save records zero played time and the current UTC time as its description.
                 SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder()
                     .WithUpdatedPlayedTime(TimeSpan.Zero)
                     .WithUpdatedDescription(DateTime.UtcNow.ToString());

                 Action<SavedGameRequestStatus, ISavedGameMetadata> commitComplete = (SavedGameRequestStatus status, ISavedGameMetadata metaData) =>
                 {
                     bool isSuccess = status == SavedGameRequestStatus.Success;
                     // The error code is Normal whether the commit succeeded or failed; only the
                     // bool tells them apart.
                     if (result != null) result(isSuccess, SocialCloudDocError.T.Normal);
                     logger.InfoFormat("TrySaveFromGPGS {0}", isSuccess ? "success" : "fail");
                 };

                 PlayGamesPlatform.Instance.SavedGame.CommitUpdate(metadata, builder.Build(), data, commitComplete);
             };

            TryOpen(fileName, openComplete);
        }

        private void TryLoadFromGPGS(string fileName, Action<byte[], SocialCloudDocError.T> result)
        {
            Action<ISavedGameMetadata> openComplete = (ISavedGameMetadata metadata) =>
            {
                if (metadata == null)
                {
                    // On load, a failed open reports null with Normal, unlike the save path.
                    if (result != null) result(null, SocialCloudDocError.T.Normal);
                    return;
                }

                Action<SavedGameRequestStatus, byte[]> onloadDataComplete = (SavedGameRequestStatus status, byte[] data) =>
                 {
                     bool isSuccess = status == SavedGameRequestStatus.Success;
                     if (result != null)
                     {
                         if (isSuccess == true)
                             result(data, data.Length > 0 ? SocialCloudDocError.T.None : SocialCloudDocError.T.DocumentNotFound);
                         else
                             result(null, SocialCloudDocError.T.Normal);
                     }
                     logger.InfoFormat("TryLoadFromGPGS {0}", isSuccess ? "success" : "fail");
                 };

                PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(metadata, onloadDataComplete);
            };

            TryOpen(fileName, openComplete);
        }

        private void TryOpen(string fileName, Action<ISavedGameMetadata> result = null)
        {
            Action<SavedGameRequestStatus, ISavedGameMetadata> openComplete = (SavedGameRequestStatus status, ISavedGameMetadata metadata) =>
            {
                bool isSuccess = status == SavedGameRequestStatus.Success;
                if (result != null) result(isSuccess ? metadata : null);
                logger.InfoFormat("TryOpen {0}", isSuccess ? "success" : "fail");
            };

            // Reads from the network only; conflicts are resolved by keeping the version with the
            // longest playtime.
            PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(fileName, DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseLongestPlaytime, openComplete);
        }

        private IEnumerator TrySaveFromICloud(string fileName, byte[] data, Action<bool, SocialCloudDocError.T> result = null)
        {
            var operation = JCloudDocument.FileWriteAllBytes(fileName, data);
            // Polls once per frame until the iCloud operation finishes.
            while(operation.finished == false)
            {
                yield return null;
            }

            if (operation.error != null)
            {
                // The platform error is mapped to a game error code.
                if (result != null) result(false, SocialCloudDocError.From(operation.error.Value));
                logger.ErrorFormat("TrySaveFromICloud fail {0}", operation.error.Value.ToString());
                yield break;
            }

            if (result != null) result(true, SocialCloudDocError.T.None);
            logger.Info("TrySaveFromICloud success");
        }

        private IEnumerator TryLoadFromICloud(string fileName, Action<byte[], SocialCloudDocError.T> result)
        {
            var operation = JCloudDocument.FileReadAllBytes(fileName);
            while (operation.finished == false)
            {
                yield return null;
            }

            if (operation.error != null)
            {
                if (result != null) result(null, SocialCloudDocError.From(operation.error.Value));
                logger.ErrorFormat("TryLoadFromICloud fail {0}", operation.error.Value.ToString());
                yield break;
            }

            // If the result is not a byte array, the cast gives null while the code is still None.
            if (result != null) result(operation.result as byte[], SocialCloudDocError.T.None);
            logger.Info("TryLoadFromICloud success");
        }

        public void TryOpenReviewPage()
        {

            // Other platforms open nothing.
            if (G.IsAndroid)
            {
                Application.OpenURL(GameConst.Data.GoogleAppStoreReviewUrl);
            }

            if (G.IsIOS)
            {
                Application.OpenURL(GameConst.Data.AppleAppStoreReviewUrl);
            }
        }

        /// <summary>
        /// Mutable, so a waiting entry's Progress can be replaced in place while it sits in the
        /// queue.
        /// </summary>
        private class AchievementReqCtx
        {
            public int Id { get; set; }
            public double Progress { get; set; }

            /// <summary>
            /// Progress at or above ProgressCompleted is treated as complete.
            /// </summary>
            public bool IsComplete { get { return Progress >= Achievement.ProgressCompleted; } }
        }
    }
}
