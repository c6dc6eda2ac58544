// Stand-in for the Unity engine's scene loading: the host program's scene builder lays each scene.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        internal float m_Progress;

        /// <summary>While false the loaded scene waits at progress 0.9.</summary>
        public bool allowSceneActivation { get; set; } = true;
        public float progress { get { return m_Progress; } }
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>Loads the scene at the start of the next frame.</summary>
        public static void LoadScene(string sceneName)
        {
            Engine.loads.Insert(0, new AsyncOperation { sceneName = sceneName, m_Progress = 0.9f });
        }

        /// <summary>Loads over a few frames; the scene activates once allowSceneActivation is true.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            AsyncOperation op = new AsyncOperation { sceneName = sceneName };
            Engine.loads.Add(op);
            return op;
        }

        public static Scene GetActiveScene() { return new Scene { name = Engine.activeScene }; }
    }
}
