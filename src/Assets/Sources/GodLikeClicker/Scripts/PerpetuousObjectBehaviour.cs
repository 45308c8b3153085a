/*
 * Holds the scene's long-lived services as a static singleton, adding most of them as components
 * to its own GameObject in Awake and wiring them together in Start. Start initialises the backend
 * from ConfigAsset values and shows the progress HUD over local game and account loading. On the
 * first backend connection it sends any recorded quit time and starts remote account and game info
 * loads. Both loads report through events, and PostLoaded hands game info to the account only once
 * both have finished.
 */
using UnityEngine;
using CyteTec.Localization;
using System.Collections.Generic;
using System;
using CyteTec.Time;

public class PerpetuousObjectBehaviour : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is only usable after this component has awoken; a second instance's
    /// Awake would replace it.
    /// </summary>
    public static PerpetuousObjectBehaviour Instance
    {
        get;
        private set;
    }

    public ProgressHUD progressHUD;
    public WaitingPopUpBehaviour WaitPopup;

    public ConfigMenus ConfigMenus { get; private set; }
    public MenuControllerBehaviour MenuController { get; private set; }
    public Backend Backend
    {
        get;
        private set;
    }

    public GameInfoBehaviour GameInfo
    {
        get;
        private set;
    }

    public AccountBehaviour Account
    {
        get;
        private set;
    }

    public SFSManagerBehaviour SFSClient
    {
        get;
        private set;
    }

	public UTaskQueue NotificationsQueue
	{
		get;
		private set;
	}

	public BlackListBehaviour BlackList
	{
		get;
		private set;
	}

    public DallaBexFacebook Facebook
    {
        get;
        private set;
    }

    public NotificationChecker NotificationChecker
    {
        get;
        private set;
    }

    public GamePrivateConfig GamePrivateConfig { get; private set; }

	public UIAtlas MainAtlas;

    public WebUserLogin WebUserLogin { get; private set; }

	public CyteTec.Localization.Localization Localizator { get; private set; }

    public LanguageManager LanguageManager { get; private set; }

    /// <summary>
    /// Kept in PlayerPrefs under "lastQuit" and saved on every set, so a value written during quit
    /// survives to the next launch.
    /// </summary>
    public string LastQuit
    {
        get
        {
            return PlayerPrefs.GetString("lastQuit");
        }
        set
        {
            PlayerPrefs.SetString("lastQuit", value);
            PlayerPrefs.Save();
        }
    }

    public ChatControllerBehaviour ChatController
    {
        get
        {
            // Resolved by scene path on every access, and the root name depends on the current
            // screen orientation.
            string rootName = AlbeRixConsts.GetObjectNameWithOrientation("Chat Root", 
                Instance.ConfigMenus.ScreenOrientation);
            string path = "HUD/" + rootName + "/ChatController";
            return GameObject.Find(path).GetComponent<ChatControllerBehaviour>();
        }
    }

    /// <summary>
    /// The user id is sent only when logged in; failures are only logged. date lets a past moment
    /// be reported, as the quit event does with the stored LastQuit.
    /// </summary>
    public void NotifyEvent(string context, BackendExtraData data, string date = default(string))
    {
        int? userId = default(int?);
        if (this.Account.IsLogged)
        {
            userId = this.Account.UserId;
        }
        BackendMethods3.NotifyEvent(AlbeRixConfig.Community, context, data,
                                    AlbeRixConfig.GameName, userId,
                                    SystemInfo.deviceUniqueIdentifier, SystemInfo.deviceName,
                                    SystemInfo.deviceModel, date,
                                    (bool ok, BackendResponse response) =>
        {
            if (!ok)
            {
                Logging.LogWarning(response.ToString());
            }
        });
    }

    /// <summary>
    /// Fails fast if the inspector references are unassigned. LoadGameConfigPrivate must run before
    /// MenuController.Init because it sets ConfigMenus; when the config prefab is missing, Init
    /// receives null.
    /// </summary>
    void Awake()
    {
        Instance = this;
        if (null == progressHUD)
        {
            throw new NullReferenceException("progressHud");
        }

        if (null == WaitPopup)
        {
            throw new NullReferenceException("WaitPopup");
        }
        this.LoadGameConfigPrivate();

        this.MenuController = this.gameObject.AddComponent<MenuControllerBehaviour>();
        this.MenuController.Init(this.ConfigMenus);

        progressHUD.Hide();
        WaitPopup.Hide(false);



        this.Backend = this.gameObject.AddComponent<Backend>();
        this.GameInfo = this.gameObject.AddComponent<GameInfoBehaviour>();
        this.Account = this.gameObject.AddComponent<AccountBehaviour>();
		// NotificationsQueue and NotificationChecker are fetched rather than added, so they must
		// already be on this GameObject.
		this.NotificationsQueue = this.gameObject.GetComponent<UTaskQueue>();
        this.Facebook = this.gameObject.AddComponent<DallaBexFacebook>();
        this.NotificationChecker = this.gameObject.GetComponent<NotificationChecker>();
        this.BlackList = this.gameObject.AddComponent<BlackListBehaviour>();
        this.SFSClient = this.gameObject.AddComponent<SFSManagerBehaviour>();
        this.WebUserLogin = this.gameObject.AddComponent<WebUserLogin>();

        this.gameObject.AddComponent<Soomla.StoreEvents>();

        // Runs after Account has been added, since the SFS client is initialised with it.
        this.SFSClient.Init(this.Account);

        this.Localizator = this.gameObject.AddComponent<CyteTec.Localization.Localization>();
		this.Localizator.startingCulture = AlbeRixConfig.StartingCulture;

        // Every configured language is registered and the first becomes active; LoadUserLanguage
        // may replace it once the account has loaded.
        this.LanguageManager = LanguageManager.instance;
        List<string> languages = new List<string>(AlbeRixConsts.Split(AlbeRixConfig.Languages, null));
        for (int i = 0; i < languages.Count; i++)
        {
            this.LanguageManager.AddLanguage(languages[i]);
        }
        if(languages.Count > 0)
        {
            this.LanguageManager.SetLanguage(languages[0]);
        }
		Logging.LogSeverity = AlbeRixConfig.LoggingSeverity;

    }

    void Start()
    {
        Backend.onBackendStateChange += this.OnBackendStateChange;
		// Enum.Parse throws if the BackendProtocol value is not a BackendProtocolType name.
		Instance.Backend.Init(new BackendInitData_2_1(new Dictionary<object, object>() 
        { 
            { BackendInitDataSetKey.url, ConfigAsset.Instance.GetValue<string>("BackendURL") }, // Backend Server IP
            { BackendInitDataSetKey.port, ConfigAsset.Instance.GetValue<int>("BackendPort") }, // Backend Server Port
            { BackendInitDataSetKey.protocolType, Enum.Parse(
                typeof(BackendProtocolType), ConfigAsset.Instance.GetValue<string>("BackendProtocol")) } // Backend Protocol
        }));

        this.Backend.Registar = this.Account;

        this.GameInfo.RefreshGameLocal();

        // The HUD tracks local game info loading, plus local account loading only when a user is
        // already logged in.
        ICollection<InProgressObjects> progressObjects = new LinkedList<InProgressObjects>();
        progressObjects.Add(Instance.GameInfo.ProgressLocal);
        if (this.Account.IsLogged)
        {
            this.Account.LoadLocal();
            progressObjects.Add(Instance.Account.ProgressLocal);
        }

        // On the web player the HUD is not shown and OnProgressBarUpdated is not hooked here.
        if (!Application.isWebPlayer)
        {
            this.progressHUD.progressBar.onProgressBarUpdated += OnProgressBarUpdated;
            this.progressHUD.Show(progressObjects);
        }
    }

    private void OnBackendStateChange (Backend backend, Backend.BackendState previousState)
    {
        if (backend.State == Backend.BackendState.CONNECTED)
        {
            // Unsubscribing on the first CONNECTED state makes the quit report and the remote
            // refreshes happen only once.
            Backend.onBackendStateChange -= this.OnBackendStateChange;
            string lastQuit = this.LastQuit;
            if (!string.IsNullOrEmpty(lastQuit))
            {
                // Cleared before the event is sent so the same quit time is not reported on a
                // later connection.
                this.LastQuit = null;
                this.NotifyEvent("quit", null, lastQuit);
            }
            this.RefreshAccount();
            this.RefreshGameInfo();
        }
    }

    void LoadGameConfigPrivate()
    {
        UnityEngine.Object gameConfigPrefab = Resources.Load("GamePrivateConfig");
        // Resources.Load returns null when no asset is named "GamePrivateConfig", leading to the
        // warning branch and leaving ConfigMenus null.
        GameObject gameConfigInstance = (null != gameConfigPrefab) ? GameObject.Instantiate(gameConfigPrefab) as GameObject : null;

        this.GamePrivateConfig = (null != gameConfigInstance) ? gameConfigInstance.GetComponent<GamePrivateConfig>() : null;
        if (null != this.GamePrivateConfig)
        {
            this.MainAtlas.replacement = this.GamePrivateConfig.MainAtlas;
            this.ConfigMenus = this.GamePrivateConfig.ConfigMenus;
        }
        else
        {
            Logging.LogWarning(string.Format("Not found asset '{0}' with GamePrivateConfig as component.", "GamePrivateConfig"));
        }
    }

    /// <summary>
    /// The backend logout is not awaited: the notification list, account state and screen change
    /// immediately, and a failed request is only logged.
    /// </summary>
    void DoLogOut()
    {
        BackendMethods.NotifyLogout(Account.UserId, AlbeRixConfig.GameName, SystemInfo.deviceUniqueIdentifier,
                                            SystemInfo.deviceModel, SystemInfo.deviceType.ToString(),
                                            (bool logoutResult, BackendResponse logoutMessage) =>
                                            {
                                                if (!logoutResult)
                                                { 
                                                    Logging.LogWarning(logoutMessage.Error.ToString());
                                                }
                                            }
                                        );
        this.NotificationChecker.NotificationDealer.NotificationList.Clear();
        Account.DoLogOut();
        this.MenuController.GoToScreen("MenuPrelogin");
    }

    void RefreshAccount()
    {
        // On the web player the stored userId is deleted and the page's ConnectedToUnity function
        // is called instead of loading the account here.
        if (Application.isWebPlayer)
        {
            PlayerPrefs.DeleteKey("userId");
            Application.ExternalCall("ConnectedToUnity", string.Empty);
        }
        else if (Account.IsLogged)
        {
            // Removing before adding keeps exactly one subscription when this runs again, as it
            // does after each failed remote load.
            Account.onAccountStateUpdated -= OnAccountStateUpdatedRemote;
            Account.onAccountStateUpdated += OnAccountStateUpdatedRemote;
            Account.DoLoading(Account.UserId);
        }
    }

    void RefreshGameInfo()
    {
        GameInfo.onGameInfoStateUpdated -= OnGameInfoStateUpdated;
        GameInfo.onGameInfoStateUpdated += OnGameInfoStateUpdated;
        GameInfo.RefreshGameRemote();
    }

    public void LogIn(int userId)
    {
        Instance.progressHUD.progressBar.onProgressBarUpdated += OnProgressBarUpdated;
        Instance.progressHUD.Show(Account.ProgressRemote);

        // An already logged-in user is logged out first, so the new user's load starts from a
        // clean account.
        if (AccountBehaviour.AccountState.LoggedIn == Account.state)
        {
            this.DoLogOut();
        }
        Account.onAccountStateUpdated += OnAccountStateUpdatedRemote;
        GameInfo.onGameInfoStateUpdated += OnGameInfoStateUpdated;
        Instance.Account.DoLoading(userId);
    }

    public void LogOut()
    {
        if (this.Backend.IsAnonymous())
        {
            // For an anonymous account, Cancel logs out and Accept opens account creation instead.
            MessagePopupPredefined.ShowWarningLogout((MessagePopupActions action) => {
                if (action == MessagePopupActions.Cancel)
                {
                    this.DoLogOut();
                }
                else if (action == MessagePopupActions.Accept)
                {
                    MenuController.GoToScreen("MenuCreateAccount");
                }
            }
            );
            
        }
        else
        {
            GameObject popUp = MenuController.GoToPopup("MessagePopup");

            MessagePopupBehaviour messagePopup = popUp.GetComponent<MessagePopupBehaviour>();
            messagePopup.Show(new MessagePopupConfig(new Dictionary<string, object>()
                                {
                                    {"id", "crying"},
                                    {"text", "logout_confirmation_text"},
                                    {"accept", "button_accept"},
                                    {"cancel", "button_cancel"}
                                }
                              ),
                              (MessagePopupActions action) =>
                              {
                                  if (action == MessagePopupActions.Accept)
                                  {
                                      this.DoLogOut();
                                  }
                                  else
                                  {
                                      Instance.MenuController.Hide(popUp, MenuShownAs.Popup);
                                  }
                              });
        }
    }

    public void OnProgressBarUpdated(ProgressBarBehaviour instance, float progressBefore)
    {
        // At full progress the HUD closes, this handler unhooks itself, and the next screen
        // depends on whether a user is logged in.
        if (1.0f <= instance.Progress)
        {
            this.progressHUD.Hide();
            instance.onProgressBarUpdated -= OnProgressBarUpdated;

            if (Account.IsLogged)
            {
                MenuController.GoToScreen("MainMenu");
            }
            else
            {
                MenuController.GoToScreen("LanguageSelectionMenu");
            }
        }
    }

    public void OnAccountStateUpdatedRemote(AccountBehaviour account, AccountBehaviour.AccountState stateBefore)
    {
        switch(account.State)
        {
            case AccountBehaviour.AccountState.Loaded:
                account.onAccountStateUpdated -= OnAccountStateUpdatedRemote;
                PostLoaded();
                LoadUserLanguage();
                break;
            // A failed remote load retries immediately through RefreshAccount.
            case AccountBehaviour.AccountState.LoadingRemoteFailed:
                this.RefreshAccount();
                break;
            default:
                break;
        }
    }

    public void OnGameInfoStateUpdated(GameInfoBehaviour instance, GameInfoBehaviour.GameInfoState stateBefore)
    {
        switch (instance.State)
        {
            case GameInfoBehaviour.GameInfoState.LoadedRemote:
                instance.onGameInfoStateUpdated -= OnGameInfoStateUpdated;
                PostLoaded();
                break;
            // A failed remote load retries immediately through RefreshGameInfo.
            case GameInfoBehaviour.GameInfoState.LoadingRemoteFailed:
                this.RefreshGameInfo();
                break;
            default:
                break;
        }
    }

    private void LoadUserLanguage()
    {
        string userLanguage = this.Account.GetValueAs<string>("language", null);
        if(!System.String.IsNullOrEmpty(userLanguage))
        {
            this.LanguageManager.SetLanguage(userLanguage);
        }
    }

    /// <summary>
    /// Called from both load handlers, so whichever finishes second triggers Account.PostLoaded.
    /// The &lt;= comparison accepts LoadedRemote or any later GameInfoState value.
    /// </summary>
    void PostLoaded()
    {
        if (AccountBehaviour.AccountState.Loaded == this.Account.State && GameInfoBehaviour.GameInfoState.LoadedRemote <= this.GameInfo.State)
        {
            this.Account.PostLoaded(this.GameInfo);
        }
    }

    /// <summary>
    /// Unlike PostLoaded, this requires game info to be exactly in the Loaded state.
    /// </summary>
    public bool IsPostLoaded
    {
        get
        {
            return AccountBehaviour.AccountState.Loaded == Account.State &&
                    GameInfoBehaviour.GameInfoState.Loaded == GameInfo.State;
        }
    }

    void OnApplicationQuit()
    {
        // The UTC time saved here is sent as a "quit" event on the next backend connection.
        LastQuit = TimeUtil.ToString(DateTime.UtcNow, TimeUtil.DateTimeFormat.YYYY_MM_DD__HH_mm_ss);
    }
}
