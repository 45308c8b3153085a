using UnityEngine;

/// <summary>
/// It contains the info for one game 
/// </summary>
public class GamePrivateConfig : MonoBehaviour
{
	public UIAtlas         MainAtlas;
	
	// Config screens and interface for AlbeRix
	public ConfigMenus     ConfigMenus;
	
	// Config for the SFS extension
	public string SFSExtensionName = "SFS_Game_Extension";
	/// <summary>
	/// Unity serializes these public strings, so values set in the inspector replace these
	/// defaults.
	/// </summary>
	public string SFSExtensionClassName = "SFS_CLASS_NAME";
}
