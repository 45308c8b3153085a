using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Menus the configuration file.
/// </summary>
[Serializable]
public class ConfigMenus {
	/// <summary>
	/// Type of orientation availables.
	/// </summary>
	public enum ScreenOrientationE { Vertical, Horizontal }
	
	public const string NAME_MAINMENU = "MainMenu";
	public const string NAME_GAMEPLAY = "GamePlay";

	public string ScreensRoot;
	public string PopupsRoot;
	public List<string> Anchors;
	public List<string> KeepAlive;

	public List<string> KeepAliveGameObjects;

	public float ZHidden = 50;
	public float ZShown;
	public float ZShownPlus = -6;
	public float ZPopupBase = -50;
	public float ZPopupPlus = -10;
	public List<ConfigScene> Scenes;
	public List<string> MoreGameMenus;
	public ConfigMenus.ScreenOrientationE ScreenOrientation;
	public string NameWaitingMenu = "BuyCardBoardsPopup";
		
	#region Sugar

	/// <summary>
	/// The anchor set.
	/// </summary>
	private HashSet<string> anchorsSet;

	/// <summary>
	/// Whether the specified screen is anchor or not.
	/// </summary>
	/// <param name="screen">Screen.</param>
	public bool IsAnchor(string screen) {
		// From list to set
		if (null == anchorsSet)
			anchorsSet = new HashSet<string>(Anchors);
		else if (Anchors.Count != anchorsSet.Count) {
			// The cached set is rebuilt only when the counts differ. Replacing an entry in place
			// without changing the count keeps the old set. Duplicates in Anchors make the counts
			// never match, so the set is rebuilt on every call.
			anchorsSet.Clear();
			foreach (string anchor in Anchors)
				anchorsSet.Add(anchor);
		}

		// Screens that are kept alive also count as anchors.
		return anchorsSet.Contains(screen) || ShouldKeepAlive(screen);
	}
	
	/// <summary>
	/// The keep alive set.
	/// </summary>
	private HashSet<string> keepAliveSet;
	
	/// <summary>
	/// The keep alive game objects set.
	/// </summary>
	private HashSet<GameObject> keepAliveSetGameObjects;

	/// <summary>
	/// Whether the specified menu should be kept alive or not.
	/// </summary>
	/// <param name="menu">Menu.</param>
	public bool ShouldKeepAlive(MenuShown menu)
	{
		// Update data
		UpdateSetAliveByGameObject();
		
		// Perform work
		bool serviceResult = false;
		// Any other origin returns false.
		switch (menu.From) {
		case MenuShownFrom.GameObject:
			serviceResult = keepAliveSetGameObjects.Contains (menu.GameObject);
			break;
			
		case MenuShownFrom.Resources:
			serviceResult = ShouldKeepAlive(menu.Name);
			break;
		}
		return serviceResult;
	}
		
	/// <summary>
	/// Whether the specified screen should be kept alive or not.
	/// </summary>
	/// <param name="screen">Screen.</param>
	public bool ShouldKeepAlive(string screen) {
		// Update data
		UpdateSetAliveByName();
		
		// Perform work
		return keepAliveSet.Contains(screen);
	}

	/// <summary>
	/// Tells whether the given screen is among the game screens <see cref="MoreGameMenus"/> or not.
	/// </summary>
	/// <param name="screen">Screen to be checked.</param>
	public bool IsGameMenu(string screen) {
		// Update data
		UpdateSetGameMenus();
		
		// Perform work
		return gameMenus.Contains(screen);
	}

	/// <summary>
	/// Update the set of alive objects given.
	/// </summary>
	private void UpdateSetAliveByGameObject()
	{
		// From list to set
		if (keepAliveSetGameObjects == null)
			keepAliveSetGameObjects = new HashSet<GameObject>();
		// Same count-based rebuild rule as above. GameObject.Find returns only active objects.
		if (KeepAliveGameObjects.Count != keepAliveSetGameObjects.Count) {
			keepAliveSetGameObjects.Clear();
			foreach (string gameObjectName in KeepAliveGameObjects) {
				// Get object name
				string gameObjectNameWOrientation = AlbeRixConsts.GetObjectNameWithOrientation(gameObjectName, ScreenOrientation);

				// Retrieve new element
				GameObject gameObject = GameObject.Find(gameObjectNameWOrientation);
				// Throwing here leaves the set partly filled. The counts then still differ, so the
				// next call retries the whole rebuild.
				if (null == gameObject)
					throw new ArgumentException("Game object not found", gameObjectNameWOrientation);
				
				keepAliveSetGameObjects.Add(gameObject);
			}
		}
	}
	
	/// <summary>
	/// Update the set of alive objects given.
	/// </summary>
	void UpdateSetAliveByName ()
	{
		// From list to set
		if (null == keepAliveSet)
			keepAliveSet = new HashSet<string>(KeepAlive);
		else if (KeepAlive.Count != keepAliveSet.Count) {
			keepAliveSet.Clear();
			foreach (string anchor in KeepAlive)
				keepAliveSet.Add(anchor);
		}
	}
	
	#endregion

	// Sets of screens with theirs preserved status
	
	/// <summary>
	/// The game menus.
	/// </summary>
	private HashSet<string> gameMenus;

	/// <summary>
	/// Update the set of preservable objects given.
	/// </summary>
	private void UpdateSetGameMenus() {
		// From group and other things to a set
		if ((null == gameMenus) || (gameMenus.Count != MoreGameMenus.Count + 1)) {
			// The expected size is MoreGameMenus plus the waiting menu. If NameWaitingMenu is
			// empty or already listed, the counts never match and the set is rebuilt on every
			// call.
			gameMenus = new HashSet<string>(MoreGameMenus);
		}
		if (!string.IsNullOrEmpty(NameWaitingMenu))
		{
			gameMenus.Add(NameWaitingMenu);
		}
	}
}
