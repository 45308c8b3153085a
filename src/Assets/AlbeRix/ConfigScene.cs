using System;

/// <summary>
/// Scene configuration.
/// </summary>
[Serializable]
public class ConfigScene {
	public string ScenenName;
	public string ScenenMainMenu;
}
