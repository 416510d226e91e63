// Part of the engine stand-in: a plain replacement for the Unity engine (no rendering).
// Instantiate (cloning an object tree with its serialized fields) and the blank fill that stands
// for what a scene file would hold: null serialized references get blank children or assets, and
// null serialized strings, arrays and lists get "" and empty ones, as the engine's serializer gives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		/// <summary>How deep blank children get blank children of their own.</summary>
		public const int MaxBlankDepth = 3;
		const int MaxCopyDepth = 10;
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly engineAssembly = typeof(Object).Assembly;

		// ================================================================ Instantiate

		public static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObjectField;
			if (srcRoot == null)
			{
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone;
			Engine.BeginBuild();
			try
			{
				List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
				clone = CloneTree(srcRoot, map, pairs);
				foreach (var p in pairs) CopyComponent(p.Key, p.Value, map);
				clone.name = srcRoot.name + "(Clone)";
				if (!Object.IsNull(parent)) clone.transformField.SetParent(parent, worldSpace);
				if (position.HasValue) clone.transformField.position = position.Value;
				if (rotation.HasValue) clone.transformField.rotation = rotation.Value;
			}
			finally { Engine.EndBuild(); }
			object result;
			return map.TryGetValue(original, out result) ? (Object)result : clone;
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject dst = new GameObject(src.name);
			if (src.transformField is RectTransform) dst.MakeRectTransform();
			dst.transformField.CopyPlaceFrom(src.transformField);
			dst.activeSelfField = src.activeSelfField;
			dst.layer = src.layer;
			dst.tag = src.tag;
			dst.blankLevel = src.blankLevel;
			map[src] = dst;
			map[src.transformField] = dst.transformField;
			foreach (Component c in src.components.ToArray())
			{
				if (c is Transform || c.isDestroyed) continue;
				Component d = dst.AddComponent(c.GetType());
				if (d == null) continue;
				if (c is Behaviour b) ((Behaviour)d).enabledField = b.enabledField;
				map[c] = d;
				pairs.Add(new KeyValuePair<Component, Component>(c, d));
			}
			foreach (Transform ch in src.transformField.children.ToArray())
			{
				if (ch.isDestroyed) continue;
				GameObject dc = CloneTree(ch.gameObjectField, map, pairs);
				dc.transformField.parentField = dst.transformField;
				dst.transformField.children.Add(dc.transformField);
			}
			return dst;
		}

		static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
		{
			for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				CopyFieldsOfLevel(t, src, dst, map, 0);
		}

		static void CopyFieldsOfLevel(Type t, object src, object dst, Dictionary<object, object> map, int depth)
		{
			bool engine = t.Assembly == engineAssembly;
			foreach (FieldInfo f in t.GetFields(Declared))
			{
				if (engine ? !IsEngineCopied(f) : !IsSerialized(f)) continue;
				f.SetValue(dst, CopyValue(f.GetValue(src), map, depth + 1));
			}
		}

		static bool IsEngineCopied(FieldInfo f)
		{
			return !f.IsLiteral && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType);
		}

		/// <summary>A field the engine serializes: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type.</summary>
		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsLiteral || f.IsInitOnly) return false;
			if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
			return IsSerializableType(f.FieldType);
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t)) return false;
			// Every struct counts as serializable here, System ones such as DateTime too, while
			// Unity serializes only its own built-in structs and custom structs marked
			// [Serializable].
			if (t.IsValueType) return true;
			// Nested arrays and lists such as int[][] or List<List<int>> pass these checks, but
			// Unity serializes neither. In this stub, Instantiate copies them and the blank fill
			// gives them empty values.
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			if (t.IsAbstract || t.IsInterface || t.IsGenericType) return t.Assembly == engineAssembly && !t.IsInterface && !t.IsAbstract;
			if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o)
			{
				object m;
				return map.TryGetValue(o, out m) ? m : o;
			}
			Type t = v.GetType();
			if (t.IsValueType || v is string) return v;
			if (typeof(Delegate).IsAssignableFrom(t)) return null;
			if (depth > MaxCopyDepth) return null;
			if (v is Array a)
			{
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)v;
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object e in src) n.Add(CopyValue(e, map, depth + 1));
				return n;
			}
			if (!IsSerializableType(t)) return null;
			object copy = NewInstance(t);
			for (Type lt = t; lt != null && lt != typeof(object); lt = lt.BaseType)
				CopyFieldsOfLevel(lt, v, copy, map, depth);
			return copy;
		}

		static object NewInstance(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
		}

		// ================================================================ blank fill

		/// <summary>
		/// Fills the null serialized fields of the scripts on go (not its children: those are filled in turn):
		/// strings, arrays and lists as the engine's serializer gives them ("", empty), Object references with blanks.
		/// </summary>
		internal static void FillBlanks(GameObject go, int depth)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.isDestroyed || c.GetType().Assembly == engineAssembly) continue;
				for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					if (t.Assembly == engineAssembly) continue;
					foreach (FieldInfo f in t.GetFields(Declared))
					{
						if (!ReferenceEquals(f.GetValue(c), null)) continue;
						object value = IsSerialized(f) ? EmptyValue(f.FieldType) : null;
						// An unassigned serialized Object reference stays null in Unity. In this
						// stub it gets a blank: a new child object named after the field for
						// GameObject and component types, or a named placeholder asset otherwise,
						// with blank children nesting no deeper than MaxBlankDepth levels.
						if (value == null && depth < MaxBlankDepth && IsBlankable(f)) value = MakeBlank(f, go, depth);
						if (value != null) f.SetValue(c, value);
					}
				}
			}
		}

		/// <summary>What the engine's serializer gives a serialized string, array or list it holds nothing for.</summary>
		static object EmptyValue(Type t)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			return null;
		}

		static bool IsBlankable(FieldInfo f)
		{
			if (f.IsStatic || f.IsLiteral || f.IsInitOnly) return false;
			if (!typeof(Object).IsAssignableFrom(f.FieldType)) return false;
			if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(HideInInspector), false)) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		static readonly Dictionary<Type, Type> concreteFor = new Dictionary<Type, Type>
		{
			{ typeof(Component), typeof(Transform) },
			{ typeof(Collider), typeof(BoxCollider) },
			{ typeof(UnityEngine.UI.Graphic), typeof(UnityEngine.UI.Image) },
			{ typeof(UnityEngine.UI.Selectable), typeof(UnityEngine.UI.Button) },
			{ typeof(UnityEngine.UI.LayoutGroup), typeof(UnityEngine.UI.VerticalLayoutGroup) },
			{ typeof(Texture), typeof(Texture2D) },
		};

		static object MakeBlank(FieldInfo f, GameObject owner, int depth)
		{
			Type type = f.FieldType;
			Type concrete;
			if (concreteFor.TryGetValue(type, out concrete)) type = concrete;
			if (type.IsAbstract || type == typeof(Object) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) return null;
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject child = new GameObject(f.Name);
				bool ui = owner.transformField is RectTransform || type == typeof(RectTransform) || type.Namespace == "UnityEngine.UI";
				if (ui) child.MakeRectTransform();
				child.transformField.SetParent(owner.transformField, false);
				child.blankLevel = depth + 1;
				if (type == typeof(GameObject)) return child;
				if (typeof(Transform).IsAssignableFrom(type)) return child.transformField;
				return child.AddComponent(type);
			}
			if (type == typeof(GameObject)) return null;
			try { return Resources.Blank(type, f.Name); }
			catch (Exception) { return null; }
		}
	}
}
