// Part of the engine stand-in: a plain replacement for the Unity engine (no rendering).
// Renderers, sounds and particles as plain holders of their settings: nothing is drawn or heard.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	/// <summary>A text in the world (not UI): only holds its text.</summary>
	public class TextMesh : Component
	{
		public string text { get; set; } = "";
	}

	/// <summary>Plays nothing: Play/Stop only set isPlaying.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
	}

	/// <summary>Emits nothing.</summary>
	public class ParticleSystem : Component
	{
		public void Play() { }
		public void Stop() { }
		public void Emit(int count) { }
	}
}
