// Online features: forced update, ranking and league, Facebook, cloud save, country, action logs and
// the network check, through the running game's dialogs and the game-server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Britevex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test runs its scenario through Game.Run, sometimes with settings such as "NAME=value".
/// Several scenarios change UNITY_INTERNET_REACHABILITY partway through to go from offline to
/// online, and the game picks up the new value on its next check.
/// </summary>
public class OnlineTests
{
    /// <summary>
    /// The path is relative to root, and Transform.Find returns null when nothing matches, so Click
    /// and Text throw if the path is wrong.
    /// </summary>
    static Transform Find(Component root, string path) => root.transform.Find(path);
    /// <summary>
    /// Invokes the button's listeners directly rather than through a pointer event, so the click
    /// takes effect in the same frame.
    /// </summary>
    static void Click(Component root, string path) => Find(root, path).GetComponent<Button>().onClick.Invoke();
    /// <summary>
    /// Gives the localizer's current text: a plain string for formatted values, or a "#sb(Key)"
    /// form where a localization key is shown.
    /// </summary>
    static string Text(Component root, string path) => Find(root, path).GetComponent<TextLocalizer>().Text;
    /// <summary>
    /// Gives null once a dialog has closed, which is how the tests check that a dialog went away.
    /// </summary>
    static T Open<T>() where T : UiDialog => G.UiManager.FindFromDialogRoot<T>();
    static string DataPath(params string[] parts) => Path.Combine(new[] { Application.persistentDataPath }.Concat(parts).ToArray());

    /// <summary>
    /// The dialog is read right after the click without advancing a frame, so this depends on the
    /// profile button opening it synchronously.
    /// </summary>
    static IfUserDialog OpenUserDialog()
    {
        Click(Windler.Find<IfUser>(), "UserSproutSkin/Profile/UserDialogButton");
        return Open<IfUserDialog>();
    }

    /// <summary>
    /// Unlike OpenUserDialog, this waits for the dialog, since it only appears once the game has
    /// been given frames.
    /// </summary>
    static IfRankingDialog OpenRankingDialog()
    {
        Click(Windler.Find<IfMenu>(), "LeftMenu/RankingButton");
        Game.Until(() => Open<IfRankingDialog>() != null);
        return Open<IfRankingDialog>();
    }

    /// <summary>
    /// The list fills as messages arrive, so callers read it only after the game has run; 21 is the
    /// length of the "Application.OpenURL: " prefix, which is cut off to leave the bare URL.
    /// </summary>
    static List<string> OpenedUrls()
    {
        var urls = new List<string>();
        Application.logMessageReceived += (message, stack, type) =>
        {
            if (message.StartsWith("Application.OpenURL: ")) urls.Add(message.Substring(21));
        };
        return urls;
    }

    // Starts the game until it quits, noting the texts the update screen shows and the URLs opened. The
    // store versions are let arrive first: frames of 0.1 s game time would reach PatchScene's check
    // before a real request could answer.
    static List<string> StartUntilQuit(List<string> shown)
    {
        // Subscribing before any scene loads makes sure the store URL opened near the end of the
        // run is caught.
        var urls = OpenedUrls();
        Program.RegisterScenes();
        Game.Until(() => G.UpdateManager.IsForcedUpdate());
        Runner.LoadScene("LogoScene");
        Game.Until(() =>
        {
            // Both the loading screen and its UpdateConfirm child may not exist yet in early
            // frames, so a missing one just counts as no text.
            var confirm = Windler.Find<IfLoading>()?.transform.Find("UpdateConfirm");
            var text = confirm != null && confirm.gameObject.activeSelf ? Text(confirm, "MessageText") : null;
            // Each distinct message is kept once, in first-seen order, so a countdown second that
            // lasts many frames adds one entry.
            if (text != null && !shown.Contains(text)) shown.Add(text);
            return Runner.QuitRequested;
        }, 2000);
        // Quitting while PatchScene is still active shows that the forced update stopped the start
        // before GameScene.
        Assert.Equal("PatchScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        return urls;
    }

    // Forced update
    [Fact]
    public void NewerStoreVersionCountsDownOpensTheStoreAndQuits() => Game.Run(ForcedUpdate, "AOS_VERSION=1.0.1");

    static void ForcedUpdate()
    {
        var shown = new List<string>();
        var urls = StartUntilQuit(shown);
        // One text per remaining second from 5 down to 1, in order, with no other message in
        // between.
        Assert.Equal(new[] { 5, 4, 3, 2, 1 }.Select(s => $"A new version is out. The store opens in {s} s."), shown);
        // Exactly one URL is opened, so the store is opened once and not once per countdown step.
        Assert.Equal(new[] { GameConst.Data.GoogleAppStoreDirectUrl }, urls);
    }

    [Fact]
    public void OnIPhoneTheIOSStoreVersionForcesTheUpdateAndOpensTheAppStore() =>
        Game.Run(IOSForcedUpdate, "UNITY_PLATFORM=IPhonePlayer", "IOS_VERSION=1.1.0");

    static void IOSForcedUpdate()
    {
        // On iPhone the IOS_VERSION setting drives the update, and the Apple store URL replaces
        // the Google one.
        var urls = StartUntilQuit(new List<string>());
        Assert.Equal(new[] { GameConst.Data.AppleAppStoreDirectUrl }, urls);
    }

    // Ranking and league (league promotion reward)
    [Fact]
    public void ReachingALeagueOffersItsRewardPaidOnceFromTheRankingDialog() => Game.Run(LeaguePromotion);

    static void LeaguePromotion()
    {
        Game.Boot();
        var gem = G.MainContext.GetGem();
        // 10000 is exactly the Rookie floor, as the League checks below confirm, and it is enough
        // for the promotion dialog to be found without any frame passing.
        G.MainContext.IncMyAsset(10000m);
        var promotion = Open<IfLeaguePromotionDialog>();
        Assert.Equal("#sb(Rookie)", Text(promotion, "LeagueNameText"));
        // MoveButton opens the ranking dialog already showing the League page.
        Click(promotion, "MoveButton");
        var ranking = Open<IfRankingDialog>();
        Assert.True(Find(ranking, "TabControl/Pages/League/Content").gameObject.activeSelf);
        var rookie = Find(ranking, "TabControl/Pages/League/Content/Rookie");
        Assert.True(Find(rookie, "RewardButton").gameObject.activeSelf);
        Click(rookie, "RewardButton");
        // The second click on the same reward must add nothing, so the balance rises by one
        // payment of 5 gems.
        Click(rookie, "RewardButton");
        Assert.Equal(gem + 5, G.MainContext.GetGem());
        Assert.True(Find(rookie, "RewardCheck").gameObject.activeSelf);
        Assert.False(Find(rookie, "RewardButton").gameObject.activeSelf);
        // Millionaire has not been reached, so its reward button stays hidden.
        Assert.False(Find(ranking, "TabControl/Pages/League/Content/Millionaire/RewardButton").gameObject.activeSelf);
    }

    [Fact]
    public void LeagueFloorsAndTopPercentiles()
    {
        // Floors are inclusive: 9999.99 is still Newbie, exactly 10000 is Rookie, and 1000000
        // starts Millionaire.
        Assert.Equal(League.T.Newbie, League.GetType(9999.99m));
        Assert.Equal(League.T.Rookie, League.GetType(10000m));
        Assert.Equal(League.T.Rookie, League.GetType(999999m));
        Assert.Equal(League.T.Millionaire, League.GetType(1000000m));
        Assert.Equal(League.T.HyperRich, League.GetType(1e20m));
        Assert.Equal(99, League.CalePercentile(0m));      // clamped to the top 99%
        Assert.Equal(50, League.CalePercentile(5000m));   // half way to the next floor
        Assert.Equal(1, League.CalePercentile(9999m));    // clamped to the top 1%
        Assert.Equal(99, League.CalePercentile(10000m));  // a new league starts low again
        Assert.Equal(1, League.CalePercentile(1e18m));    // the last league is always the top 1%
    }

    // Other players post their stats to the ranking server, as their games would.
    static void PostPlayer(string id, long score)
    {
        using var http = new HttpClient();
        // The JSON body is built by string formatting, so ids passed here must not contain quotes
        // or backslashes.
        var body = $"{{\"Id\":\"{id}\",\"Name\":\"{id}\",\"Score\":{score},\"CountryCode\":\"KR\"}}";
        // The post blocks until the server answers, and EnsureSuccessStatusCode fails the test on
        // any non-success status.
        http.PostAsync(Environment.GetEnvironmentVariable("GAME_SERVER") + "/ranking/stat", new StringContent(body, Encoding.UTF8)).Result.EnsureSuccessStatusCode();
    }

    [Fact]
    public void GlobalPageMergesTopAndAroundListsWithRankChangeAndMaintenanceOnFailure() => Game.Run(GlobalRanking);

    static void GlobalRanking()
    {
        Game.Boot();
        // Posts p01 to p20 with scores from 1000 to 20000, all above the local player's 500, so
        // the local player ranks 21st.
        for (var i = 1; i <= 20; i++) PostPlayer($"p{i:D2}", 1000 * i);
        var ranking = OpenRankingDialog();
        Click(ranking, "TabControl/Pages/GlobalUser/Content/Disconnect/ConnectButton");
        // A positive GlobalRank is the sign that the server's reply has been applied.
        Game.Until(() => G.MainContext.GlobalRank > 0);
        // top 10, a gap, then ranks 16 to 21 around me (last, with 500)
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 0, 16, 17, 18, 19, 20, 21 }, G.Rm.RankingDataMergeList.Select(r => r.Rank));
        // The last merged entry is the local player, identified by FacebookHelper.MyId.
        Assert.Equal(FacebookHelper.MyId, G.Rm.RankingDataMergeList.Last().FacebookId);
        Assert.Equal("21", Text(ranking, "MyRank/RankText"));
        Assert.Equal("77%", G.Rm.GetRankPercentileString(16));
        // On the first fetch there is no earlier rank to compare with, so the rank change string
        // is empty.
        Assert.Equal("", G.Rm.MyDeltaRankString);
        // Slot1 holds rank 1, p20, whose 20000 is shown with a thousands separator.
        Assert.Equal("20,000", Text(ranking, "TabControl/Pages/GlobalUser/Content/Connect/SlotList/ViewPort/Content/Slot1/Content/AssetMoney/Text"));

        // Dropping p01 to p05 to a score of 0 puts them below the local player's 500, so the rank
        // moves from 21 to 16, which the next fetch should show as "+5".
        for (var i = 1; i <= 5; i++) PostPlayer($"p{i:D2}", 0);
        Click(ranking, "TabControl/Pages/GlobalUser/TabButton");
        Game.Until(() => G.MainContext.GlobalRank == 16);
        Assert.Equal("+5", G.Rm.MyDeltaRankString);
        // With 21 players and 21 entries, every player is listed, so this merge has no gap marker.
        Assert.Equal(21, G.Rm.RankingDataMergeList.Count);

        // Points ranking requests at a loopback port where the request fails, so the next fetch
        // turns the service off.
        G.RankingServerUrl = "http://127.0.0.1:1";
        Click(ranking, "TabControl/Pages/GlobalUser/TabButton");
        Game.Until(() => !G.Rm.IsEnabledService);
        Assert.Equal("#sb(RankingSystemMaintenance)", Text(ranking, "TabControl/Pages/GlobalUser/Content/Disconnect/Text"));
    }

    [Fact]
    public void RankOvertakeSharePaysItsGemsOnceADay() => Game.Run(RankOvertakeShare, "UNITY_INTERNET_REACHABILITY=NotReachable");

    static IfRankChangingDialog ShowOvertake()
    {
        // The dialog is shown by prefab name and cast, so the test can set both users itself.
        var dialog = (IfRankChangingDialog)G.UiManager.ShowModalPrefabByName("RankChangingDialog").Dialog;
        // The local player at rank 1 overtakes the friend at rank 2, which is the case the share
        // reward is offered for.
        dialog.SetUser(new User { Id = FacebookHelper.MyId, Name = "Me", Rank = 1 }, new User { Id = "friend", Name = "Friend", Rank = 2 });
        return dialog;
    }

    static void RankOvertakeShare()
    {
        Game.Boot();
        var gem = G.MainContext.GetGem();
        var dialog = ShowOvertake();
        Click(dialog, "ShareButton"); // offline the share fails, and the day's reward stays
        Assert.Equal(gem, G.MainContext.GetGem());
        dialog.Hide();
        // One frame lets the hidden dialog leave the dialog root before a new one is shown.
        Game.Frames(1);
        Environment.SetEnvironmentVariable("UNITY_INTERNET_REACHABILITY", "ReachableViaLocalAreaNetwork");
        dialog = ShowOvertake();
        Assert.True(Find(dialog, "ShareButton").GetComponent<Button>().interactable);
        Assert.Equal("+2", Text(dialog, "ShareButton/GemImage/Text"));
        Click(dialog, "ShareButton");
        // An online share pays the 2 gems shown on the button, closes the dialog and connects
        // Facebook.
        Assert.Equal(gem + 2, G.MainContext.GetGem());
        Assert.Null(Open<IfRankChangingDialog>());
        Assert.True(FacebookHelper.IsConnected);
        Game.Frames(1);
        // A dialog shown again the same day has its share button turned off, since the day's
        // reward has been paid.
        Assert.False(Find(ShowOvertake(), "ShareButton").GetComponent<Button>().interactable);
    }

    // Facebook
    [Fact]
    public void FacebookConnectShowsNameFriendsScoresAndPhotoThenDisconnects() => Game.Run(Facebook, "FB_USER_NAME=Test Farmer");

    static void Facebook()
    {
        Game.Boot();
        var ranking = OpenRankingDialog();
        const string friends = "TabControl/Pages/FriendUser/";
        Click(ranking, friends + "TabButton");
        Click(ranking, friends + "Content/Disconnect/ConnectButton");
        // Connecting happens within the click, so the state can be checked without waiting.
        Assert.True(G.MainContext.IsConnectFacebook);
        Assert.Equal("100000000000001", G.MainContext.FacebookUserId);
        Assert.Equal("Test Farmer", Text(ranking, "MyRank/FacebookNameText"));
        Assert.Equal("#sb(Connected)", Text(ranking, "MyRank/ConnectStateText"));

        ranking.Hide();                          // showing it again posts my score
        Game.Frames(1);
        ranking = OpenRankingDialog();
        Click(ranking, friends + "TabButton");
        // Slot1 of the friends list is the local player, at rank 1 with the 500 score posted when
        // the dialog was shown again.
        var slot = Find(ranking, friends + "Content/Connect/SlotList/ViewPort/Content/Slot1/Content");
        Assert.True(slot.gameObject.activeSelf);
        Assert.Equal("Test Farmer", Text(slot, "Name"));
        Assert.Equal("1", Text(slot, "Rank"));
        Assert.Equal("500", Text(slot, "AssetMoney/Text"));
        var photo = Find(Windler.Find<IfUser>(), "UserSproutSkin/Profile/Portrait/ProfileImage").GetComponent<Image>().sprite;
        // The HUD portrait uses the same sprite object as the fetched profile photo, not the
        // default one, and the list slot shares it too.
        Assert.Same(FacebookHelper.GetProfileSprite(FacebookHelper.MyId), photo);
        Assert.NotSame(FacebookHelper.GetDefaultProfileSprite(), photo);
        Assert.Same(photo, Find(slot, "ProfileImage").GetComponent<Image>().sprite);

        Click(ranking, friends + "Content/Connect/DisconnectButton");
        Assert.False(G.MainContext.IsConnectFacebook);
        // Disconnecting also clears the friend list, and the page switches back to the connect
        // button.
        Assert.Empty(FacebookHelper.FriendList);
        Assert.True(Find(ranking, friends + "Content/Disconnect/ConnectButton").gameObject.activeSelf);
        Assert.Equal("#sb(Disconnected)", Text(ranking, "MyRank/ConnectStateText"));
    }

    [Fact]
    public void AssetSharePaysItsGemsOnlyOnceAndNotOffline() =>
        Game.Run(AssetShare, "UNITY_INTERNET_REACHABILITY=NotReachable");

    static void AssetShare()
    {
        Game.Boot();
        var gem = G.MainContext.GetGem();
        Click(OpenUserDialog(), "Report/ShareButton");
        // The offline share neither connects Facebook nor pays anything.
        Assert.False(FacebookHelper.IsConnected);
        Assert.Equal(gem, G.MainContext.GetGem());

        Environment.SetEnvironmentVariable("UNITY_INTERNET_REACHABILITY", "ReachableViaLocalAreaNetwork");
        var user = OpenUserDialog();
        // Once online, the reward badge shows that the one-time reward is still open.
        Assert.True(Find(user, "Report/ShareReward").gameObject.activeSelf);
        Click(user, "Report/ShareButton");
        Assert.Null(Open<IfUserDialog>());
        Assert.Equal(gem + 3, G.MainContext.GetGem());
        Game.Frames(1);
        user = OpenUserDialog();
        Assert.False(Find(user, "Report/ShareReward").gameObject.activeSelf);
        // A third click after the reward has been paid changes no gems, yet it counts as a share:
        // TotalSnsShare is 2 from the two online clicks, and the offline click is not counted.
        Click(user, "Report/ShareButton");
        Assert.Equal(gem + 3, G.MainContext.GetGem());
        Assert.Equal(2, G.MainContext.TotalSnsShare);
    }

    // The wait dialog closes as soon as the cloud answers; it stays under the dialog root until the frame ends.
    static string WaitMessage()
    {
        Assert.Null(Open<IfWaitDialog>());
        return Text(G.UiManager.GuiDialogRoot.GetComponentInChildren<IfWaitDialog>(), "Popup/Text");
    }

    // Saves to the cloud from UserDialog, spends gems, then loads the cloud save back through its confirm dialog;
    // gives the wait dialog's last message.
    static string CloudSaveSpendAndLoad()
    {
        var gem = G.MainContext.GetGem();
        Click(OpenUserDialog(), "Config/SaveButton");
        // Two frames let the save finish before the gem balance is changed.
        Game.Frames(2);
        // Spending 10 gems after saving makes the load visible: the balance goes back to its value
        // before spending only if the cloud save replaced the game state.
        G.MainContext.DecGem(10);
        Click(Open<IfUserDialog>(), "Config/LoadButton");
        Click(Open<IfConfirmDialog>(), "OkButton");
        var message = WaitMessage();
        Assert.Equal(gem, G.MainContext.GetGem());
        return message;
    }

    // Cloud save and load
    [Fact]
    public void CloudSaveThenLoadRestoresTheGameThroughSavedGames() => Game.Run(CloudSaveGpgs);

    static void CloudSaveGpgs()
    {
        Game.Boot();
        Assert.Equal("#sb(LoadSuccess)", CloudSaveSpendAndLoad());
        // Outside iPhone, the saved file goes to the SavedGames folder under the persistent data
        // path.
        Assert.True(File.Exists(DataPath("SavedGames", MainContext.SaveFileName)));
    }

    [Fact]
    public void OnIPhoneCloudLoadWithoutASaveSaysNotFoundAndTheSaveGoesToICloud() =>
        Game.Run(CloudSaveICloud, "UNITY_PLATFORM=IPhonePlayer");

    static void CloudSaveICloud()
    {
        Game.Boot();
        // The balance is taken after spending, so an unchanged balance after the failed load shows
        // that nothing was loaded.
        G.MainContext.DecGem(10);
        var gem = G.MainContext.GetGem();
        Click(OpenUserDialog(), "Config/LoadButton");
        Click(Open<IfConfirmDialog>(), "OkButton");
        var message = WaitMessage();
        Assert.Equal("#sb(DocumentNotFound)", message);
        Assert.Equal(gem, G.MainContext.GetGem());

        // After the failed load, a normal save and load round trip still works, and its file goes
        // to the iCloud folder.
        Assert.Equal("#sb(LoadSuccess)", CloudSaveSpendAndLoad());
        Assert.True(File.Exists(DataPath("iCloud", MainContext.SaveFileName)));
    }

    // Country
    [Fact]
    public void RankingTakesTheServersCountryCodeAndCountryDialogChangesIt() => Game.Run(Country, "COUNTRY_CODE=KR");

    /// <summary>
    /// Compares sprite instances, so it only holds if LoadSprite returns the same object for the
    /// same name.
    /// </summary>
    static void AssertFlag(string code, IfRankingDialog ranking) => Assert.Same(
        G.ResourceManager.LoadSprite(IfCountryDialog.GetNationalFlagImageName(code)), Find(ranking, "MyRank/NationalFlagImage").GetComponent<Image>().sprite);

    static void Country()
    {
        Game.Boot();
        // The country stays empty after boot and is set from the server's COUNTRY_CODE only when
        // the ranking dialog opens.
        Assert.Equal("", G.MainContext.CountryCode);
        var ranking = OpenRankingDialog();
        Assert.Equal("KR", G.MainContext.CountryCode);
        AssertFlag("KR", ranking);
        Click(ranking, "TabControl/Pages/GlobalUser/Content/Connect/CountryButton");
        var dialog = Open<IfCountryDialog>();
        var list = Find(dialog, "CountryList").GetComponent<ScrollRect>().content;
        // The country list opens with the current code's toggle already on.
        Assert.True(list.Find("KR").GetComponent<Toggle>().isOn);
        list.Find("JP").GetComponent<Toggle>().isOn = true;
        Click(dialog, "ApplyButton");
        Assert.Null(Open<IfCountryDialog>());
        Assert.Equal("JP", G.MainContext.CountryCode);
        // Applying closes the dialog and updates both the stored code and the flag in the ranking
        // dialog that is already open.
        AssertFlag("JP", ranking);
    }

    [Fact]
    public void UnlistedCountryCodeFromTheServerBecomesTheGlobalAlliance() => Game.Run(UnlistedCountry, "COUNTRY_CODE=kr");

    static void UnlistedCountry()
    {
        Game.Boot();
        var ranking = OpenRankingDialog();
        // Lowercase "kr" matches no listed country, so the code falls back to "00".
        Assert.Equal("00", G.MainContext.CountryCode);
        AssertFlag("00", ranking);
    }

    /// <summary>
    /// Gives an empty array when the Logs folder does not exist, so "no saved logs" reads the same
    /// before the first save and after all files are sent.
    /// </summary>
    static string[] SavedLogs() => Directory.Exists(DataPath("Logs")) ? Directory.GetFiles(DataPath("Logs")) : new string[0];

    static JsonNode[] Received()
    {
        var file = Environment.GetEnvironmentVariable("ACTLOG_FILE");
        return File.Exists(file) ? File.ReadAllLines(file).Select(l => JsonNode.Parse(l)).ToArray() : new JsonNode[0];
    }

    // Frames that take some real time: the log sender paces itself by the clock.
    static void UntilInRealTime(Func<bool> condition) => Game.Until(() => { Thread.Sleep(5); return condition(); }, 3000);

    // Action logs
    [Fact]
    public void ActionLogsAreSavedOnPauseSentAfterwardAndSentInBatches() => Game.Run(ActionLogs);

    static void ActionLogs()
    {
        Game.Boot();
        // Pausing writes the pending logs to files under Logs.
        Runner.SendPause(true);
        var batches = SavedLogs().Select(f => JsonNode.Parse(File.ReadAllText(f))).ToArray();
        Assert.NotEmpty(batches);
        // Each saved batch holds between 1 and 16 logs, never an empty one.
        Assert.All(batches, b => Assert.InRange(b["Logs"].AsArray().Count, 1, 16));
        var saved = batches.SelectMany(b => b["Logs"].AsArray()).Select(l => (int)l["Rid"]).ToList();

        Runner.SendPause(false);
        // Resuming sends the saved files, and a file is removed once it has been sent, so an empty
        // folder means every batch has gone.
        UntilInRealTime(() => SavedLogs().Length == 0);
        var received = Received();
        // Each saved Rid is among the received ones; received may also hold logs sent outside
        // these files.
        Assert.Subset(received.Select(r => (int)r["Log"]["Rid"]).ToHashSet(), saved.ToHashSet());
        Assert.All(received, r => Assert.Equal(G.Version, (string)r["Ver"]));
        Assert.All(received, r => Assert.Equal(ExternalServiceManager.GetSnuid(), (string)r["Snuid"]));
        var install = received.Single(r => (int)r["Log"]["Code"] == 9);    // GameInitialize
        // A missing I0 is read as 0 before it is compared with the Install reason.
        Assert.Equal((int)MainContext.InitializeReason.Install, (int?)install["Log"]["I0"] ?? 0);

        for (var i = 0; i < 16; i++) G.MainContext.IncGem(1);    // a full batch goes at once
        UntilInRealTime(() => Received().Length > received.Length);
        // Exactly 16 logs arrive, one for each gem change, so the full batch is sent without a
        // pause.
        Assert.Equal(received.Length + 16, Received().Length);
        Assert.Contains(Received(), r => (int)r["Log"]["Code"] == 10);    // CashGemChange
        Assert.Empty(SavedLogs());
    }

    [Fact]
    public void BatchWithAWrongHashIsRefusedAndKeptForLater() => Game.Run(WrongHash);

    static void WrongHash()
    {
        var refused = false;
        // The handler is added before Boot so that the 400 failure is caught whenever it happens.
        Application.logMessageReceived += (message, stack, type) => refused |= message.Contains("SendSaveLog failed: 400");
        Game.Boot();
        Runner.SendPause(true);
        var file = SavedLogs().First();
        var batch = JsonNode.Parse(File.ReadAllText(file));
        // Replaces the batch's H field with a value that does not match its logs.
        batch["H"] = new string('0', 32);
        File.WriteAllText(file, batch.ToJsonString());
        Runner.SendPause(false);
        UntilInRealTime(() => refused);
        // The refused file stays unchanged on disk, ready to be sent again later, and nothing
        // reaches the server.
        Assert.Equal(batch.ToJsonString(), File.ReadAllText(file));
        Assert.Empty(Received());
    }

    // Network check dialog
    [Fact]
    public void OfflineRankingShowsNetworkCheckWhoseRetryClosesItOnceOnline() =>
        Game.Run(NetworkCheck, "UNITY_INTERNET_REACHABILITY=NotReachable");

    static void NetworkCheck()
    {
        Game.Boot();
        Click(Windler.Find<IfMenu>(), "LeftMenu/RankingButton");
        // Offline, the ranking button shows the network check instead of the ranking dialog.
        var check = Open<IfNetworkCheckDialog>();
        Assert.Null(Open<IfRankingDialog>());
        Click(check, "RetryButton");
        Game.Frames(25);
        Assert.NotNull(Open<IfNetworkCheckDialog>());
        // After an offline retry the check stays open, and its Wait indicator is hidden again
        // within 25 frames.
        Assert.False(Find(check, "Wait").gameObject.activeSelf);
        Environment.SetEnvironmentVariable("UNITY_INTERNET_REACHABILITY", "ReachableViaLocalAreaNetwork");
        Click(check, "RetryButton");
        // An online retry shows Wait at once, and the dialog then closes within 25 frames.
        Assert.True(Find(check, "Wait").gameObject.activeSelf);
        Game.Until(() => Open<IfNetworkCheckDialog>() == null, 25);
    }

    [Fact]
    public void OfflineCloudSaveAndLoadShowTheNetworkCheckAndLogsWaitMarkedOffline() =>
        Game.Run(OfflineCloudAndLogs, "UNITY_INTERNET_REACHABILITY=NotReachable");

    static void OfflineCloudAndLogs()
    {
        Game.Boot();
        var user = OpenUserDialog();
        foreach (var button in new[] { "Config/SaveButton", "Config/LoadButton" })
        {
            Click(user, button);
            // Offline, save and load each stop at the network check before their confirm dialog,
            // and no save folder is created.
            Assert.NotNull(Open<IfNetworkCheckDialog>());
            Assert.Null(Open<IfConfirmDialog>());
            Click(Open<IfNetworkCheckDialog>(), "CloseButton");
        }
        Assert.False(Directory.Exists(DataPath("SavedGames")));

        for (var i = 0; i < 16; i++) G.MainContext.IncGem(1);    // a full batch, kept while offline
        // 30 frames give the sender time, in which it would send the batch if it were online.
        Game.Frames(30);
        Runner.SendPause(true);
        var logs = SavedLogs().SelectMany(f => JsonNode.Parse(File.ReadAllText(f))["Logs"].AsArray()).ToArray();
        Assert.True(logs.Count(l => (int)l["Code"] == 10) >= 16);
        // Every kept log is marked Offline with 1, and none reached the server.
        Assert.All(logs, l => Assert.Equal(1, (int)l["Offline"]));
        Assert.Empty(Received());
    }
}
