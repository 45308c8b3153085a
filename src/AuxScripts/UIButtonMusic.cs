/*
 * Plays an assigned clip through the shared AudioManager when a chosen UI event fires: enable,
 * disable, hover in or out, press, release or click. Each event handler checks the selected
 * trigger and calls SetMusic, which does nothing when no clip is set or no AudioManager instance
 * exists.
 */
using UnityEngine;

public class UIButtonMusic : MonoBehaviour
{
	public AudioClip audioClip;

    public enum  SoundType
    {
        Music,
        Sound
    }
	
	public enum Trigger
	{
		OnEnable,
		OnDisable,
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
	}
	
    public SoundType     soundType;
	public Trigger trigger = Trigger.OnClick;
	public float volume = 1f;
	public float pitch  = 1f;

	public UIButtonMusic() {}

	void OnEnable() { if (trigger == Trigger.OnEnable) SetMusic(); }
	void OnDisable() { if (trigger == Trigger.OnDisable) SetMusic(); }
	
	void OnHover (bool isOver)
	{
		// Hover, press and click are ignored while this component is disabled; the OnEnable and
		// OnDisable triggers do not check enabled.
		if (enabled)
		{
			if (isOver && trigger == Trigger.OnMouseOver) SetMusic();
			if (!isOver && trigger == Trigger.OnMouseOut) SetMusic();
		}
	}
	
	void OnPress (bool isPressed)
	{
		if (enabled)
		{
			if (isPressed && trigger == Trigger.OnPress) SetMusic();
			if (!isPressed && trigger == Trigger.OnRelease) SetMusic();
		}
	}
	
	void OnClick () { if (enabled && trigger == Trigger.OnClick) SetMusic(); }

	void SetMusic ()
	{
		if ( audioClip != null )
		{
			AudioManager instance = AudioManager.instance;

			if ( instance != null )
			{
                // Music hands the clip to the manager's SetMusic, while Sound plays it through
                // PlaySound with its last argument false.
                switch( soundType )
                {
                    case SoundType.Music:
                        instance.SetMusic( audioClip, volume, pitch );
                        break;
                        
                    case SoundType.Sound:
                        AudioManager.instance.PlaySound( audioClip, volume, pitch, false);
                        break;
                }
			}
		}
	}
}
