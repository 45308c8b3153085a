using UnityEngine;

public class FxCheckBox : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		UICheckbox checkBox = gameObject.GetComponent<UICheckbox>();
		if (checkBox != null)
		{
			RegisterFxListener(checkBox);
		}
	}
	
	private void RegisterFxListener(UICheckbox cb){
		cb.isChecked = AudioManager.instance.FxOn ? false : true; // The check it's the "mute" function.
		cb.onStateChange += AudioManager.instance.UpdateFx;
	}
}
