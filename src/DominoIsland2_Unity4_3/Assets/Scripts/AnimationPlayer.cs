/*
 * Plays a list of Animation components one after another on a coroutine, waiting each clip's
 * length before stopping it. At the end it raises onAnimationEnded and, if asked, destroys its own
 * game object. Init must come before PlayOnce.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reproduce una lista de animaciones, una tras otra, y avisa con onAnimationEnded al terminar la última.
/// </summary>
public class AnimationPlayer : MonoBehaviour
{
	public delegate void OnAnimationEnded();
	/// <summary>
	/// The event is static, so listeners hear the end of every player's list.
	/// </summary>
	public static event OnAnimationEnded onAnimationEnded;

	private List<Animation> animations;
	private bool destroyOnEnd;

	public static AnimationPlayer NewInstance()
	{
		return new GameObject("AnimationPlayer").AddComponent<AnimationPlayer>();
	}

	public void Init(List<Animation> animations, bool destroyOnEnd)
	{
		this.animations = animations;
		this.destroyOnEnd = destroyOnEnd;
	}

	public void PlayOnce()
	{
		StartCoroutine(Play());
	}

	private IEnumerator Play()
	{
		foreach (Animation animation in animations)
		{
			if (animation == null)
				continue;
			animation.Play();
			// A null entry is skipped; an animation without a clip waits zero seconds.
			yield return new WaitForSeconds(animation.clip != null ? animation.clip.length : 0f);
			animation.Stop();
		}
		if (onAnimationEnded != null)
			onAnimationEnded();
		if (destroyOnEnd)
			Destroy(gameObject);
	}
}
