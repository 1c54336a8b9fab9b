using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the background music and the sound effects, each at its own volume. It lives for the whole
/// run and makes itself the first time it is asked for. Every effect played gets an id, so that a
/// caller can ask later whether that very sound is still playing.
/// </summary>
public class AudioManager : MonoBehaviour
{
	static AudioManager s_instance;

	AudioSource m_music;
	readonly List<AudioSource> m_effects = new List<AudioSource>();
	readonly Dictionary<AudioSource, int> m_effectIds = new Dictionary<AudioSource, int>();
	readonly Dictionary<AudioClip, float> m_lastPlayed = new Dictionary<AudioClip, float>();
	int m_nextId;

	public float bgmVolume { get; private set; } = 1f;
	public float sfxVolume { get; private set; } = 1f;

	public static AudioManager instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject("AudioManager");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<AudioManager>();
			}
			return s_instance;
		}
	}

	void Awake()
	{
		m_music = gameObject.AddComponent<AudioSource>();
		m_music.loop = true;
	}

	/// <summary>Loops the clip as the music, unless it already is the music playing.</summary>
	public void PlayBackgroundMusic(AudioClip clip)
	{
		if (clip == null || (m_music.clip == clip && m_music.isPlaying))
		{
			return;
		}
		m_music.clip = clip;
		m_music.volume = bgmVolume;
		m_music.Play();
	}

	public void StopBackgroundMusic()
	{
		m_music.Stop();
	}

	public void SetBackgroundMusicVolume(float volume)
	{
		bgmVolume = Mathf.Clamp01(volume);
		m_music.volume = bgmVolume;
	}

	public void SetSoundEffectsVolume(float volume)
	{
		sfxVolume = Mathf.Clamp01(volume);
		foreach (AudioSource source in m_effects)
		{
			source.volume = sfxVolume;
		}
	}

	public bool PlaySoundEffect(AudioClip clip)
	{
		int id;
		return PlaySoundEffect(clip, out id);
	}

	public bool PlaySoundEffect(AudioClip clip, float volumeScale)
	{
		int id;
		return PlaySoundEffect(clip, out id, volumeScale);
	}

	/// <summary>Plays the clip on a free source; false (and id 0) when there is no clip.</summary>
	public bool PlaySoundEffect(AudioClip clip, out int id, float volumeScale = 1f)
	{
		id = 0;
		if (clip == null)
		{
			return false;
		}
		AudioSource source = m_effects.Find(s => !s.isPlaying);
		if (source == null)
		{
			source = gameObject.AddComponent<AudioSource>();
			m_effects.Add(source);
		}
		source.clip = clip;
		source.volume = sfxVolume * volumeScale;
		source.Play();
		id = ++m_nextId;
		m_effectIds[source] = id;
		m_lastPlayed[clip] = Time.realtimeSinceStartup;
		return true;
	}

	/// <summary>Plays the clip unless the same clip started less than a second ago.</summary>
	public void PlaySFXOnceWithinOneSecond(AudioClip clip)
	{
		float last;
		if (clip != null && m_lastPlayed.TryGetValue(clip, out last) && Time.realtimeSinceStartup - last < 1f)
		{
			return;
		}
		PlaySoundEffect(clip);
	}

	public bool IsSoundEffectPlaying(int id)
	{
		foreach (KeyValuePair<AudioSource, int> pair in m_effectIds)
		{
			if (pair.Value == id)
			{
				return pair.Key.isPlaying;
			}
		}
		return false;
	}
}
