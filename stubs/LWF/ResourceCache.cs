// Stand-in for LWF's Unity renderer resources (namespace LWF.UnityRenderer): the shared
// ResourceCache of textures per movie and the combined-mesh renderer factory's texture prefix.
// Nothing is drawn here, so the cache stays empty.
using System.Collections.Generic;
using UnityEngine;

namespace LWF.UnityRenderer
{
	public class ResourceCache
	{
		static ResourceCache sharedInstance;

		public static ResourceCache SharedInstance()
		{
			if (sharedInstance == null)
			{
				sharedInstance = new ResourceCache();
			}
			return sharedInstance;
		}

		/// <summary>Keyed by "movie name/texture prefix + file name".</summary>
		public Dictionary<string, TextureItem> textureCache = new Dictionary<string, TextureItem>();
	}

	public class TextureItem
	{
		TextureContext entity;

		public TextureContext Entity()
		{
			return entity;
		}
	}

	public class TextureContext
	{
		public Material material;
	}

	public class CombinedMeshRendererFactory
	{
		public string texturePrefix = string.Empty;
	}
}
