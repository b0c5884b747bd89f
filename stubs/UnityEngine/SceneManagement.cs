// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes are the ones the host registered (built in code);
// LoadScene takes effect at the end of the current frame.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; }

        internal Scene(string name)
        {
            this.name = name;
        }

        public int buildIndex => EngineHost.sceneNames.IndexOf(name);
        public bool isLoaded => name != null && name == EngineHost.activeScene;
        public bool IsValid() => name != null;

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (var go in EngineHost.objects)
            {
                if (!go.destroyed && go.transform.parent is null)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => EngineHost.RequestScene(sceneName);
        public static void LoadScene(int sceneBuildIndex) => EngineHost.RequestScene(EngineHost.sceneNames[sceneBuildIndex]);
        public static Scene GetActiveScene() => new(EngineHost.activeScene);
    }
}
