// Stand-in for Unity's UnityEngine.SceneManagement (engine not available here): SceneManager, Scene,
// LoadSceneMode. Scenes are built by code the host registered (EngineHost.RegisterScene); loads and
// unloads take effect at the start of the next frame.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        internal readonly string name;
        internal SceneData(string name) { this.name = name; }
    }

    public struct Scene
    {
        internal readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }
        public string name => m_Data?.name;
    }

    public static class SceneManager
    {
        public static int sceneCount => Engine.LoadedScenes.Count;
        public static Scene GetSceneAt(int index) => new Scene(Engine.LoadedScenes[index]);

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.LoadScene(sceneName, mode);

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            SceneData scene = Engine.LoadedScenes.Find(s => s.name == sceneName);
            if (scene == null) throw new System.ArgumentException("Scene to unload is invalid");
            var op = new AsyncOperation();
            Engine.SceneOps.Add(() => { Engine.UnloadNow(scene); op.isDone = true; });
            return op;
        }
    }
}
