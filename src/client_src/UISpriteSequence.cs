/*
 * Plays a looping sprite animation: each frame names a sprite and how many seconds it stays. Awake
 * sets the index to -1 and the timer to zero, so the first Update shows frame 0.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class UISpriteFrame
{
	public string spriteName;
	public float seconds;
}

[RequireComponent(typeof(UISprite))]
[AddComponentMenu("NGUI/UI/Sprite Animation")]
[ExecuteInEditMode]
public class UISpriteSequence : MonoBehaviour
{
	public UISprite 				sprite;
    public List<UISpriteFrame>      frames;

	float   frameTime;
	int     frameIndex;

	void Awake()
	{
		if (sprite == null) 
			sprite = transform.GetComponent<UISprite>();
		frameTime = 0f;
		frameIndex = -1;

	}
	
	void Update()
	{
		if ( sprite != null && frames.Count > 0 )
		{
			frameTime -= Time.deltaTime;

			if ( frameTime < 0f )
			{
                // Wraps to the first frame after the last, so the list loops forever.
                frameIndex = ( frameIndex + 1 ) % frames.Count;
				frameTime = frames[frameIndex].seconds;
                sprite.spriteName = frames[frameIndex].spriteName;
				sprite.MakePixelPerfect();
			}
		}
	}
}
