// Part of the engine stand-in: a plain replacement for the Unity engine (no rendering).
// GameObject: a named holder of components in the transform hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] internal Transform transformField;
		[NonSerialized] internal bool activeSelfField = true;
		[NonSerialized] internal bool dontDestroyOnLoad;
		/// <summary>Set on the root of a prefab template: never active, no life-cycle calls, not found by searches.</summary>
		[NonSerialized] internal bool isTemplate;
		/// <summary>A template registered under a Resources path survives scene loads.</summary>
		[NonSerialized] internal bool persistentTemplate;
		[NonSerialized] internal long creationOrder;
		/// <summary>Created during a build (scene load, Instantiate) that has not ended yet: no life cycle until it ends.</summary>
		[NonSerialized] internal bool inBuild;
		/// <summary>0 for objects the scene or the scripts made; n for a blank made for a field of a level n-1 object.</summary>
		[NonSerialized] internal int blankLevel;

		public int layer;
		public string tag = "Untagged";

		public GameObject(string name) : this(name, null) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
			transformField = rect ? new RectTransform() : new Transform();
			transformField.gameObjectField = this;
			this.components.Add(transformField);
			Engine.Register(this);
			Engine.Index(transformField);
			if (components != null)
				foreach (Type t in components)
					if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return transformField; } }

		public bool activeSelf { get { return activeSelfField; } }

		public bool activeInHierarchy
		{
			get
			{
				if (isDestroyed || !activeSelfField) return false;
				Transform p = transformField.parentField;
				if (p == null) return !isTemplate;
				return p.gameObjectField.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (isDestroyed || value == activeSelfField) return;
			bool before = activeInHierarchy;
			activeSelfField = value;
			Engine.ActiveChanged(this, before);
		}

		// --- components ---
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform)) return transformField;
			if (type == typeof(RectTransform)) return MakeRectTransform();
			if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
			{
				Debug.LogError("AddComponent: cannot add " + type.Name + " to " + name);
				return null;
			}
			if (type.Namespace == "UnityEngine.UI") MakeRectTransform();
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObjectField = this;
			components.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>Replaces the plain Transform by a RectTransform (as UI objects have), keeping place and children.</summary>
		internal RectTransform MakeRectTransform()
		{
			if (transformField is RectTransform r) return r;
			Transform old = transformField;
			RectTransform rt = new RectTransform();
			rt.gameObjectField = this;
			rt.CopyPlaceFrom(old);
			rt.parentField = old.parentField;
			if (old.parentField != null)
			{
				int i = old.parentField.children.IndexOf(old);
				old.parentField.children[i] = rt;
			}
			rt.children.AddRange(old.children);
			foreach (Transform ch in old.children) ch.parentField = rt;
			old.children.Clear();
			old.isDestroyed = true;
			components[components.IndexOf(old)] = rt;
			transformField = rt;
			Engine.Index(rt);
			return rt;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.isDestroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			foreach (Component c in components)
				if (!c.isDestroyed && type.IsInstanceOfType(c)) list.Add(c);
			return list.ToArray();
		}
		public T[] GetComponents<T>() { return Array.ConvertAll(GetComponents(typeof(T)), c => (T)(object)c); }

		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			if (!includeInactive && !activeIgnoringTemplate) return null;
			return FindInChildren(type, includeInactive);
		}
		Component FindInChildren(Type type, bool includeInactive)
		{
			Component c = GetComponent(type);
			if (c != null) return c;
			foreach (Transform ch in transformField.children)
			{
				if (ch.isDestroyed || (!includeInactive && !ch.gameObjectField.activeSelfField)) continue;
				c = ch.gameObjectField.FindInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}
		public T GetComponentInChildren<T>(bool includeInactive = false) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			if (includeInactive || activeIgnoringTemplate) CollectInChildren(type, includeInactive, list);
			return list.ToArray();
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c); }

		void CollectInChildren(Type type, bool includeInactive, List<Component> list)
		{
			foreach (Component c in components)
				if (!c.isDestroyed && type.IsInstanceOfType(c)) list.Add(c);
			foreach (Transform ch in transformField.children)
				if (!ch.isDestroyed && (includeInactive || ch.gameObjectField.activeSelfField))
					ch.gameObjectField.CollectInChildren(type, includeInactive, list);
		}

		/// <summary>Active in the hierarchy, counting a prefab template as active (searches inside templates work as on prefab assets).</summary>
		internal bool activeIgnoringTemplate
		{
			get
			{
				for (Transform t = transformField; t != null; t = t.parentField)
					if (!t.gameObjectField.activeSelfField) return false;
				return !isDestroyed;
			}
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transformField; t != null; t = t.parentField)
			{
				Component c = t.gameObjectField.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		// --- finding ---
		/// <summary>An active object by name, or by path "a/b/c" from a root.</summary>
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool rooted = name.StartsWith("/");
			string path = rooted ? name.Substring(1) : name;
			foreach (GameObject go in Engine.LiveObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (Engine.PathMatches(go.transformField, path, rooted)) return go;
			}
			return null;
		}
	}
}
