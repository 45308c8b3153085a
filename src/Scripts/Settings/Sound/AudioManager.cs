using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Music and sound effects of the game, each played on an AudioSource of this object. The player's
/// switches (MusicOn, FxOn) are kept in PlayerPrefs; the settings checkboxes are "mute" boxes.
/// </summary>
public class AudioManager : MonoBehaviour
{
	private const string PREFS_MUSIC = "MusicOn";
	private const string PREFS_FX = "FxOn";
	private const int MAX_SOUNDS = 8;

	private static AudioManager mInstance;
	private AudioSource music;
	private readonly List<AudioSource> sounds = new List<AudioSource>();

	public static AudioManager instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = FindObjectOfType(typeof(AudioManager)) as AudioManager;
				if (mInstance == null)
				{
					GameObject container = new GameObject("AudioManager");
					DontDestroyOnLoad(container);
					mInstance = container.AddComponent<AudioManager>();
				}
			}
			return mInstance;
		}
	}

	public bool MusicOn { get { return 1 == PlayerPrefs.GetInt(PREFS_MUSIC, 1); } }

	public bool FxOn { get { return 1 == PlayerPrefs.GetInt(PREFS_FX, 1); } }

	void Awake()
	{
		if (mInstance == null) mInstance = this;
		music = gameObject.AddComponent<AudioSource>();
		music.loop = true;
		music.mute = !MusicOn;
	}

	/// <summary>
	/// Plays the clip as the background music (in a loop), unless it is already the one playing.
	/// </summary>
	public void SetMusic(AudioClip clip, float volume, float pitch)
	{
		music.volume = volume;
		music.pitch = pitch;
		if (music.clip == clip && music.isPlaying) return;
		music.clip = clip;
		music.Play();
	}

	/// <summary>
	/// Plays a sound effect; an exclusive one first stops the effects still playing.
	/// </summary>
	/// <returns>The source that plays it (null without a clip).</returns>
	public AudioSource PlaySound(AudioClip clip, float volume, float pitch, bool exclusive)
	{
		if (clip == null) return null;
		if (exclusive) sounds.ForEach(s => s.Stop());
		AudioSource source = sounds.Find(s => !s.isPlaying);
		if (source == null && sounds.Count < MAX_SOUNDS) source = gameObject.AddComponent<AudioSource>();
		else if (source == null) source = sounds[0];
		sounds.Remove(source);
		sounds.Add(source);
		source.clip = clip;
		source.volume = volume;
		source.pitch = pitch;
		source.mute = !FxOn;
		source.Play();
		return source;
	}

	/// <summary>
	/// The music checkbox changed: checked mutes the music.
	/// </summary>
	public void UpdateMusic(bool mute)
	{
		Save(PREFS_MUSIC, !mute);
		music.mute = mute;
	}

	/// <summary>
	/// The sound effects checkbox changed: checked mutes the effects.
	/// </summary>
	public void UpdateFx(bool mute)
	{
		Save(PREFS_FX, !mute);
		sounds.ForEach(s => s.mute = mute);
	}

	private static void Save(string key, bool on)
	{
		PlayerPrefs.SetInt(key, on ? 1 : 0);
		PlayerPrefs.Save();
	}
}
