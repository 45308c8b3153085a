using System;
using System.Collections;
using System.Collections.Generic;
using CyteTec.Localization;
using CyteTec.Utils;
using CyteTecGUI.Localization;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Match;
using UnityEngine;

public class BuddiesBehaviour : MonoBehaviour
{
    public UIInput input;
    public GameObject buddiesGO;
    public UIGrid buddiesTable;
    public GameObject usersGO;
    public UITablePositioned usersTable;
    public PrivateChatRootBehaviour privateChatRoot;
    public GameObject backGO;
    public MoreInfoBehaviour moreInfoBehaviour;
    public GameObject noPrivateMessagesGO;

    Dictionary<int, GameObject> mBuddies;
    
    void Awake()
    {
        if (input == null)
        {
            input = transform.Find("UpperPanel/SearchInput").GetComponent<UIInput>();
            if (input == null) throw new ArgumentNullException("input");
        }

        if (buddiesGO == null)
        {
            buddiesGO = transform.Find ("BuddiesGridPanel").gameObject;
            if (buddiesGO == null) throw new ArgumentNullException("buddiesGO");
        }

        if (buddiesTable == null)
        {
            buddiesTable = transform.Find ("BuddiesGridPanel/Table").GetComponent<UIGrid>();
            if (buddiesTable == null) throw new ArgumentNullException("buddiesTable");
        }

        if (usersGO == null)
        {
            usersGO = transform.Find ("UsersGridPanel").gameObject;
            if (usersGO == null) throw new ArgumentNullException("usersGO");
        }
        
        if (usersTable == null)
        {
            usersTable = transform.Find ("UsersGridPanel/Table").GetComponent<UITablePositioned>();
            if (usersTable == null) throw new ArgumentNullException("usersTable");
        }

        if (privateChatRoot == null) 
        {
            privateChatRoot = transform.GetComponentInParent<PrivateChatRootBehaviour>();
            if (privateChatRoot == null) throw new ArgumentNullException("privateChatRoot");
        }

        if (backGO == null)
        {
            backGO = transform.Find("UpperPanel/BackButton").gameObject;
            if (backGO == null) throw new ArgumentNullException("backGO");
        }

        if (moreInfoBehaviour == null)
        {
            moreInfoBehaviour = transform.Find("MoreInfoPanel").gameObject.GetComponent<MoreInfoBehaviour>();
            if (moreInfoBehaviour == null) throw new ArgumentNullException("moreInfoBehaviour");
        }

        if (noPrivateMessagesGO == null)
        {
            throw new ArgumentNullException("noPrivateMessagesGO");
        }
        
        mBuddies = new Dictionary<int, GameObject>();
    }

    void Start () 
    {
        if (SfsClient != null)
        {
            SfsClient.onUserEntersRoom += OnUserEntersRoom;
            SfsClient.onUserExitsRoom += OnUserExitsRoom;
            SfsClient.onEnteredRoom += OnEnteredRoom;
        }
    }

    void OnEnable()
    {
        buddiesTable.Reposition();
    }

    void OnDestroy () 
    {
        if (SfsClient != null)
        {
            SfsClient.onUserEntersRoom -= OnUserEntersRoom;
            SfsClient.onUserExitsRoom -= OnUserExitsRoom;
            SfsClient.onEnteredRoom -= OnEnteredRoom;
        }
    }

    private SFS sfsClient;
    private SFS SfsClient 
    {
        get 
        {
            if(sfsClient == null && PerpetuousObjectBehaviour.Instance != null) 
            {
                sfsClient = PerpetuousObjectBehaviour.Instance.SFSClient.SfsClient;
            }
            return sfsClient;
        }
    }

    //**************** GUI FUNCIONALITY ********************
    
    void InputHandler() 
    {
        SearchUsers(input.text);
    }
    
    public void GoToPrivateChat(User user)
    {
        ChatControllerBehaviour.Instance.ActiveTab("TabPrivate");
        
        GameObject buddyGO = null;
        
        int buddyId = user.ContainsVariable("userId") ? user.GetVariable ("userId").GetIntValue () : -1;
        if(mBuddies.ContainsKey(buddyId))
        {
            buddyGO = mBuddies[buddyId];        
        } 
        else 
        {
            buddyGO = AddBuddyGameObject (user);
            PerpetuousObjectBehaviour.Instance.NotifyEvent("openprivatechat",
				new BackendExtraData(null, new object[]{user.Id}, null), null);
        }
        
        privateChatRoot.GoToPrivateChat(buddyGO.GetComponent<BuddyBehaviour>());
        PerpetuousObjectBehaviour.Instance.ChatController.ShowChatOnPrivateMessageReceived();
    }

    public void Show()
    {
        GoToBuddies();
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
    
    //**************** BUDDIES GAMEOBJECTS FUNCIONALITY ********************
    public void GoToBuddies()
    {
        HideUsers();
        ShowBuddies();
    }

    public GameObject AddBuddyGameObject(User user)
    {
        int buddyId = user.ContainsVariable("userId") ? user.GetVariable ("userId").GetIntValue () : -1;

        GameObject newObj = null;

        if (buddyId >= 0 && !mBuddies.ContainsKey(buddyId))
        {
            newObj = BuddyBehaviour.InstantiateNew (user, this);

            if(newObj != null) 
            {
                newObj.transform.parent = buddiesTable.transform;
                newObj.transform.localPosition = Vector3.zero;
                newObj.transform.localRotation = Quaternion.identity;
                newObj.transform.localScale = Vector3.one;
                    
                mBuddies.Add(buddyId, newObj);
                buddiesTable.Reposition();

                ShowNoPrivates();
            }
        }
        
        return newObj;
    }

    public void RemoveBuddyGameObject(User user)
    {
        int buddyId = user.ContainsVariable("userId") ? user.GetVariable ("userId").GetIntValue () : -1;

        if (buddyId >= 0 && mBuddies.ContainsKey(buddyId))
        {
            GameObject buddyGO = mBuddies[buddyId];
        
            if(buddyGO != null) 
            {
                // the references won't be destroyed immediately so the item continues in the
                // project hierachy window. DestroyImmediate() should fix that
                DestroyImmediate (buddyGO);
                mBuddies.Remove(buddyId);

                StartCoroutine("RepositionAtEndOfFrame");

                ShowNoPrivates();
            }
        }
    }
    
    public void AddBuddyMessage(User sender, int senderId, string name, string message, bool isItMe, int level, string avatar, string country, int receiverId, bool isChatActive) 
    {
        int buddyId = isItMe ? receiverId : senderId;
        if(mBuddies.ContainsKey(buddyId)) 
        {
            GameObject go = mBuddies[buddyId];
            if(go != null) 
            {
                BuddyBehaviour buddy = go.GetComponent<BuddyBehaviour>();
                if(buddy != null)
                {
                    buddy.AddMessage(new PrivateMessage(sender, senderId, name, message, isItMe, level, avatar, country), isChatActive);
                }
            }
        }
    }
    
    IEnumerator RepositionAtEndOfFrame()
    {
        yield return new WaitForEndOfFrame();
        buddiesTable.Reposition();
    }
    
    //**************** USERS POPUP GUI ********************
    void SearchUsers(string userName) 
    {
        MatchExpression exp = new MatchExpression("username", StringMatch.CONTAINS, userName);
        SfsClient.FindUsers(exp, null, 0, (List<User> users) => 
        {
            if (users.Count > 0) 
            {
                bool shouldGoToUsers = false;
                
                CleanUsersGameObjects();
                
                for (int i = 0; i < users.Count; ++i) 
                {
                    User user = users[i];

                    if(!user.IsItMe) 
                    {
                        AddUserGameObject(user);
                        shouldGoToUsers = true;
                    }
                }
            
                if(shouldGoToUsers) 
                {
                    GoToUsers ();
                }
            }
        });
    }


    void AddUserGameObject(User user)
    {
        GameObject newObj = UserItem.InstantiateNew (user, this);

        if(newObj != null) 
        {
            newObj.transform.parent = usersTable.transform;
            newObj.transform.localPosition = Vector3.zero;
            newObj.transform.localRotation = Quaternion.identity;
            newObj.transform.localScale = Vector3.one;
        
            usersTable.Reposition();
        }
    }

    void CleanUsersGameObjects()
    {
        foreach (Transform child in usersTable.transform) 
        {
            Destroy(child.gameObject);
        }

        usersTable.Reposition();
    }

    void ShowBuddies()
    {
        ShowNoPrivates();
        buddiesGO.SetActive(true);
        buddiesGO.GetComponent<UIDraggablePanel>().ResetPosition();
    }
    
    void HideBuddies()
    {
        HideNoPrivates();
        buddiesGO.SetActive(false);
    }
    
    void ShowUsers()
    {
        backGO.SetActive(true);
        usersGO.SetActive(true);
        usersGO.GetComponent<UIDraggablePanel>().ResetPosition();
    }
    
    void HideUsers()
    {
        backGO.SetActive(false);
        usersGO.SetActive(false);
    }

    void GoToUsers()
    {
        HideBuddies();
        ShowUsers();
    }

	//**************** MORE INFO POPUP GUI ********************
	void ShowMoreInfo(GameObject go)
	{	
		BuddyBehaviour buddyBehavoiur = NGUITools.FindInParents<BuddyBehaviour>(go);
		User buddyUser = buddyBehavoiur.User;
	    int userId = buddyUser.ContainsVariable("userId") ? buddyUser.GetVariable ("userId").GetIntValue () : -1;
        bool isFriend = PerpetuousObjectBehaviour.Instance.Account.IsFriend(userId);

	    if(buddyBehavoiur != null) 
	    {			
			moreInfoBehaviour.Show(buddyUser, userId, buddyBehavoiur.Name, go.transform.position, isFriend, true);
	    }
	}

    void ShowNoPrivates()
    {
        bool hasGameObjects = buddiesTable.transform.childCount > 0;

        noPrivateMessagesGO.SetActive(!hasGameObjects);
    }

    void HideNoPrivates()
    {
        noPrivateMessagesGO.SetActive(false);
    }
    
    void OnUserExitsRoom(object sender, SFSArgs e)
    {
        User user = e.args["user"] as User;
        UpdateBuddyState(user, false);
    }
    
    void OnUserEntersRoom(object sender, SFSArgs e)
    {
        User user = e.args["user"] as User;
        UpdateBuddyState (user, true);
    }
    
    void UpdateBuddyState(User user, bool state)
    {
        int buddyId = user.ContainsVariable("userId") ? user.GetVariable ("userId").GetIntValue () : -1;

        if(mBuddies.ContainsKey(buddyId)) 
        {
            mBuddies[buddyId].GetComponent<BuddyBehaviour>().State = state;
        }
    }
    
    void OnEnteredRoom(object o, SFSArgs e) 
    {
        ClearBuddies();
    }
    
    void ClearBuddies()
    {
        foreach (KeyValuePair<int, GameObject> item in mBuddies)
        {
            DestroyImmediate(item.Value);
        }

        mBuddies.Clear();

        if(ChatControllerBehaviour.Instance.privateChatRootBehaviour.gameObject.activeSelf) {
            StartCoroutine("RepositionAtEndOfFrame");
        }

        ShowNoPrivates();
    }
}

public class BuddyBehaviour : MonoBehaviour 
{
    const string prefab = "chat/BuddyItem";
    
    public UILabel nameLabel;
    public GameObject connected;
    public GameObject disconnected;

    public UILocalize localizeComponent;
    public UITexture userAvatar;
    public UIButtonMessage buttonMessage;
    public UILabel textLabel;
    public UILabel timeLabel;

    public GameObject notReadGO;
    public UILabel notReadLabel;

    public float maxImagenWidth = 64f;
    public float maxImagenHeight = 64f;
    
    private string mName;

    private int mNumNotRead = 0;
    
    void Awake()
    {
        if (nameLabel == null)
        {
            nameLabel = transform.Find("Title").GetComponent<UILabel>();
            if (nameLabel == null) throw new ArgumentNullException("nameLabel");
        }

        if (connected == null)
        {
            connected = transform.Find("Connected").gameObject;
            if (connected == null) throw new ArgumentNullException("connected");
        }

        if (disconnected == null)
        {
            disconnected = transform.Find("Disconnected").gameObject;
            if (disconnected == null) throw new ArgumentNullException("disconnected");
        }

        if (localizeComponent == null)
        {
            localizeComponent = transform.Find("Level").GetComponent<UILocalize>();
            if (localizeComponent == null) throw new ArgumentNullException("localizeComponent");
        }

        if (userAvatar == null)
        {
            userAvatar = transform.Find("Avatar").GetComponent<UITexture>();
            if (userAvatar == null) throw new ArgumentNullException("userAvatar");
        }

        if (buttonMessage == null)
        {
            buttonMessage = transform.Find("SeeButton").GetComponent<UIButtonMessage>();
            if (buttonMessage == null) throw new ArgumentNullException("buttonMessage");
        }

        if (textLabel == null)
        {
            textLabel = transform.Find("Text").GetComponent<UILabel>();
            if (textLabel == null) throw new ArgumentNullException("textLabel");
        }

        if (timeLabel == null)
        {
            timeLabel = transform.Find("Time").GetComponent<UILabel>();
            if (timeLabel == null) throw new ArgumentNullException("timeLabel");
        }

        if (notReadGO == null)
        {
            notReadGO = transform.Find("NotRead").gameObject;
            if (notReadGO == null) throw new ArgumentNullException("notReadGO");
        }

        if (notReadLabel == null)
        {
            notReadLabel = transform.Find("NotRead/Label").GetComponent<UILabel>();
            if (notReadLabel == null) throw new ArgumentNullException("notReadLabel");
        }

        crono = gameObject.AddComponent<ChatCronoBehaviour>();

        Messages = new List<PrivateMessage>();
    }

    void Start()
    {
        OnChatCronoTic (crono, 0);
        crono.OnChatCronoTic += OnChatCronoTic;
    }

    void OnDestroy()
    {
        crono.OnChatCronoTic -= OnChatCronoTic;
    }

    public static GameObject InstantiateNew(User user, BuddiesBehaviour buddiesBehaviour)
    {
        GameInfoBehaviour GameInfo = PerpetuousObjectBehaviour.Instance.GameInfo;
        GameObject newObj = null;

        string objectName = AlbeRixConsts.GetObjectNameWithOrientation(prefab, PerpetuousObjectBehaviour.Instance.ConfigMenus.ScreenOrientation);
        newObj = Instantiate(Resources.Load(objectName)) as GameObject;
        
        if(newObj != null) 
        {
            BuddyBehaviour buddyComponent = newObj.GetComponent<BuddyBehaviour>();
            buddyComponent.User = user;

            int userId = user.ContainsVariable("userId") ? user.GetVariable ("userId").GetIntValue () : -1;
            BackendMethods3.GetUserInfo(userId, StatsInfo.All, GameInfo.GameObjects.GetId(AlbeRixConfig.ProgIdPoints).ToString(), null, AlbeRixConfig.GameName,
                                      (result, response) =>
                    {
                        if(result)
                        {
                            Dictionary<string, object> map = response.Response;
                            buddyComponent.Name = map["username"] as string;
                            buddyComponent.AvatarURL = map["avatar"] as string;

                            Dictionary<string, object> pointsMap = map [GameInfo.GameObjects.GetId(AlbeRixConfig.ProgIdPoints).ToString()] as Dictionary<string, object>;
                            int points = (int)pointsMap ["amount"];
                            buddyComponent.Level = FenroRel.GetLevel(points).ToString ("0");
                        }
                    });
            buddyComponent.State = true;
            buddyComponent.Text = "no_private_messages".Localize();
            buddyComponent.BuddiesController = buddiesBehaviour;
            buddyComponent.buttonMessage.target = buddiesBehaviour.gameObject;
        }

        return newObj;
    }
    
    public User User
    {
        get;
        private set;
    }
    
    public string Name {
        get { return mName; }
        set {
            mName = value;
            nameLabel.text = value;
        }
    }

    string Level {
        set { localizeComponent.parameters = new string[] { value.ToString() }; }
    }
    
    string AvatarURL {
        set {
            Texture2DCached.NewInstance().CacheUrl(value, 
                texture => 
                {
                    userAvatar.mainTexture = texture;                    
                    if(texture != null) 
                    {
                        Texture2D cropedTexture = Texture2DCached.ClipTexture((Texture2D)texture, 0, (int)(texture.height * 0.5f), texture.width, (int)(texture.height * 0.5f));
                        
                        // resize proportionally
                        float widthRatio = cropedTexture.width > maxImagenWidth ? maxImagenWidth / cropedTexture.width : 1;
                        float heightRatio = cropedTexture.height > maxImagenHeight ? maxImagenHeight / cropedTexture.height : 1;
                        float ratio = Math.Min(widthRatio, heightRatio);
                        
                        // set the new texture and size
                        userAvatar.mainTexture = cropedTexture;
                        userAvatar.transform.localScale = new Vector2(cropedTexture.width  * ratio, cropedTexture.height * ratio);
                        userAvatar.enabled = true;
                    }
                }
            );
        }
    }
    
    public bool State {
        set {
            connected.SetActive(value);
            disconnected.SetActive(!value);
        }
    }
    
    public string Text {
        set { textLabel.text = value; }
    }

    public int NumNotRead
    {
        get { return mNumNotRead; }
        set
        {
            mNumNotRead = value;

            bool isMoreThan0 = value > 0;
            notReadLabel.text = value <= 99 ? value.ToString () : "+99";
            notReadGO.SetActive(isMoreThan0);
        }
    }
    
    public List<PrivateMessage> Messages
    {
        get;
        private set;
    }
    
    public void AddMessage(PrivateMessage msg, bool isChatActive) 
    {
        Messages.Add(msg);
        Text = msg.Message;
        
        if(!isChatActive)
        {
            NumNotRead++;
        }
    }
    
    public BuddiesBehaviour BuddiesController
    {
        get;
        private set;
    }

    ChatCronoBehaviour crono;
    void OnChatCronoTic (ChatCronoBehaviour crono, float seconds)
    {
        timeLabel.text = crono.ToStringMessage(seconds);
    }
    
    private SFS sfsClient;
    private SFS SfsClient 
    {
        get 
        {
            if(sfsClient == null && PerpetuousObjectBehaviour.Instance != null) 
            {
                sfsClient = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();
            }
            return sfsClient;
        }
    }

    void Quit()
    {
        BuddiesController.RemoveBuddyGameObject(User);
    }
    
    void GoToPrivateChat()
    {
        BuddiesController.GoToPrivateChat(User);
    }
}
