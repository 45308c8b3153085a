/*
 * Drives the achievements screen. Awake builds one entry per achievement game object in the own
 * grid. Each enable then dims the ones the account hasn't earned and shows the own tab. The
 * friends tab is built on demand: the friend list is fetched, each friend's info is loaded, and a
 * FriendRoot row with one entry per earned achievement is added for that friend. achievementToId
 * ties every own-grid child back to its achievement id. The static instance lets friend rows call
 * RemoveFriend, which rebuilds the friends tab.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementsBehaviour : MonoBehaviour
{
	//COMPONENTS
	Transform     ownAchievements;
	Transform     ownAchievementsGrid;
	Transform     ownAchievementButton;
	Transform     friendsAchievements;
	Transform     friendsAchievementGrid;
	Transform     friendsAchievementButton;
	/// <summary>
	/// Set by the first Awake. Any later copy destroys its own GameObject, so instance keeps
	/// returning the first one.
	/// </summary>
	private static AchievementsBehaviour _instance = null;
	
	public float maxImagenWidth;
	public float maxImagenHeight;
	public float achievementSize;
	
	//Transform -> achievementId associated
	Dictionary<Transform, int> achievementToId;
	
	// Lock object
	object lockObject;
	
	
	public static AchievementsBehaviour instance
	{
		get
		{
			return _instance;
		}
	}
	/// <summary>
	/// Escape quits the application for as long as this behaviour is enabled.
	/// </summary>
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
			Application.Quit();
	}
	void Awake()
	{
		//Ensure the behaviour is a singleton
		if (_instance != null && _instance != this)
		{
			// A duplicate removes its whole GameObject and returns before touching _instance or
			// building entries.
			Destroy(this.gameObject);
			return;
		}
		_instance = this;
		
		//Find all the ggameObjects
		ownAchievements         = transform.FindChild("Own Root");
		ownAchievementsGrid     = transform.FindChild("Own Root/OwnClippingPanel/Grid");
		ownAchievementButton    = transform.FindChild("FramePanel/Left Options/My Achivements");
		friendsAchievements     = transform.FindChild("FriendsRoot");
		friendsAchievementGrid  = transform.FindChild("FriendsRoot/FriendsClippingPanel/Grid");
		friendsAchievementButton = transform.FindChild("FramePanel/Left Options/Friends Achivements");
		
		//Pre-instantiate all the achievements with their data
		achievementToId = new Dictionary<Transform, int>();
		
		Vector3 spawnPoint = new Vector3(250, -25, 0);
		// One prefab per id of type "achievement". Ids without info are skipped, so the grid can
		// hold fewer entries than there are ids.
		foreach(int id in PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetIdsByType("achievement"))
		{
			BackendGameObjectInfo achievement = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[id];
			if (achievement != null)
			{
				// Each entry gets an identity local transform so that only the grid places it. The
				// icon comes from the "sprite" field, and the background colour from a fixed hex
				// string.
				GameObject achievementGO = Instantiate(Resources.Load("Achieve/Achivement")) as GameObject;
				achievementGO.transform.parent = ownAchievementsGrid;
				achievementGO.transform.localPosition = Vector3.zero;
				achievementGO.transform.localRotation = Quaternion.identity;
				achievementGO.transform.localScale = Vector3.one;
				achievementGO.transform.FindChild("Icon").GetComponent<UISprite>().spriteName = (string) achievement["sprite"];
				achievementGO.transform.FindChild("IconBackground").GetComponent<UISprite>().color =
					ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB).Deserialize("FFFFFF");
				achievementGO.transform.parent = ownAchievementsGrid;

				//Map this achievement with its transform
				achievementToId[achievementGO.transform] = (int) achievement["id"];
			}
		}
		
		// SetFriendAchievements locks on this object.
		lockObject = new object();
	}

	/// <summary>
	/// Every time the screen is enabled, the own entries are refreshed from the account and the own
	/// tab is shown.
	/// </summary>
	void OnEnable()
	{
		LoadSelfAchievements();
		OwnAchivements();
	}
	
	
	///////////////////////
	///VIEW NAVIGATION  ///
	///////////////////////
	void FriendsAchivements()
	{
		// The waiting popup covers the load. The tab switch happens only in the callback, after
		// the friend list has been fetched.
		WaitingPopUpBehaviour.instance.Show(null);

		LoadFriendsAchievements( () =>
		{
			//View - We dont use the unview/view methods, just set directrly the parameters 
			WaitingPopUpBehaviour.instance.Hide();
			
			ownAchievementButton.FindChild("BackgroundOn").gameObject.SetActive(false);
			ownAchievementButton.FindChild("BackgroundOff").gameObject.SetActive(true);

			ownAchievements.gameObject.SetActive(false);
			SetActiveAchievementsGrid(ownAchievementsGrid, false);
			
			friendsAchievementButton.FindChild("BackgroundOn").gameObject.SetActive(true);
			friendsAchievementButton.FindChild("BackgroundOff").gameObject.SetActive(false);
			
			friendsAchievements.gameObject.SetActive(true);
			SetActiveAchievementsGrid(friendsAchievementGrid, true);
		});
	}
	/// <summary>
	/// Mirror of the switch in FriendsAchivements: the own button, root and entries are shown, and
	/// the friends ones are hidden. No loading is involved.
	/// </summary>
	void OwnAchivements()
	{
		
		ownAchievementButton.FindChild("BackgroundOn").gameObject.SetActive(true);
		ownAchievementButton.FindChild("BackgroundOff").gameObject.SetActive(false);
		
		ownAchievements.gameObject.SetActive(true);
		SetActiveAchievementsGrid(ownAchievementsGrid, true);
		
		friendsAchievementButton.FindChild("BackgroundOn").gameObject.SetActive(false);
		friendsAchievementButton.FindChild("BackgroundOff").gameObject.SetActive(true);
		
		friendsAchievements.gameObject.SetActive(false);
		SetActiveAchievementsGrid(friendsAchievementGrid, false);
	}
	
	/// <summary>
	/// Sets each direct child of grid active or inactive; the grid object itself is left unchanged.
	/// </summary>
	private void SetActiveAchievementsGrid(Transform grid, bool active)
	{
		for (int i = 0; i < grid.childCount; i++)
		{
			grid.GetChild(i).gameObject.SetActive(active);
		}
	}
	
	
	/// Called in the BACK to show the user's achievements
	void LoadSelfAchievements()
	{
		//Set our own achievements
		float alphaGray = 0.4941176f;
		int achievementsCounter = 0;
		// Each child's id is read from achievementToId. A child not added in Awake has no key, and
		// the lookup throws KeyNotFoundException.
		for(int i = 0; i < ownAchievementsGrid.GetChildCount(); i++)
		{
			Transform achievement = ownAchievementsGrid.GetChild(i);
			int achievementId = achievementToId[achievement];
			BackendGameObjectInfo info = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[achievementId];
			string achievementDescription = null;
			string achievementTitle = null;
			if (info != null)
			{
				achievementTitle = info["name"] as string;
				achievementDescription = info["description"] as string;
				// An amount above zero means the achievement is earned, and its icon, background
				// and info are shown fully opaque. Otherwise they all take alphaGray.
				int achievementAmount = PerpetuousObjectBehaviour.Instance.Account.GetUserObjectAmount(achievementId);
				if (achievementAmount > 0)
				{
					//Active value for the icon
					achievement.FindChild("Icon").GetComponent<UISprite>().alpha = 1f;
					achievement.FindChild("IconBackground").GetComponent<UISprite>().alpha = 1f;
					achievement.FindChild("Info/Description").GetComponent<UILabel>().alpha = 1;
					achievement.FindChild("Info/Background").GetComponent<UISprite>().alpha = 1;
					achievement.FindChild("Info/Title").GetComponent<UILabel>().alpha = 1;
					
					achievementsCounter++;
				}
				else
				{
					achievement.FindChild("Icon").GetComponent<UISprite>().alpha = alphaGray;
					achievement.FindChild("IconBackground").GetComponent<UISprite>().alpha = alphaGray;
					achievement.FindChild("Info/Description").GetComponent<UILabel>().alpha = alphaGray;
					achievement.FindChild("Info/Title").GetComponent<UILabel>().alpha = alphaGray;
					achievement.FindChild("Info/Background").GetComponent<UISprite>().alpha = alphaGray;
				}

				// The icon is shrunk for every entry that has info, earned or not.
				UISpriteUtil.ShrinkSprite(achievement.Find("Icon").GetComponent<UISprite>());
			}
			
			// Title and description are localized; the title is also upper-cased.
			achievement.FindChild("Info/Description").GetComponent<UILabel>().text = CyteTec.Localization.Localization.Localize(achievementDescription);
			achievement.FindChild("Info/Title").GetComponent<UILabel>().text = CyteTec.Localization.Localization.Localize(achievementTitle).ToUpper();
		}
	}
	
	/// Called in the FRONT (we call this one when we need it on demand) to show another user's achievements
	void LoadFriendsAchievements(System.Action onDone)
	{
		// Clean the friend panel
		foreach (Transform child in friendsAchievementGrid)
		{
			// Destroy only takes effect at the end of the frame, so the old rows are still
			// children when this method returns.
			Destroy(child.gameObject);
		}

		// Captured by the callback and set on the first returned friend id. It alone decides
		// whether "No Friends" shows.
		bool hasFriends = false;
		PerpetuousObjectBehaviour.Instance.Account.GetFriends((idFriends, result) =>
		{
			// A failed fetch adds no rows, so "No Friends" is shown and onDone still runs.
			if (result)
			{		
				foreach(int friendId in idFriends)
				{
					hasFriends = true;
					// Each friend gets a fresh UserInfo captured by its own callback, so each
					// reply fills the right row.
					UserInfo friendInfo = new UserInfo();

					friendInfo.LoadInfoAndObjects(friendId,
						AlbeRixConfig.GameName,
						AlbeRixConfig.ProgIdPoints,
						NvIFacebook.NvIFacebook.instance.AppId,
						"achievement",
						(friendInfoOk) => {
												// A friend whose info fails to load gets no row.
												if(friendInfoOk)
												{
													SetFriendAchievements(friendInfo);
												}
											});
				}
			}
			friendsAchievements.FindChild("No Friends").gameObject.SetActive(!hasFriends);

			// Called once the loads have been started; it doesn't wait for each friend's row to
			// exist.
			onDone();
		}, true);
	}
	/// <summary>
	/// Builds one FriendRoot row for userInfo under the friends grid. Inside it, one entry is added
	/// per achievement whose amount for that user is above zero.
	/// </summary>
	void SetFriendAchievements(UserInfo userInfo)
	{
		// Calls for different friends are serialized on lockObject.
		lock (lockObject)
		{
			//Instantiate a new friend achivement root
			GameObject friendRoot = FriendRootBehaviour.NewInstance(userInfo);
			// Identity local transform so the friends grid alone lays the row out.
			friendRoot.transform.parent = friendsAchievementGrid.transform;
			friendRoot.transform.localPosition = Vector3.zero;
			friendRoot.transform.localRotation = Quaternion.identity;
			friendRoot.transform.localScale = Vector3.one;
			
			//Obtain the achivemente ids the users has
			List<int> hisAchievements = new List<int>();
			// The earned list is built first, so a friend with no achievements still gets a row,
			// just without entries.
			foreach(int achievementId in PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetIdsByType("achievement"))
			{
				if (userInfo.GetObjectAmount(achievementId) > 0)
				{
					hisAchievements.Add(achievementId);
				}
			}
			
			//Show the id achievements he has
			for(int achievementIndex = 0; achievementIndex < hisAchievements.Count; achievementIndex++)
			{
				BackendGameObjectInfo achievement = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[hisAchievements[achievementIndex]];
				
				GameObject fAchievement = Instantiate(Resources.Load("Achieve/FriendAchivement")) as GameObject;
				// Entries go into the row's own inner grid, found by a path in the FriendRoot
				// prefab.
				fAchievement.transform.parent = friendRoot.transform.FindChild("Friend Achivements/Achivements Clipping Panel/Achivements Grid").transform;
				fAchievement.transform.localPosition = Vector3.zero;
				fAchievement.transform.localRotation = Quaternion.identity;
				fAchievement.transform.localScale = Vector3.one;
				fAchievement.transform.FindChild("Title/Label").GetComponent<UILabel>().text = CyteTec.Localization.Localization.Localize((string) achievement["name"]);
				// Colour comes from the "colour" entry of the achievement's "info" dictionary,
				// read as a hex string.
				fAchievement.transform.FindChild("Title/Foreground").GetComponent<UISprite>().color =
					ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB).Deserialize((string) ((Dictionary<string, object>) achievement["info"])["colour"]);
				
				UISprite iconSprite = fAchievement.transform.FindChild("Icon").GetComponent<UISprite>();
				iconSprite.spriteName = (string) achievement["sprite"];
				UISpriteUtil.ShrinkSprite(iconSprite);
				
				// The inner grid is repositioned after each entry, and the outer friends grid once
				// per row after the loop.
				fAchievement.transform.parent.GetComponent<UIGrid>().repositionNow = true;
			}
			friendsAchievementGrid.GetComponent<UIGrid>().repositionNow = true;
		}
	}
	
	/// <summary>
	/// The row passed in isn't read. The whole friends grid is cleared and reloaded without the
	/// popup or tab switch of FriendsAchivements.
	/// </summary>
	public void RemoveFriend(GameObject obj)
    {
        LoadFriendsAchievements( () => {});
    }
}
