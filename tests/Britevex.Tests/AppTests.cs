// App tests: save and load, language, settings and info, reset, exit, tutorial, local notifications,
// forced quit and the FPS display, then the rules they rest on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Britevex;
using UnityEngine;
using UnityEngine.iOS;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each [Fact] hands a static scenario to Game.Run, sometimes with KEY=value settings such as
/// UNITY_PLATFORM or UNITY_PERSISTENT_DATA_PATH. Most scenarios boot the game with Game.Boot and
/// then drive it through Runner frames, pauses, scene loads and simulated key presses. Buttons are
/// pressed by invoking onClick directly, and dialogs are fetched with
/// G.UiManager.FindFromDialogRoot, so no hit testing takes part. Results are read from MainContext,
/// from the save file decrypted out of the persistent data folder, and from log lines gathered by
/// CaptureLog.
/// </summary>
public class AppTests
{
    /// <summary>
    /// Table key passed to FarmlandData.Table.Get and GetFarmland by every test that buys a
    /// farmland.
    /// </summary>
    const int Wheat = 100101001;

    static string DataFile(string name) => Path.Combine(Application.persistentDataPath, name);
    /// <summary>
    /// FromXorEncrypt gives null for an empty or non-base64 file (see Cipher), so a damaged save
    /// makes callers that read a member of the result throw.
    /// </summary>
    static SaveData SavedFile() => SaveData.FromXorEncrypt(File.ReadAllText(DataFile(MainContext.SaveFileFullName)));
    static void WriteSave(string name, SaveData data) => File.WriteAllText(DataFile(name), SaveData.ToXorEncrypt(data));
    /// <summary>
    /// Invokes the listeners directly, so whether the button is active or interactable is never
    /// checked.
    /// </summary>
    static void Click(Transform root, string path) => root.Find(path).GetComponent<Button>().onClick.Invoke();
    /// <summary>
    /// Find on a blank GUI object creates missing children blank instead of returning null, so a
    /// wrong path can yield an empty text rather than an exception.
    /// </summary>
    static Transform Gui(string path) => GameObject.Find("GUI").transform.Find("GUICanvas/" + path);
    static void Click(string path) => Gui(path).GetComponent<Button>().onClick.Invoke();
    static string TextOf(string path) => Gui(path).GetComponent<Text>().text;

    /// <summary>
    /// Returns null if the click did not open the user dialog.
    /// </summary>
    static IfUserDialog OpenUserDialog()
    {
        Click("User/UserSproutSkin/Profile/UserDialogButton");
        return G.UiManager.FindFromDialogRoot<IfUserDialog>();
    }

    /// <summary>
    /// The handler is never removed, so the list keeps growing with every message after the call;
    /// take it just before the step under test, or Clear it as AndroidNotifications does.
    /// </summary>
    static List<string> CaptureLog()
    {
        var lines = new List<string>();
        Application.logMessageReceived += (message, stack, type) => lines.Add(message);
        return lines;
    }

    // Buys the first farmland and lets the game's loop finish its build.
    static Farmland BuildWheat()
    {
        Assert.True(G.MainContext.BuyFarmland(FarmlandData.Table.Get(Wheat)));
        var farmland = G.MainContext.GetFarmland(Wheat);
        // A build span of 1e6 s lets the next update end the build instead of waiting the real
        // build time; Game.Until then waits for the Working state.
        farmland.GetWorkData().BuildTimeSpanSecond = 1e6f;
        Game.Until(() => farmland.GetWorkData().State == Farmland.WorkState.Working);
        return farmland;
    }

    // Local save and load
    [Fact] public void PauseSavesEncryptedFileAndResumeReloadsItWithOfflineCatchUp() => Game.Run(SaveAndLoad);

    static void SaveAndLoad()
    {
        Game.Boot();
        var mc = G.MainContext;
        var farmland = BuildWheat();
        var gem = mc.GetGem();
        mc.IncGem(7, false);
        // Pausing writes the save. The check proves the 7 gems added just before reached the file,
        // and that a SaveData_*.dat backup was written beside it.
        Runner.SendPause(true);
        Assert.Equal(gem + 7, SavedFile().CashGem);
        Assert.NotEmpty(Directory.GetFiles(Application.persistentDataPath, "SaveData_*.dat"));

        // An hour away: the resume reloads the file (the unsaved 100 gems are gone) and fills the warehouse.
        var saved = SavedFile();
        // Moving SaveTime an hour back and writing the file again makes the resume treat the game
        // as an hour offline.
        saved.SaveTime = DateTime.UtcNow.AddHours(-1).Ticks;
        WriteSave(MainContext.SaveFileFullName, saved);
        mc.IncGem(100, false);
        Runner.SendPause(false);
        Assert.Equal(gem + 7, mc.GetGem());
        farmland = mc.GetFarmland(Wheat);
        Assert.True(farmland.GetWarehouse().IsFull);
        Assert.Equal(Farmland.WorkState.WarehouseFull, farmland.GetWorkData().State);

        // Leaving the game scene saves too.
        mc.IncGem(1, false);
        // One frame lets the scene change run; the saved gem count then includes the single gem
        // added after the resume.
        Runner.LoadScene("PatchScene");
        Runner.Frame(0.1f);
        Assert.Equal(gem + 8, SavedFile().CashGem);
    }

    // A restart on the same data folder while the auto-tap buff runs keeps the buff and taps the current farmland.
    [Fact]
    public void RestartWithAnActiveAutoTapBuffKeepsTheBuffAndTaps()
    {
        // Both runs share this folder, so the second boot loads what the first run saved at its
        // pause.
        var dir = Directory.CreateTempSubdirectory("britevex-").FullName;
        Game.Run(SaveWithAutoTap, "UNITY_PERSISTENT_DATA_PATH=" + dir);
        Game.Run(RestartWithAutoTap, "UNITY_PERSISTENT_DATA_PATH=" + dir);
    }

    static void SaveWithAutoTap()
    {
        Game.Boot();
        BuildWheat();
        Game.Frames(3); // the farmland's page is shown: only the restart meets the buff before it
        // The buff the restart later reads back as IsAutoTap.
        G.MainContext.AttachBuff(400104002);
        Runner.SendPause(true);
    }

    static void RestartWithAutoTap()
    {
        Game.Boot();
        Assert.True(G.MainContext.GetBuff().IsAutoTap);
        var work = G.MainContext.GetFarmland(Wheat).GetWorkData();
        var start = work.ProductTimeSpanSecond;
        var clock = System.Diagnostics.Stopwatch.StartNew();
        Game.Frames(20);
        // Product time must outrun the wall-clock time of the 20 frames by over 1.4 s, so the gain
        // comes from taps and not from time passing alone.
        Assert.True(work.ProductTimeSpanSecond - start > clock.Elapsed.TotalSeconds + 1.4, start + " -> " + work.ProductTimeSpanSecond);

        // The buff bought again restarts the tapping, which still taps once each half second.
        G.MainContext.AttachBuff(400104002);
        start = work.ProductTimeSpanSecond;
        clock.Restart();
        Game.Frames(20);
        // Bounded on both sides: a re-bought buff must neither stop the tapping nor make it tap
        // faster.
        Assert.InRange(work.ProductTimeSpanSecond - start - clock.Elapsed.TotalSeconds, 1.4, 2.6);
    }

    // Language
    [Fact] public void LanguageDialogSwitchesToKoreanThroughPatchScene() => Game.Run(Language);

    static void Language()
    {
        Game.Boot();
        Click(OpenUserDialog().transform, "Config/LanguagesButton");
        var dialog = G.UiManager.FindFromDialogRoot<IfLanguageDialog>();
        // Through the Toggle stub this also turns off any other toggle that is on in the same
        // group.
        dialog.transform.Find("CountryList/Korean").GetComponent<Toggle>().isOn = true;
        var scene = G.ActiveSceneObject;
        Click(dialog.transform, "ApplyButton");
        // The font pack comes over real HTTP within 30 s of game time: these frames keep near real time.
        while (G.ActiveSceneObject == scene || !(G.ActiveSceneObject is GameSceneObject))
        {
            // The loop ends only once the scene object has changed and is a GameSceneObject again,
            // so stopping in the patch scene does not end it.
            Runner.Frame(0.1f);
            System.Threading.Thread.Sleep(20);
        }
        // The language is checked only after the game has started again in the new scene.
        Game.Until(() => G.MainContext.IsGameStarted);
        Assert.Equal(Britevex.Language.Korean, G.MainContext.Language);
        // The Language file holds the enum name as plain text.
        Assert.Equal("Korean", File.ReadAllText(DataFile("Language")));
        Assert.Equal("NotoSansKR-Regular", G.ResourceManager.LoadFont(Britevex.Language.Korean).name);
        Game.Until(() => TextOf("Tutorial/Root/MessageBox/Text") == "여기를 눌러 첫 사업을 시작하세요!");

        G.MainContext.Language = Britevex.Language.Arabic; // a wrapped Arabic text keeps what follows its colour tag
        // The Text component must already be on the object before TextLocalizer is added, because
        // the assertion reads it back through TextUi.
        var label = new GameObject("Label").AddComponent<Text>().gameObject.AddComponent<TextLocalizer>();
        label.ArabicWidth = 100f;
        label.Text = "a <color=#fff>b</color> c";
        Assert.Equal("a <color=#fff>b</color> c", label.TextUi.text);
    }

    [Fact] public void LanguageStaysWhenOfflineAndTheNetworkCheckShows() => Game.Run(LanguageOffline, "UNITY_INTERNET_REACHABILITY=NotReachable");

    static void LanguageOffline()
    {
        Game.Boot();
        Click(OpenUserDialog().transform, "Config/LanguagesButton");
        var dialog = G.UiManager.FindFromDialogRoot<IfLanguageDialog>();
        dialog.transform.Find("CountryList/Korean").GetComponent<Toggle>().isOn = true;
        Click(dialog.transform, "ApplyButton");
        // Without a network the apply stops at the network check: the language stays English and
        // no Language file is written.
        Assert.NotNull(G.UiManager.FindFromDialogRoot<IfNetworkCheckDialog>());
        Assert.Equal(Britevex.Language.English, G.MainContext.Language);
        Assert.False(File.Exists(DataFile("Language")));
    }

    // Settings and info
    [Fact] public void UserDialogTogglesSoundAndOpensHelpPagesAndReview() => Game.Run(SettingsAndInfo);

    static void SettingsAndInfo()
    {
        Game.Boot();
        var log = CaptureLog();
        var user = OpenUserDialog().transform;
        // The button flips mute each time: the first click sets volume 0 and the label OFF, and
        // the second sets volume back to 1.
        Click(user, "Config/SoundButton");
        Assert.True(G.MainContext.IsMute);
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal("OFF", user.Find("Config/SoundButton/Text").GetComponent<Text>().text);
        Click(user, "Config/SoundButton");
        Assert.Equal(1f, AudioListener.volume);

        Click(user, "Config/OfficialPageButton");
        // OpenURL calls are checked only as log lines of the form "Application.OpenURL: " plus the
        // URL.
        Assert.Contains("Application.OpenURL: " + GameConst.Data.FacebookPageUrl, log);
        Click(user, "Config/HelpButton");
        Click(G.UiManager.FindFromDialogRoot<IfHelpDialog>().transform, "MailButton");
        Assert.Contains(log, l => l.StartsWith("Application.OpenURL: mailto:support@helpdesk.example"));

        G.UiManager.HideModalAll();
        G.MainContext.IncMyAsset(10000);
        // The asset gain comes first, and this call is then expected to open the review dialog.
        G.MainContext.TryShowWriteReviewDialog();
        Click(G.UiManager.FindFromDialogRoot<IfWriteReviewDialog>().transform, "MoveButton");
        Assert.Contains("Application.OpenURL: " + GameConst.Data.GoogleAppStoreReviewUrl, log);
        Assert.Null(G.UiManager.FindFromDialogRoot<IfWriteReviewDialog>());
        // After MoveButton a second try shows nothing, so the review dialog is offered only once.
        G.MainContext.TryShowWriteReviewDialog();
        Assert.Null(G.UiManager.FindFromDialogRoot<IfWriteReviewDialog>());
    }

    // Game reset
    [Fact] public void GameResetDialogStartsAFreshGame() => Game.Run(Reset);

    static void Reset()
    {
        Game.Boot();
        var mc = G.MainContext;
        BuildWheat();
        mc.IncGem(50);
        // Gems, a farmland and tutorial step 7 give the reset something to undo, both in memory
        // and in the saved file.
        mc.TutorialIndex = 7;
        Click(OpenUserDialog().transform, "Config/GameResetButton");
        Click(G.UiManager.FindFromDialogRoot<IfGameResetDialog>().transform, "ResetButton");
        Assert.Equal(0, G.UiManager.GetModalCount());
        Assert.Equal(GameConst.Data.SeedGem, mc.GetGem());
        Assert.Equal(GameConst.Data.SeedMoney, mc.GetReadyMoney());
        Assert.Equal(0, mc.GetFarmlandCount());
        Assert.Equal(0, mc.TutorialIndex);
        var saved = SavedFile();
        Assert.Equal(GameConst.Data.SeedGem, saved.CashGem);
        // FarmlandList may be null in a fresh save, so it is compared as an empty list.
        Assert.Empty(saved.FarmlandList ?? new List<FarmlandSaveData>());
    }

    // Exit
    [Fact] public void EscapeClosesTopDialogThenExitDialogQuits() => Game.Run(Exit);

    static void Exit()
    {
        Game.Boot();
        OpenUserDialog();
        // Each key press needs a frame to be read. The first Escape closes the user dialog, the
        // next opens the exit dialog, CloseButton leaves the game running, and only OkButton sets
        // QuitRequested.
        Input.SimulateKeyPress(KeyCode.Escape);
        Game.Frames(1);
        Assert.Equal(0, G.UiManager.GetModalCount());
        Input.SimulateKeyPress(KeyCode.Escape);
        Game.Frames(1);
        var exit = G.UiManager.FindFromDialogRoot<IfExitDialog>();
        Click(exit.transform, "CloseButton");
        Assert.False(Runner.QuitRequested);
        Input.SimulateKeyPress(KeyCode.Escape);
        Game.Frames(1);
        Click(G.UiManager.FindFromDialogRoot<IfExitDialog>().transform, "OkButton");
        Assert.True(Runner.QuitRequested);
    }

    // Tutorial
    [Fact] public void TutorialLeadsTheFirstPurchaseAndSavesItsStep() => Game.Run(Tutorial);

    static void Tutorial()
    {
        Game.Boot();
        // English is the language with no Language file, as the offline test shows.
        Game.Until(() => TextOf("Tutorial/Root/MessageBox/Text") == "Tap here to start your first business!");
        // The empty farmland item is an instantiated prefab, hence "(Clone)" in its name.
        Click("Farmland/FarmlandList/Content/EmptyFarmlandItem(Clone)/Farmland/AddFarmlandButton");
        Game.Until(() => G.MainContext.TutorialIndex == 1);
        // Nothing is laid out headless, so the dialog's items stay in the GUI object pool.
        Click(GameObject.Find("GuiObjectPool").transform, "FarmlandWheat/BuyButton");
        // A pause right after step 2 must write that step into the save.
        Game.Until(() => G.MainContext.TutorialIndex == 2);
        Runner.SendPause(true);
        Assert.Equal(2, SavedFile().TutorialIndex);
    }

    // Local notifications
    [Fact] public void PauseSchedulesIosRemindersAndResumeCancelsThem() => Game.Run(Notifications, "UNITY_PLATFORM=IPhonePlayer");

    /// <summary>
    /// UNITY_PLATFORM=IPhonePlayer sends the reminders to NotificationServices; the farmland is
    /// bought but not built, so a construction reminder is due.
    /// </summary>
    static void Notifications()
    {
        Game.Boot();
        Assert.True(G.MainContext.BuyFarmland(FarmlandData.Table.Get(Wheat)));
        Runner.SendPause(true);
        var scheduled = NotificationServices.scheduledLocalNotifications;
        // Sorted first because the order of scheduling is not what is being tested; each entry is
        // the alert body and the badge number.
        Assert.Equal(new[] { "Construction is complete!:0", "Your warehouse is full. Time to sell!:1" },
            scheduled.Select(n => n.alertBody + ":" + n.applicationIconBadgeNumber).OrderBy(s => s));
        Assert.All(scheduled, n => Assert.True(n.fireDate > DateTime.Now));
        Runner.SendPause(false);
        // In the stub, CancelAllLocalNotifications empties the scheduled list, so an empty list
        // shows that the resume cancelled the reminders.
        Assert.Empty(NotificationServices.scheduledLocalNotifications);
    }

    // Forced quit
    [Fact] public void UnhandledExceptionShowsForcedQuitWithItsName() => Game.Run(ForcedQuit);

    static IEnumerator Throw(Exception e)
    {
        // Yielding once makes the exception escape in a later frame instead of inside
        // StartCoroutine.
        yield return null;
        throw e;
    }

    // An exception escapes a game coroutine; the frames run without Game.Until, which stops at a forced quit.
    static Transform ForceQuit(Exception e)
    {
        G.ApplicationComponent.StartCoroutine(Throw(e));
        // Three 0.1 s frames give the coroutine time to throw and the panel time to show.
        for (var i = 0; i < 3; i++) Runner.Frame(0.1f);
        return Gui("ForcedQuit");
    }

    static void ForcedQuit()
    {
        Game.Boot();
        var log = CaptureLog();
        var panel = ForceQuit(new InvalidOperationException("boom"));
        Assert.StartsWith("InvalidOperationException: boom", G.ForcedQuitMessage);
        Assert.Equal("An unknown error occurred", panel.Find("Frame/MessageText").GetComponent<Text>().text);
        Assert.Equal("(InvalidOperationException)", panel.Find("Frame/ExceptionNameText").GetComponent<Text>().text);
        // An exception type with no handled message keeps HandledOption hidden and the default
        // options shown.
        Assert.False(panel.Find("Frame/HandledOption").gameObject.activeSelf);
        Click(panel, "Frame/DefaultOption/HelpButton");
        // The help mail link carries the exception message.
        Assert.Contains(log, l => l.StartsWith("Application.OpenURL: mailto:") && l.Contains("boom"));
        Click(panel, "Frame/DefaultOption/QuitButton");
        Assert.True(Runner.QuitRequested);
    }

    // FPS display
    [Fact] public void FpsDisplayShowsFrameRateInDevelopmentBuild() => Game.Run(Fps, "UNITY_DEVELOPMENT_BUILD=1");

    static void Fps()
    {
        Game.Boot();
        Game.Frames(3);
        // 10.00 frames per second is 0.1 s per frame; UNITY_DEVELOPMENT_BUILD=1 turns the display
        // on.
        Assert.StartsWith("FPS:10.00 (v" + G.Version + ")", TextOf("FpsDisplay"));
    }

    [Fact] public void FpsDisplayStaysBlankInReleaseBuild() => Game.Run(NoFps);

    static void NoFps()
    {
        Game.Boot();
        Game.Frames(3);
        Assert.Equal(string.Empty, TextOf("FpsDisplay"));
    }

    [Fact] public void HandledExceptionShowsItsMessageAndStopsSavesAndReminders() => Game.Run(HandledException);

    static void HandledException()
    {
        Game.Boot();
        BuildWheat();
        var log = CaptureLog();
        // An IOException with this message is handled: it gets the storage message and only
        // HandledOption.
        var panel = ForceQuit(new IOException("Disk full"));
        Assert.Equal("The device storage is full. Free some space and restart the game.", panel.Find("Frame/MessageText").GetComponent<Text>().text);
        Assert.True(panel.Find("Frame/HandledOption").gameObject.activeSelf);
        Assert.False(panel.Find("Frame/DefaultOption").gameObject.activeSelf);
        // The file is read before the change, so an identical file after the pause shows that
        // saving stopped once the panel appeared.
        var saved = File.ReadAllText(DataFile(MainContext.SaveFileFullName));
        G.MainContext.IncGem(5);
        Runner.SendPause(true);
        Assert.Equal(saved, File.ReadAllText(DataFile(MainContext.SaveFileFullName)));
        // No SetNotification line shows that the reminders stopped too.
        Assert.DoesNotContain(log, l => l.Contains("SetNotification"));
        // With the panel up, Escape opens no exit dialog.
        Input.SimulateKeyPress(KeyCode.Escape);
        Runner.Frame(0.1f);
        Assert.Equal(0, G.UiManager.GetModalCount());
    }

    [Fact] public void AndroidRemindersGoThroughTheBridgeInMilliseconds() => Game.Run(AndroidNotifications);

    static void AndroidNotifications()
    {
        Game.Boot();
        Assert.True(G.MainContext.BuyFarmland(FarmlandData.Table.Get(Wheat)));
        var log = CaptureLog();
        Runner.SendPause(true);
        var build = GameCalculator.CalcFarmlandBuildSecond(FarmlandData.Table.Get(Wheat), 1);
        // The delay passes the calculated level-1 build seconds times 1000, that is milliseconds.
        Assert.Contains(log, l => l.Contains("UnityNotificationManager.SetNotification(2, " + build * 1000 + ", "));
        Assert.Contains(log, l => l.Contains("UnityNotificationManager.SetNotification(4, ") && l.Contains("Your warehouse is full"));
        // Cleared so the resume assertions see only lines logged after it.
        log.Clear();
        Runner.SendPause(false);
        Assert.Contains(log, l => l.EndsWith("UnityNotificationManager.CancelAllNotification()"));
        Assert.Contains(log, l => l.EndsWith("UnityNotificationManager.ClearLocalNotifications()"));

        // The x2 speed buff's last 20 s do 40 s of the 99.5 s left to fill the warehouse (the tutorial's 10 s cycle): 79.5 s.
        var work = G.MainContext.GetFarmland(Wheat).GetWorkData();
        // As in BuildWheat, this ends the build on the next update.
        work.BuildTimeSpanSecond = 1e6f;
        Game.Until(() => work.State == Farmland.WorkState.Working);
        G.MainContext.AttachBuff(400102001);
        G.MainContext.GetBuff().ElapsedTime = 40f;
        work.ProductTimeSpanSecond = 0.5f;
        Runner.SendPause(true);
        // The comment above traces 79.5 s; 79000 shows the delay is cut to whole seconds before
        // the times-1000.
        Assert.Contains(log, l => l.Contains("UnityNotificationManager.SetNotification(4, 79000, "));
    }

    [Fact] public void SaveCipherAndBsonRoundTripAndRejectDamage() => Game.Run(Cipher);

    static void Cipher()
    {
        // Covers decimals, enum-keyed dictionaries and a list, so the BSON round trip meets each
        // of these.
        var data = new SaveData
        {
            Version = 3, CashGem = 1234.5m, MyAsset = 123456789012345m, CountryCode = "KR", TutorialIndex = 7,
            AchievementValueTable = new Dictionary<AchievementType, decimal> { [AchievementType.Sell] = 42 },
            LeaguePromotionRewardStateTable = new Dictionary<League.T, LeaguePromotionRewardState> { [League.T.Millionaire] = LeaguePromotionRewardState.Rewarded },
            UsedTagList = new List<string> { "PDI5" },
        };
        var text = SaveData.ToXorEncrypt(data);
        var bytes = Convert.FromBase64String(text);
        var plain = SaveData.ToBsonArray(data);
        // The encrypted bytes are the plain BSON plus 4 more bytes.
        Assert.Equal(plain.Length + 4, bytes.Length);
        // After the first four bytes the content differs from plain BSON, so the payload is not
        // stored in clear.
        Assert.NotEqual(plain, bytes.Skip(4));
        var back = SaveData.FromXorEncrypt(text);
        // Both sides are compared through ToJson, which includes the dictionaries and the list.
        Assert.Equal(SaveData.ToJson(data), SaveData.ToJson(back));
        // Damaged input gives null instead of throwing.
        Assert.Null(SaveData.FromXorEncrypt(string.Empty));
        Assert.Null(SaveData.FromXorEncrypt("not base64!"));
    }

    [Fact] public void OldSaveVersionsMigrateToTheCurrentOne() => Game.Run(Migration);

    static void Migration()
    {
        Game.Boot();
        var farmland = BuildWheat();
        // Products give the warehouse keys that load reads back as spoil ticks.
        farmland.GetWarehouse().AddProduct(0, 2);
        Assert.True(G.MainContext.Save());
        var current = SavedFile();
        // Tick bounds: a v3 file keeps its keys before soon, while v2 and v1 files push them past
        // far.
        var soon = DateTime.UtcNow.AddDays(3).Ticks;
        var far = DateTime.UtcNow.AddDays(36000).Ticks;
        Func<int, int, (int tutorial, long spoil)> load = (version, tutorial) =>
        {
            // data is the same object as current, not a copy, so only Version and TutorialIndex
            // change between writes.
            var data = current;
            data.Version = version;
            data.TutorialIndex = tutorial;
            WriteSave(MainContext.SaveFileFullName, data);
            Assert.True(G.MainContext.Load());
            return (G.MainContext.TutorialIndex, G.MainContext.GetFarmland(Wheat).GetWarehouse().GetProductList.Keys.Max());
        };
        var v3 = load(3, 10);
        Assert.True(v3.tutorial == 10 && v3.spoil < soon);
        var v2 = load(2, 10);
        Assert.True(v2.tutorial == 10 && v2.spoil > far);
        // Version 1 moves the tutorial past the four steps added at 8, then takes the version 2 step too.
        var v1 = load(1, 10);
        Assert.True(v1.tutorial == 14 && v1.spoil > far);
        Assert.Equal(IfTutorial.TutorialMaxStep, load(1, 16).tutorial);
        // Step 7 lies before the steps added at 8, so version 1 leaves it as it is.
        Assert.Equal(7, load(1, 7).tutorial);
    }

    [Fact] public void DamagedSaveFileIsRestoredFromTheNewestUsableBackup() => Game.Run(Restore);

    static void Restore()
    {
        // Files are written before Game.Boot so the boot meets the damaged main save and the
        // backups.
        var main = DataFile(MainContext.SaveFileFullName);
        // Names differ only in the last digit, so i = 6 is the newest backup.
        Func<int, string> backup = i => DataFile("SaveData_2020010100000" + i + ".dat");
        var good = new SaveData { MyAsset = 500, ReadyMoney = 500, UnlockEmptyFarmlandCount = 1 };
        for (var i = 0; i < 7; i++)
        {
            good.CashGem = i;
            File.WriteAllText(backup(i), SaveData.ToXorEncrypt(good));
        }
        // An empty main file makes the boot restore from the newest backup (CashGem 6); afterwards
        // the two oldest of the seven are gone.
        File.WriteAllText(main, string.Empty);
        Game.Boot();
        Assert.Equal(6, G.MainContext.GetGem());
        Assert.False(File.Exists(backup(0)) || File.Exists(backup(1)));

        Action dropBackups = () => Array.ForEach(Directory.GetFiles(Application.persistentDataPath, "SaveData_*.dat"), File.Delete);
        dropBackups();
        good.CashGem = 88;
        File.WriteAllText(backup(0), SaveData.ToXorEncrypt(good));
        // The newest backup is empty, so the restore falls back to backup 0, and the main file
        // becomes an exact copy of it.
        File.WriteAllText(backup(1), string.Empty);
        File.WriteAllText(main, string.Empty);
        Assert.True(G.MainContext.SaveFileRestore());
        Assert.Equal(File.ReadAllText(backup(0)), File.ReadAllText(main));

        // With the main file damaged, Load recovers from the still-usable backup 0.
        File.WriteAllText(backup(1), "damaged");
        File.WriteAllText(main, "damaged");
        Assert.True(G.MainContext.Load());
        Assert.Equal(88, G.MainContext.GetGem());

        // With no backups, Load fails on a damaged main file and SaveFileRestore fails on an empty
        // one.
        dropBackups();
        File.WriteAllText(main, "damaged");
        Assert.False(G.MainContext.Load());
        File.WriteAllText(main, string.Empty);
        Assert.False(G.MainContext.SaveFileRestore());
    }

    [Fact] public void UiManagerKeepsModalStackOrderAndMinimizedDialogs() => Game.Run(ModalStack);

    static void ModalStack()
    {
        Game.Boot();
        var ui = G.UiManager;
        var first = ui.ShowModalPrefabByName("HelpDialog");
        // A prefab already shown gives null unless MultiDialog is passed.
        Assert.Null(ui.ShowModalPrefabByName("HelpDialog"));
        var second = ui.ShowModalPrefabByName("HelpDialog", UiManager.ModalOption.MultiDialog);
        var minimized = ui.ShowModalPrefabByName("ExitDialog", UiManager.ModalOption.Minimize);
        // Of the three dialogs, two count as modal; the minimized one counts only under
        // GetModalCount(true).
        Assert.Equal(2, ui.GetModalCount());
        Assert.Equal(1, ui.GetModalCount(true));
        Assert.False(minimized.Dialog.gameObject.activeSelf);

        // HideLastModal passes over the minimized dialog, though it was shown last, and hides the
        // second help dialog.
        ui.HideLastModal();
        Assert.False(second.Visible);
        Assert.True(first.Visible && minimized.Visible);
        ui.ShowMinimizeModal();
        Assert.True(minimized.Dialog.gameObject.activeSelf);
        Assert.Equal(0, ui.GetModalCount(true));
        // Once restored, the formerly minimized dialog is the last one and is hidden.
        ui.HideLastModal();
        Assert.False(minimized.Visible);

        var hidden = new List<object>();
        first.Hidden = (dialog, value) => hidden.Add(value);
        // Hidden fires once with the first value; the second Hide is ignored and ReturnValue keeps
        // "done".
        first.Dialog.Hide("done");
        first.Dialog.Hide("again");
        Assert.Equal(new object[] { "done" }, hidden);
        Assert.Equal("done", first.ReturnValue);
        // The dialog is destroyed only after a frame.
        Game.Frames(1);
        Assert.True(first.Dialog == null);
        Assert.Equal(0, ui.GetModalCount());
    }

    [Fact] public void StringHelperFormatsUnitsAndTimeSpans() => Game.Run(Formats);

    static void Formats()
    {
        Game.Boot();
        // Below a million, numbers are grouped with commas. From a million on, four digits and a
        // unit are kept, cut rather than rounded: 1234999 gives 1.234 M, not 1.235 M.
        Assert.Equal("999,999", StringHelper.NumberToUnitFormat(999999));
        Assert.Equal("1 M", StringHelper.NumberToUnitFormat(1000000));
        Assert.Equal("1.234 M", StringHelper.NumberToUnitFormat(1234999));
        Assert.Equal("12.34 M", StringHelper.NumberToUnitFormat(12345678));
        Assert.Equal("123.4 M", StringHelper.NumberToUnitFormat(123456789));
        Assert.Equal("1.234 B", StringHelper.NumberToUnitFormat(1234567890));
        Assert.Equal("-1.234 M", StringHelper.NumberToUnitFormat(-1234567));
        // About 1.23e28 takes unit O, and decimal.MaxValue gives MAX.
        Assert.Equal("12.34 O", StringHelper.NumberToUnitFormat(12345678901234567890123456789m));
        Assert.Equal("MAX", StringHelper.NumberToUnitFormat(decimal.MaxValue));
        // isZeroTrim: false keeps trailing zeros.
        Assert.Equal("1.200 M", StringHelper.NumberToUnitFormat(1200000, isZeroTrim: false));
        // With 4 as the second argument, 12345 already takes the K unit.
        Assert.Equal("12.34 K", StringHelper.NumberToUnitFormat(12345, 4));
        // Only the two largest units are kept, zero is "0s", and a negative span gets a "- "
        // prefix.
        Assert.Equal("1d 2h", StringHelper.TimeSpanToString(new TimeSpan(1, 2, 3, 4)));
        Assert.Equal("2h 5m", StringHelper.TimeSpanToString(new TimeSpan(2, 5, 9)));
        Assert.Equal("1m 5s", StringHelper.TimeSpanToString(TimeSpan.FromSeconds(65)));
        Assert.Equal("0s", StringHelper.TimeSpanToString(TimeSpan.Zero));
        Assert.Equal("- 1m 5s", StringHelper.TimeSpanToString(TimeSpan.FromSeconds(-65)));
    }
}
