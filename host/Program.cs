// The start: plays Unity's part for the game. Registers the game's three scenes with the root objects
// and components each holds (named as the code finds them), loads LogoScene and runs the player loop
// until Application.Quit() or the seconds given as the one argument, then sends OnApplicationPause(true)
// and OnApplicationQuit. Logs go to the console.
using System;
using System.Globalization;
using Britevex;
using PathologicalGames;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>
    /// Each AddScene call gives a scene name, its build index and a callback that adds that scene's
    /// objects. Runner.Add takes a hierarchy path followed by the component types for the object at
    /// that path.
    /// </summary>
    public static void RegisterScenes()
    {
        Runner.AddScene("LogoScene", 0, () =>
        {
            Runner.Add("LogoSceneObject", typeof(LogoSceneObject));
            Runner.Add("GuiCamera", typeof(Camera));
            Runner.Add("GUI/GUICanvas/Logo", typeof(Animation));
        });
        Runner.AddScene("PatchScene", 1, () =>
        {
            Runner.Add("PatchSceneObject", typeof(PatchSceneObject));
            Runner.Add("GuiCamera", typeof(Camera));
            // Dialog is added with no component types, unlike the other entries, both here and in
            // GameScene.
            Runner.Add("GUI/GUICanvas/Dialog");
            // One object can carry several components: Loading gets both a Canvas and an
            // IfLoading.
            Runner.Add("Loading", typeof(Canvas), typeof(IfLoading));
        });
        Runner.AddScene("GameScene", 2, () =>
        {
            Runner.Add("GameSceneObject", typeof(GameSceneObject));
            Runner.Add("MainSystem", typeof(MainSystem));
            Runner.Add("GuiCamera", typeof(Camera));
            Runner.Add("GuiObjectPool", typeof(GuiObjectPool));
            Runner.Add("Fx", typeof(SpawnPool));
            // Add returns the object, so its fields can be wired here. transform.Find looks only
            // at direct children, so Normal and Debuff must sit directly under Background, or
            // .gameObject fails on the null result.
            var background = Runner.Add("GUI/GUICanvas/Background", typeof(IfBackground)).GetComponent<IfBackground>();
            background.NormalGo = background.transform.Find("Normal").gameObject;
            background.DebuffGo = background.transform.Find("Debuff").gameObject;
            var farmland = Runner.Add("GUI/GUICanvas/Farmland", typeof(IfFarmland)).GetComponent<IfFarmland>();
            // Resources.Load gives null when no asset sits at the path, which would leave that
            // prefab field null.
            farmland.EmptyFarmlandItemPrefab = Resources.Load<GameObject>("Prefab/Ui/Farmland/EmptyFarmlandItem");
            farmland.FarmlandItemRootPrefab = Resources.Load<GameObject>("Prefab/Ui/Farmland/FarmlandItemRoot");
            farmland.FarmlandItemPrefab = Resources.Load<GameObject>("Prefab/Ui/Farmland/FarmlandItem");
            Runner.Add("GUI/GUICanvas/Customer", typeof(IfCustomer));
            Runner.Add("GUI/GUICanvas/User", typeof(IfUser));
            Runner.Add("GUI/GUICanvas/Menu", typeof(IfMenu));
            Runner.Add("GUI/GUICanvas/SpecialFx", typeof(IfSpecialFx));
            Runner.Add("GUI/GUICanvas/Tutorial", typeof(IfTutorial));
            Runner.Add("GUI/GUICanvas/FpsDisplay", typeof(IfFpsDisplay));
            Runner.Add("GUI/GUICanvas/Dialog");
            Runner.Add("GUI/GUICanvas/ForcedQuit", typeof(IfForcedQuit));
        });
    }

    public static void Main(string[] args)
    {
        RegisterScenes();
        // Subscribed before LoadScene so that LogoScene's own load is logged too.
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("[Host] " + scene.name + " loaded");
        Runner.LoadScene("LogoScene");
        // With InvariantCulture, "2.5" means two and a half seconds on any locale. A non-numeric
        // argument throws before the loop starts, and with no argument the loop runs until
        // Application.Quit.
        Runner.Run(args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : float.PositiveInfinity);
        Runner.SendPause(true);
        Runner.SendQuit();
    }
}
