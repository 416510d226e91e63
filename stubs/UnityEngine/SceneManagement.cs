// Part of the engine stand-in: a plain replacement for the Unity engine (no rendering).
// SceneManager: scenes are the builders the host registered with Engine.RegisterScene.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>Loads at the end of the current (or next) frame, as Application.LoadLevel.</summary>
		public static void LoadScene(string sceneName) { Engine.RequestSceneLoad(sceneName); }
	}
}
