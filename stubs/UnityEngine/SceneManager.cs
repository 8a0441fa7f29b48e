// Stand-in for the Unity engine: UnityEngine.SceneManagement (scenes load at the end of the frame from the host's builders).
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public class SceneManager
	{
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.QueueScene(sceneName, mode == LoadSceneMode.Additive); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.QueueScene(sceneName, false); }
	}
}
