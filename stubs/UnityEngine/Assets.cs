// Part of the engine stand-in: a plain replacement for the Unity engine (no rendering).
// Assets (TextAsset, textures, sprites, materials, sounds) and Resources.Load. There is no art:
// textures, sprites, sounds and materials are blank placeholders that only carry a name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		[NonSerialized] internal string textField = "";
		public TextAsset() { }
		public TextAsset(string text) { textField = text ?? ""; }
		public string text { get { return textField; } }
	}

	public class Texture : Object { }

	public class Texture2D : Texture
	{
		public Texture2D() { }
	}

	public class Sprite : Object { }

	public class Material : Object
	{
		public Texture mainTexture { get; set; }
	}

	public class AudioClip : Object { }

	/// <summary>
	/// Resources.Load: a prefab the host registered under the path (Engine.RegisterPrefab), else a
	/// file under the build output's Resources/ folder with that path and any extension (text as
	/// TextAsset), else for art and sound types a blank placeholder of the asked type, else null.
	/// </summary>
	public static class Resources
	{
		static Dictionary<string, List<string>> index;
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		/// <summary>The folder Resources.Load reads files from.</summary>
		public static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

		internal static void ResetState() { index = null; cache.Clear(); }

		static string Key(string path) { return path.Replace('\\', '/').Trim('/').ToLowerInvariant(); }

		static void EnsureIndex()
		{
			if (index != null) return;
			index = new Dictionary<string, List<string>>();
			if (!Directory.Exists(Folder)) return;
			foreach (string file in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories))
			{
				if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
				string rel = Path.GetRelativePath(Folder, file).Replace('\\', '/');
				int slash = rel.LastIndexOf('/');
				int dot = rel.LastIndexOf('.');
				string noExt = dot > slash ? rel.Substring(0, dot) : rel;
				string k = Key(noExt);
				List<string> list;
				if (!index.TryGetValue(k, out list)) index[k] = list = new List<string>();
				list.Add(file);
			}
		}

		static bool IsArt(Type t)
		{
			return t == typeof(Sprite) || typeof(Texture).IsAssignableFrom(t) || t == typeof(AudioClip) || t == typeof(Material);
		}

		static bool IsImage(string file)
		{
			string e = Path.GetExtension(file).ToLowerInvariant();
			return e == ".png" || e == ".jpg" || e == ".jpeg" || e == ".psd" || e == ".tga";
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type type)
		{
			if (path == null) return null;
			if (type == null) type = typeof(Object);
			GameObject prefab = Engine.FindPrefab(path);
			if (prefab != null)
			{
				if (type.IsAssignableFrom(typeof(GameObject))) return prefab;
				if (typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
			}
			string cacheKey = Key(path) + "|" + type.FullName;
			Object cached;
			if (cache.TryGetValue(cacheKey, out cached) && !Object.IsNull(cached)) return cached;

			EnsureIndex();
			List<string> files;
			index.TryGetValue(Key(path), out files);
			Object result = null;
			string shortName = Path.GetFileName(path.TrimEnd('/'));
			if (files != null)
			{
				foreach (string file in files)
				{
					if (IsImage(file))
					{
						if (type == typeof(Object) || IsArt(type) && type != typeof(AudioClip)) { result = Blank(type == typeof(Object) ? typeof(Texture2D) : type, shortName); break; }
					}
					else if (type == typeof(Object) || type == typeof(TextAsset))
					{
						result = new TextAsset { name = shortName, textField = ReadText(file) };
						break;
					}
				}
			}
			if (result == null && IsArt(type)) result = Blank(type, shortName);
			if (result != null) cache[cacheKey] = result;
			return result;
		}

		static string ReadText(string file)
		{
			using (StreamReader r = new StreamReader(file, Encoding.UTF8, true)) return r.ReadToEnd();
		}

		/// <summary>A blank asset of an art or sound type, carrying only its name.</summary>
		internal static Object Blank(Type type, string name)
		{
			Object o;
			if (type == typeof(Sprite)) o = new Sprite();
			else if (type == typeof(Texture)) o = new Texture2D();
			else if (type == typeof(TextAsset)) o = new TextAsset("");
			else o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}

		public static void UnloadAsset(Object asset) { }
		public static void UnloadUnusedAssets() { }
	}
}
