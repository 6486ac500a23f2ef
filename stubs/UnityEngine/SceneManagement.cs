// Stand-in for Unity's UnityEngine.SceneManagement; not the real engine. Scenes are builders the host registers.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
    }

    public static class SceneManager
    {
        /// <summary>Builds the registered scene at the start of the next frame, replacing the current one.</summary>
        public static void LoadScene(int sceneBuildIndex) { Engine.pendingScene = sceneBuildIndex; }
    }
}
