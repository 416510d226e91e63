/*
 * Registry that maps a concrete component type to one instance, so other classes can find scene
 * singletons by type. The controller is found lazily, and on that first lookup every MonoBehaviour
 * in its children is registered. Components can also register themselves in Awake. Lookups fall
 * back to a scene search and cache the result.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class InstanceController : MonoBehaviour
{
	#region Singleton
	static InstanceController sharedInstance;

	static InstanceController instance
	{
		get
		{
			// Once OnDestroy has set the quitting flag, a missing controller is not searched for
			// again and null is returned.
			if (sharedInstance == null && !applicationIsQuitting)
			{
				sharedInstance = FindObjectOfType<InstanceController>();
				var all = sharedInstance.GetComponentsInChildren(typeof(MonoBehaviour));
				foreach (var component in all)
				{
					// Each child is keyed by its runtime type, so a second component of the same
					// type overwrites the first.
					sharedInstance.allInstances[component.GetType()] = component as MonoBehaviour;
				}
			}
			return sharedInstance;
		}
	}
	#endregion

    [SerializeField]
    Dictionary<Type, object> allInstances = new Dictionary<Type, object>();

	public static object GetInstance(Type instanceType)
	{
		object foundInstance = null;
		if (instance.allInstances.ContainsKey(instanceType))
		{
			foundInstance = instance.allInstances[instanceType];
		}
		// A missing, null or destroyed entry falls back to a scene search. Its result is cached
		// even when nothing is found.
		if ((foundInstance as UnityEngine.Object) == null)
		{
			foundInstance = FindObjectOfType(instanceType);
			instance.allInstances[instanceType] = foundInstance;
		}
		return foundInstance;
	}

	public static void RegisterInstance(object instance)
	{
		// Keyed by runtime type, so registering replaces any earlier entry for that type.
		InstanceController.instance.allInstances[instance.GetType()] = instance;
	}

	static bool applicationIsQuitting = false;

	void Awake()
	{
		applicationIsQuitting = false;
	}

	void OnDestroy()
	{
		applicationIsQuitting = true;
	}
}
