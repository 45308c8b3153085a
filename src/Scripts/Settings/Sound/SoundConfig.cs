using System;
using UnityEngine;

/// <summary>
/// A sound as the inspector sets it: the clip and how loud and high it plays.
/// </summary>
[Serializable]
public class SoundConfig
{
	public AudioClip clip;
	public float volume = 1f;
	public float pitch = 1f;
}
