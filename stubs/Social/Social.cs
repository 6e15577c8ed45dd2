// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms, GameCenter):
// a local user (id from the setting SOCIAL_USER_ID) signs in at once; reported achievement
// progress and leaderboard scores are kept for the run and read back by the Load calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile { string id { get; } }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; }
        bool completed { get; }
        double percentCompleted { get; }
    }

    public interface IScore { string userID { get; } }

    internal class LocalUser : ILocalUser
    {
        public string id { get; } = Environment.GetEnvironmentVariable("SOCIAL_USER_ID") ?? "local-player";
        public bool authenticated { get; internal set; }

        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            Debug.Log("[Social] signed in as " + id);
            if (callback != null) callback(true);
        }
    }

    internal class LocalAchievement : IAchievement
    {
        public string id { get; set; }
        public double percentCompleted { get; set; }
        public bool completed { get { return percentCompleted >= 100.0; } }
    }

    internal class LocalScore : IScore
    {
        public string userID { get; set; }
        public long value { get; set; }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    public static class GameCenterPlatform
    {
        public static void ShowDefaultAchievementCompletionBanner(bool value) { }

        public static void ResetAllAchievements(Action<bool> callback)
        {
            // Only the progress held for this run is cleared.
            Social.Achievements.Clear();
            if (callback != null) callback(true);
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        internal static readonly LocalUser User = new LocalUser();
        internal static readonly Dictionary<string, LocalAchievement> Achievements = new Dictionary<string, LocalAchievement>();
        private static readonly Dictionary<string, Dictionary<string, LocalScore>> boards = new Dictionary<string, Dictionary<string, LocalScore>>();

        public static ILocalUser localUser { get { return User; } }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback(Achievements.Values.ToArray<IAchievement>());
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Debug.Log("[Social] achievement " + achievementID + " " + progress);
            // The entry is overwritten, so a lower progress value replaces a higher one; Game
            // Center does not lower reported progress.
            Achievements[achievementID] = new LocalAchievement { id = achievementID, percentCompleted = progress };
            if (callback != null) callback(true);
        }

        public static void LoadScores(string leaderboardID, Action<IScore[]> callback)
        {
            Dictionary<string, LocalScore> board;
            callback(boards.TryGetValue(leaderboardID, out board) ? board.Values.OrderByDescending(s => s.value).ToArray<IScore>() : new IScore[0]);
        }

        public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            // Only the local user can be found.
            callback(userIDs.Contains(User.id) ? new IUserProfile[] { User } : new IUserProfile[0]);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log("[Social] score " + board + " " + score);
            if (!boards.ContainsKey(board)) boards[board] = new Dictionary<string, LocalScore>();
            // Each user keeps one score per board, and a new report replaces the old one even when
            // it is lower.
            boards[board][User.id] = new LocalScore { userID = User.id, value = score };
            if (callback != null) callback(true);
        }

        public static void ShowAchievementsUI() { Debug.Log("[Social] achievements UI"); }
        public static void ShowLeaderboardUI() { Debug.Log("[Social] leaderboard UI"); }
    }
}
