// Stand-in for Unity's engine (UnityEngine.SceneManagement): the active scene's name and reloading it.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.sceneName };

        /// <summary>At the end of the frame every scene object is destroyed and the host's scene is built again.</summary>
        public static void LoadScene(string sceneName) => Engine.RequestLoad(sceneName);
    }
}
