/*
 * Gives each MonoBehaviour type a shared instance, fetched from InstanceController on first access
 * and cached afterwards.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using IgnoreSceneExtension;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;

	public static T instance
	{
		get {
				if (_instance == null)
					_instance = InstanceController.GetInstance(typeof(T)) as T;
			return _instance;
		}
	}
}
