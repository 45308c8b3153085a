using UnityEngine;

public class MusicCheckBox : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		UICheckbox checkBox = gameObject.GetComponent<UICheckbox>();
		if (checkBox != null)
		{
			RegisterMusicListener(checkBox);
		}
	}

	private void RegisterMusicListener(UICheckbox cb){
		cb.isChecked = AudioManager.instance.MusicOn ? false : true; // The check it's the "mute" function.
		cb.onStateChange += AudioManager.instance.UpdateMusic;
	}
}
