// Stand-in for LWF's Unity component LWFObject (global namespace): loads a movie and advances it
// on the engine stand-in's frames. No .lwf data exists here, so Load gives a blank movie (see
// LWF.cs) named after the path.
using System.IO;
using UnityEngine;

public class LWFObject : MonoBehaviour
{
	/// <summary>When false, Update leaves the movie alone.</summary>
	public bool callUpdate = true;

	public LWF.LWF lwf { get; private set; }
	public LWF.UnityRenderer.CombinedMeshRendererFactory combinedMeshRendererfactory { get; private set; } = new LWF.UnityRenderer.CombinedMeshRendererFactory();

	public virtual void Update()
	{
		if (callUpdate && lwf != null)
		{
			UpdateLWF(Time.deltaTime);
		}
	}

	/// <summary>Advances the movie by deltaTime seconds.</summary>
	public void UpdateLWF(float deltaTime)
	{
		if (lwf != null)
		{
			lwf.Exec(deltaTime);
		}
	}

	public bool Load(string path, string texturePrefix = "", bool combinedMesh = true, bool useAdditionalColor = false)
	{
		string name = Path.GetFileNameWithoutExtension(path ?? string.Empty);
		LWF.Data data = new LWF.Data
		{
			name = name,
			textures = new[] { new LWF.Format.Texture { filename = name + ".png" } },
		};
		combinedMeshRendererfactory = new LWF.UnityRenderer.CombinedMeshRendererFactory { texturePrefix = texturePrefix ?? string.Empty };
		lwf = new LWF.LWF(data, LWF.LWF.BLANK_FRAME_RATE, LWF.LWF.BLANK_TOTAL_FRAMES);
		return true;
	}
}
