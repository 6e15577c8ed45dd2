using Britevex;
using UnityEngine;
using Xunit;

public class StartTests
{
    // Job 1: LogoScene -> PatchScene -> GameScene through the host's scene table, a new game on a fresh data folder.
    [Fact]
    public void StartReachesGameSceneWithANewGame() => Game.Run(Start);

    static void Start()
    {
        Game.Boot();
        Assert.Equal("GameScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(G.MainContext.IsGameStarted);
        Assert.Empty(G.MainContext.GetFarmlandList());
    }
}
