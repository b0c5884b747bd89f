// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes are the ones the host registered (built in code);
// LoadScene takes effect at the end of the current frame.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; }

        internal Scene(string name)
        {
            this.name = name;
        }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => EngineHost.RequestScene(sceneName);
        public static Scene GetActiveScene() => new(EngineHost.activeScene);
    }
}
