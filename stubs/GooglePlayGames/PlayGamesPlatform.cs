// Stand-in for the Google Play Games plugin (GooglePlayGames, BasicApi, BasicApi.SavedGame,
// OurUtils): sign-in goes through the Social stand-in's local user, SignOut signs it out, and
// saved games keep their bytes in files under Application.persistentDataPath/SavedGames.
using System;
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames.BasicApi
{
    public enum DataSource { ReadNetworkOnly }

    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames() { return this; }
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus { Success }
    public enum SelectUIStatus { UserClosedUI }
    public enum ConflictResolutionStrategy { UseLongestPlaytime }

    public interface ISavedGameMetadata { string Filename { get; } }

    public struct SavedGameMetadataUpdate
    {
        public struct Builder
        {
            public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime) { return this; }
            public Builder WithUpdatedDescription(string description) { return this; }
            public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate(); }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback);
    }
}

namespace GooglePlayGames.OurUtils
{
    public static class Logger
    {
        public static bool DebugLogEnabled { get; set; }
        public static bool WarningLogEnabled { get; set; }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static readonly PlayGamesPlatform instance = new PlayGamesPlatform();

        public static PlayGamesPlatform Instance { get { return instance; } }

        public ISavedGameClient SavedGame { get; } = new FileSavedGameClient();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { }

        public static PlayGamesPlatform Activate() { return instance; }

        public void SignOut()
        {
            UnityEngine.Social.User.authenticated = false;
            UnityEngine.Debug.Log("[GPGS] signed out");
        }

        private class Metadata : ISavedGameMetadata
        {
            public string Filename { get; set; }
        }

        private class FileSavedGameClient : ISavedGameClient
        {
            private static string PathOf(ISavedGameMetadata metadata)
            {
                return Path.Combine(UnityEngine.Application.persistentDataPath, "SavedGames", metadata.Filename);
            }

            public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                callback(SavedGameRequestStatus.Success, new Metadata { Filename = filename });
            }

            public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
            {
                string path = PathOf(metadata);
                // A save that has never been committed reads back here as an empty array with
                // Success.
                completedCallback(SavedGameRequestStatus.Success, File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
            }

            /// <summary>
            /// This writes a local file and ignores updateForMetadata, so played time and
            /// description are not kept; the plugin commits the data and the metadata to Play Games
            /// cloud storage.
            /// </summary>
            public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                string path = PathOf(metadata);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, updatedBinaryData);
                UnityEngine.Debug.Log("[GPGS] saved game written: " + path);
                callback(SavedGameRequestStatus.Success, metadata);
            }

            public void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback)
            {
                // No picker is shown: the callback runs at once with UserClosedUI and null
                // metadata, unlike the plugin, which shows the Play Games saved-game UI.
                callback(SelectUIStatus.UserClosedUI, null);
            }
        }
    }
}
