/*
 * Runs the game from LogoScene and checks where the start ends: a normal start reaches GameScene
 * with a started game and no farmland, while a missing item data table stops it in PatchScene
 * showing its restart message.
 */
using System;
using System.IO;
using Britevex;
using UnityEngine;
using Xunit;

public class StartTests
{
    // The start: LogoScene -> PatchScene -> GameScene through the host's scene table, a new game on a fresh data folder.
    [Fact]
    public void StartReachesGameSceneWithANewGame() => Game.Run(Start);

    static void Start()
    {
        Game.Boot();
        Assert.Equal("GameScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(G.MainContext.IsGameStarted);
        Assert.Empty(G.MainContext.GetFarmlandList());
    }

    [Fact]
    public void PatchSceneStopsWithItsMessageWhenTheGameDataFailsToLoad() => Game.Run(FailedLoad);

    static void FailedLoad()
    {
        var table = Path.Combine(AppContext.BaseDirectory, "Resources", "GameData", "ItemDataTable.json");
        // Renaming the table makes the game data fail to load, and the finally block puts it back
        // for the other tests even when the wait fails.
        File.Move(table, table + ".off");
        try
        {
            Program.RegisterScenes();
            Runner.LoadScene("LogoScene");
            Game.Until(() => Windler.Find<IfLoading>()?.transform.Find("ProgressBar/Text").GetComponent<TextLocalizer>().Text == "Please exit the app and restart");
            // 100 more frames show that the start stays in PatchScene and does not move on.
            Game.Frames(100);
        }
        finally
        {
            File.Move(table + ".off", table);
        }
        Assert.Equal("PatchScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }
}
