// Part of the engine stand-in: a plain replacement for the Unity engine (no rendering).
// SceneManager: src imports the namespace without using anything from it.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
	}
}
