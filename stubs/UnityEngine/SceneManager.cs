// Stand-in for the Unity engine: UnityEngine.SceneManagement. Scenes are built by the builders the
// start program registers (Engine.RegisterScene); a load switches at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };

        public static void LoadScene(string sceneName) { Engine.pendingScene = sceneName; }

        // Done once the switch has happened at the end of this frame.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            LoadScene(sceneName);
            var op = new AsyncOperation();
            Engine.pendingLoads.Add(op);
            return op;
        }

        // Only one scene is loaded at a time, so there is nothing else to unload.
        public static AsyncOperation UnloadSceneAsync(string sceneName) => new AsyncOperation { isDone = true };
    }
}
