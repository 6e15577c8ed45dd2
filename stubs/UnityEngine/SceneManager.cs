// Stand-in for Unity's UnityEngine.SceneManagement: the scenes are those registered with the player
// loop (Runner.AddScene). LoadScene takes effect at the start of the next frame: the objects not kept
// with DontDestroyOnLoad are destroyed, the scene is built, then sceneLoaded is raised.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single
    }

    public struct Scene
    {
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }

        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return Runner.activeScene;
        }

        // Only a loaded scene is found; any other name gives build index -1.
        public static Scene GetSceneByName(string name)
        {
            return Runner.activeScene.name == name ? Runner.activeScene : new Scene(null, -1);
        }

        public static void LoadScene(string sceneName)
        {
            Runner.pendingScene = sceneName;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            Runner.pendingScene = Runner.SceneName(sceneBuildIndex);
        }

        internal static void RaiseLoaded(Scene scene)
        {
            sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        }
    }
}
