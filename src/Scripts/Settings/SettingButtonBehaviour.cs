/*
 * Builds one settings-menu button from a serializable SettingButtonConfig. InstantiateNew clones
 * the "Settings/SettingButton" prefab under a parent with a reset local transform and assigns the
 * config. Awake caches child sprites and components, and Start applies the config, so Config must
 * be set before Start runs. A click reports to the SettingsBehaviour on "0_Settings".
 */
using System;

using UnityEngine;

using Beetle.Commons;
using Beetle.Config;
using Beetle.Sound;
using Beetle.Util.Localization;
using Beetle.Util.Serialization;

[Serializable]
public class SettingButtonConfig 
{
	public string Id;
	public bool IsCheck;
	public string ComponentClass;
	public string SpriteName;
	public float Width;
	public float Height;
	public int Depth;
	public bool HideWhenClick;
	public SoundConfig SoundChecked;
	public SoundConfig SoundUnchecked;
}

public class SettingButtonBehaviour : MonoBehaviour 
{
	public SettingButtonConfig Config;

	UISprite background, checkmark;
	UICheckbox checkbox;
	UIButtonMessage buttonMessage;

	public static GameObject InstantiateNew(Transform parent, SettingButtonConfig config)
	{
		GameObject go = GameObject.Instantiate(Resources.Load("Settings/SettingButton")) as GameObject;
		go.transform.parent = parent;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;

		SettingButtonBehaviour behaviour = go.GetComponent<SettingButtonBehaviour>();
		// This assignment happens after Awake has run inside Instantiate but before the new
		// object's Start, which is the first code to read Config.
		behaviour.Config = config;

		return go;
	}

	void Awake()
	{
		Transform backgroundT = transform.FindChild("Background");
		if(backgroundT != null) {
			background = backgroundT.gameObject.GetComponent<UISprite>();
		}
		Transform checkmarkT = transform.FindChild("Checkmark");
		if(checkmarkT != null) {
			checkmark = checkmarkT.gameObject.GetComponent<UISprite>();
		}

		buttonMessage = GetComponent<UIButtonMessage>();
		checkbox = GetComponent<UICheckbox>();
	}

	void Start()
	{
		name = Config.Id;

		if(checkbox != null) 
		{
			// A non-check button keeps its checkbox disabled and loses its checkmark sprite; a
			// check button takes its checked and unchecked sounds from the config.
			checkbox.enabled = Config.IsCheck;
			if(Config.IsCheck) {
				checkbox.checkedClip = Config.SoundChecked.clip;
				checkbox.checkedVolume = Config.SoundChecked.volume;
				checkbox.checkedPitch = Config.SoundChecked.pitch;
				
				checkbox.uncheckedClip = Config.SoundUnchecked.clip;
				checkbox.uncheckedVolume = Config.SoundUnchecked.volume;
				checkbox.uncheckedPitch = Config.SoundUnchecked.pitch;
			}
			else {
				GameObject.Destroy(checkmark.gameObject);
			}
		}

		if(!String.IsNullOrEmpty(Config.ComponentClass)) {
			// ComponentClass is a type name resolved at runtime; a null or empty value adds
			// nothing.
			gameObject.AddComponent(Config.ComponentClass);
		}

		if(background != null) {
			background.spriteName = Config.SpriteName;
			background.depth = Config.Depth;
			// The checkmark is drawn one depth above the background; for example, depth 5 puts the
			// checkmark at 6.
			checkmark.depth = background.depth + 1;
		}
	}

	void OnClick()
	{
		// HideWhenClick decides whether the settings panel closes after this click.
		GameObject.Find("0_Settings").GetComponent<SettingsBehaviour>().ClickButton(Config.HideWhenClick);
	}
}
