/*
 * Shows one game room in the lobby list: its localized name, skin sprite, entry price and seated
 * players, with a blocker overlay when the room cannot be joined. Init reads the name, price and
 * skin from room variables, then asks the backend for the seated user ids; that reply fills the
 * player slots and runs the blocker check. When the server reports a user-count change for this
 * room, the slots are cleared and fetched again, and credit updates rerun the blocker check.
 * Clicking joins the game and opens the gameplay screen, or shows a connection message when the
 * join fails.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Variables;
using CyteTecGUI.Localization;

public class RoomItemBehaviour : MonoBehaviour 
{
	private const string ROOMS_LIST_KEY = "Rooms";
	private const string USERS_DATA_KEY = "Users";

    public UILocalize nameLocalize;
    public UISprite skin;
    public UILabel price;
    public PlayerItemBehaviour[] players;
    public GameObject blocker;
    public UILabel label;
    public UISprite sprite;
    private string mName;
    private int mPrice;
    private string mSkin;
    private SFS sfsClient;
    /// <summary>
    /// Reason text for the last block; only a check that blocks overwrites it, so it carries over
    /// between checks.
    /// </summary>
    string message = string.Empty;

    private void Awake()
    {
        if (nameLocalize == null)
        {
            nameLocalize = transform.Find("Name").GetComponent<UILocalize>();

            if (nameLocalize == null)
            {
                throw new ArgumentNullException("nameLocalize");
            }
        }

        if (skin == null)
        {
            skin = transform.Find("Skin").GetComponent<UISprite>();

            if (skin == null)
            {
                throw new ArgumentNullException("skin");
            }
        }

        if (price == null)
        {
            price = transform.Find("Price").GetComponent<UILabel>();

            if (price == null)
            {
                throw new ArgumentNullException("price");
            }
        }

        if (players == null)
        {
            players = transform.Find("PlayersGrid").GetComponentsInChildren<PlayerItemBehaviour>();

            if (players == null)
            {
                throw new ArgumentNullException("players");
            }
        }
    }

    void Start()
    {
        if (SfsClient != null)
        {
            SfsClient.onUserCountChange += OnUserCountChange;
        }

		// A credit change can cross the room price, so the blocker is checked again on each
		// credits update.
		PerpetuousObjectBehaviour.Instance.Account.AddOnUserObjectUpdated("credits", Account_UserProfileUpdated);
   }

    private void OnEnable()
    {
    }

    void OnDestroy()
    {
        if (SfsClient != null)
        {
            SfsClient.onUserCountChange -= OnUserCountChange;
        }

		// Removes both handlers so a destroyed item gets no more callbacks.
		PerpetuousObjectBehaviour.Instance.Account.RemoveOnUserObjectUpdated("credits", Account_UserProfileUpdated);
	}

    public string Name
    {
        get
        {
            return mName;
        }
        private set
        {
            mName = value;
            nameLocalize.key = mName;
        }
    }

    public string Skin
    {
        get
        {
            return mSkin;
        }
        private set
        {
            mSkin = value;
            skin.spriteName = mSkin;
        }
    }

    public int Price
    {
        get
        {
            return mPrice;
        }
        private set
        {
            mPrice = value;
            // Shows the number followed by a '≠' character, for example 250 shows as "250≠".
            price.text = mPrice.ToString() +'≠';
        }
    }

    /// <summary>
    /// Loads the RoomItem prefab, parents it and fills it from the room; returns false only when
    /// the prefab did not instantiate as a GameObject.
    /// </summary>
    public static bool InstantiateNew(Room room, Transform parent)
    {
        bool returnValue = false;
        GameObject roomItemObj = Instantiate(Resources.Load("RoomItem")) as GameObject;
       
        if (roomItemObj != null)
        {
            returnValue = true;
            RoomItemBehaviour roomItem = roomItemObj.GetComponent<RoomItemBehaviour>();
            roomItem.Init(room, parent);
        }

        return returnValue;
    }

    private void Init(Room room, Transform parent)
    {
        // Resets the local transform after reparenting so the grid alone decides placement.
        this.transform.parent = parent;
        this.transform.localPosition = Vector3.zero;
        this.transform.localRotation = Quaternion.identity;
        this.transform.localScale = Vector3.one;

        Name = room.Name;

        Price = room.ContainsVariable("price") ? ((UserVariable)room.GetVariable("price")).GetIntValue() : -1;

        // The skin variable holds a game object id, which is replaced by that object's sprite
        // name; without the variable the sprite name stays empty.
        string roomSkin = room.ContainsVariable("skin") ? ((UserVariable)room.GetVariable("skin")).GetStringValue() : string.Empty;

        if (!string.IsNullOrEmpty(roomSkin))
        {
            BackendGameObjectInfo skinObj = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[roomSkin];  
            roomSkin = skinObj["sprite"].ToString();
        }

        Skin = roomSkin;
        // Runs last because the player query uses Name, set above.
        SetPlayers();
    }

	void Account_UserProfileUpdated (AccountBehaviour instance, string key, int value)
	{
		if ("credits".Equals (key))
			Blocker ();
	}

    private void Blocker()
    {
        bool blocked = SetBlockerByNumPlayers();
        // The price check sits before the || so it always runs; when both checks block, its
        // message replaces the full-room one.
        blocked = SetBlockerByPrice() || blocked;

        SetBlocker(blocked, message);
    }
    #region Blocker methods
    private bool SetBlockerByPrice()
    {
		int userCredits = PerpetuousObjectBehaviour.Instance.Account.Credits;
        // For example 50 credits against a price of 100 blocks the room.
        bool blocked = userCredits < Price;

        if (blocked)
        {
            message = CyteTec.Localization.Localization.Localize("block_room_price");
        }

        return blocked;
    }

    private bool SetBlockerByNumPlayers()
    {
        // The room counts as full when exactly four slots hold a positive id.
        bool blocked = CountPlayersInRoom() == 4;

        if (blocked)
        {
            message = CyteTec.Localization.Localization.Localize("TriviaFullRoom");
        }

        return blocked;
    }

    private void SetBlocker(bool enabled, string message)
    {
        bool blocked = enabled;

        // Turning the collider off stops clicks, so OnClick cannot try to join a blocked room.
        transform.GetComponent<BoxCollider>().enabled = !blocked;
        blocker.SetActive(blocked);

        // The label changes only when blocking; once unblocked the old text stays but the overlay
        // is hidden.
        if (enabled)
        {
            label.text = message;
        }
        
    }
    #endregion

    private void OnClick()
    {
		SfsClient.JoinGame (Name, delegate(bool joined) {

            if (joined)
            {
                PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("GamePlay");
            }
            else{
				MessagePopupPredefined.ShowNeedConnection();
            }

        });
    }

    private void SetPlayers()
    {
        // Reads the Users entry for this room's name under the Rooms list; the first data item of
        // the reply holds the user ids in its integers list.
        BackendMethods3.DataGet(AlbeRixConfig.Community, AlbeRixConfig.GameName, ROOMS_LIST_KEY, Name, USERS_DATA_KEY, (bool result, BackendResponse response) =>
        {
            if (result)
            {
				List<object> datos = response.Response["data"] as List<object>;
				if (datos != null && datos.Count > 0)
				{
					Dictionary<string, object> diccionario = datos[0] as Dictionary<string, object>;
					if (diccionario != null)
					{
						List<object> usersIds = diccionario["integers"] as List<object>;

						if(usersIds != null)
						{
							for (int i = 0; i < usersIds.Count; i++)
							{
								// Ids fill slots in reply order, with the i-th id going to slot i.
								SetPlayer((int) usersIds[i], i);
							}
						}
					}
				}

				// Runs whenever the request succeeds, even with no user data, so the overlay
				// matches the current state.
				Blocker();
            }
        });
    }

    private void SetPlayer(int id, int pos)
    {
        players[pos].Id = id;
    }

    private void CleanPlayers()
    {
        for (int i = 0; i < players.Length; i++)
        {
            players[i].Id = -1;
        }
    }

    private int CountPlayersInRoom()
    {
        int num = 0;

        foreach (PlayerItemBehaviour player in players)
        {
            // Slots cleared by CleanPlayers hold -1, so only positive ids count.
            if (player.Id > 0)
            {
                num++;
            }
        }

        return num;
    }

    private void ResetPlayers()
    {
        // Clears first so slots that were freed since the last fetch do not keep old ids.
        CleanPlayers();
        SetPlayers();
    }
 

    #region Events
    private void OnUserCountChange(object sender, SFSArgs e)
    {
        Room room = e.args["room"] as Room;

        // Only changes for the room this item shows trigger a new fetch.
        if (room.Name == Name)
        {
            ResetPlayers();
        }
    }
    #endregion

    #region Utils
    private SFS SfsClient
    {
        get
        {
            // Finds the SFS component on the persistent object on first use and caches it; returns
            // null while that object is absent.
            if (sfsClient == null && PerpetuousObjectBehaviour.Instance != null)
            {
                sfsClient = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();
            }

            return sfsClient;
        }
    }
    #endregion
}
