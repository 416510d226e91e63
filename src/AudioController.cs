using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays the game's sounds and its background music at the levels set in the options. Sounds are
/// 2D, so a position only says where the sound comes from, not how it sounds. Reached through the
/// static instance, which is set in Awake: before that (and after OnDestroy) it is null.
/// </summary>
public class AudioController : MonoBehaviour
{
	public static AudioController instance { get; private set; }

	/// <summary>
	/// Sounds played at once; the oldest is cut when all are busy.
	/// </summary>
	private const int SOUND_SOURCE_COUNT = 8;

	private List<AudioSource> soundSources;
	private int nextSoundSource;
	private AudioSource uiSource;
	private AudioSource ambientSource;
	private Dictionary<SoundEnum, AudioClip> allClips = new Dictionary<SoundEnum, AudioClip>();

	private float soundsVolume = 1f;
	private float ambientVolume = 1f;
	/// <summary>
	/// The volume the music was started with, before the music level.
	/// </summary>
	private float ambientClipVolume = 1f;

	void Awake()
	{
		instance = this;

		soundSources = new List<AudioSource>();
		for (int i = 0; i < SOUND_SOURCE_COUNT; i++)
		{
			soundSources.Add(NewSource(gameObject));
		}
		uiSource = NewSource(gameObject);
		ambientSource = NewSource(gameObject);
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private static AudioSource NewSource(GameObject owner)
	{
		AudioSource source = owner.AddComponent<AudioSource>();
		source.playOnAwake = false;
		return source;
	}

	/// <summary>
	/// Plays a sound. With a target object the sound is played on it, so it ends with the object.
	/// </summary>
	public AudioSource PlaySound(SoundEnum sound, GameObject target = null, float volume = 1f)
	{
		AudioSource source;
		if (target != null)
		{
			source = GetFreeSource(target);
		}
		else
		{
			source = soundSources[nextSoundSource];
			nextSoundSource = (nextSoundSource + 1) % soundSources.Count;
		}
		return Play(source, sound, volume);
	}

	public AudioSource PlaySound(SoundEnum sound, Vector3 position, float volume = 1f)
	{
		return PlaySound(sound, (GameObject)null, volume);
	}

	/// <summary>
	/// UI sounds have their own source: a new click cuts the previous one.
	/// </summary>
	public AudioSource PlayUISound(SoundEnum sound, float volume = 1f)
	{
		return Play(uiSource, sound, volume);
	}

	/// <summary>
	/// Replaces the music. The caller may set the returned source to loop.
	/// </summary>
	public AudioSource PlayAmbientSound(AudioClip clip, float volume)
	{
		ambientSource.Stop();
		ambientSource.clip = clip;
		ambientSource.loop = false;
		ambientClipVolume = volume;
		ambientSource.volume = ambientClipVolume * ambientVolume;
		ambientSource.Play();
		return ambientSource;
	}

	/// <summary>
	/// Applies to the sounds played from now on.
	/// </summary>
	public void SetSoundsLevel(SoundLevel level)
	{
		soundsVolume = GetVolume(level);
	}

	/// <summary>
	/// Applies to the music at once.
	/// </summary>
	public void SetAmbientSoundLevel(SoundLevel level)
	{
		ambientVolume = GetVolume(level);
		ambientSource.volume = ambientClipVolume * ambientVolume;
	}

	/// <summary>
	/// The options' index: 0 off, 1 low, 2 medium, anything higher high.
	/// </summary>
	public static SoundLevel GetSoundLevel(int optionIndex)
	{
		if (optionIndex <= 0)
		{
			return SoundLevel.Off;
		}
		if (optionIndex == 1)
		{
			return SoundLevel.Low;
		}
		if (optionIndex == 2)
		{
			return SoundLevel.Medium;
		}
		return SoundLevel.High;
	}

	private static float GetVolume(SoundLevel level)
	{
		switch (level)
		{
			case SoundLevel.Off:
				return 0f;
			case SoundLevel.Low:
				return 0.3f;
			case SoundLevel.Medium:
				return 0.6f;
		}
		return 1f;
	}

	private AudioSource Play(AudioSource source, SoundEnum sound, float volume)
	{
		source.Stop();
		source.clip = GetClip(sound);
		source.loop = false;
		source.volume = volume * soundsVolume;
		source.Play();
		return source;
	}

	/// <summary>
	/// A source on the target that is not playing, or a new one.
	/// </summary>
	private static AudioSource GetFreeSource(GameObject target)
	{
		foreach (AudioSource source in target.GetComponents<AudioSource>())
		{
			if (!source.isPlaying)
			{
				return source;
			}
		}
		return NewSource(target);
	}

	private AudioClip GetClip(SoundEnum sound)
	{
		AudioClip clip;
		if (!allClips.TryGetValue(sound, out clip))
		{
			clip = Resources.Load("Audio/Sounds/" + sound) as AudioClip;
			allClips[sound] = clip;
		}
		return clip;
	}
}
