// Engine stand-in: scenes in build order, loaded by name or index, at once or in the background.
using StandIn;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly string _name;
        private readonly int _buildIndex;

        internal Scene(string name, int buildIndex)
        {
            _name = name;
            _buildIndex = buildIndex;
        }

        public string name
        {
            get { return _name; }
        }

        public int buildIndex
        {
            get { return _buildIndex; }
        }
    }

    public static class SceneManager
    {
        private static Scene _active = new Scene(null, -1);

        internal static void SetActive(Scene scene)
        {
            _active = scene;
        }

        public static Scene GetActiveScene()
        {
            return _active;
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(Engine.SceneIndex(sceneName), sceneName);
        }

        private static void LoadScene(int index, string asked)
        {
            AsyncOperation operation = LoadSceneAsync(index, asked);
            if (operation != null)
            {
                operation.progress = 0.9f;
            }
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return LoadSceneAsync(sceneBuildIndex, Engine.SceneName(sceneBuildIndex) ?? "#" + sceneBuildIndex);
        }

        private static AsyncOperation LoadSceneAsync(int index, string asked)
        {
            if (Engine.SceneName(index) == null)
            {
                Debug.LogError("Scene '" + asked + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            return Engine.LoadAsync(index);
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal readonly int SceneIndex;

        internal AsyncOperation(int sceneIndex)
        {
            SceneIndex = sceneIndex;
        }

        public bool allowSceneActivation { get; set; } = true;

        public float progress { get; internal set; }

        public bool isDone { get; internal set; }
    }
}
