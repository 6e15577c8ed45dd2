using Britevex;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartReachesGameSceneWithANewGame() => Game.Run(Start);

    static void Start()
    {
        Game.Boot();
        Assert.Equal("GameScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }
}
