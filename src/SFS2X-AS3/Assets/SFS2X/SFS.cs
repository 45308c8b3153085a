/// <summary>
/// Wraps a SmartFoxServer 2X client in a Unity component that keeps a session alive, logs in, joins
/// rooms and re-raises client events as C# events carrying SFSArgs. Connection settings live in an
/// SFSInitData store filled by the SFSInit overloads, which all end in the parameterless SFSInit
/// that builds a fresh client and registers its listeners. Connect only records the user name and
/// sets State to SHOULDBECONNECTED; Update then counts down retryIn, connects, marks CONNECTED,
/// sends the login, and once logged or joined pings the room through a user variable, rebuilding
/// the client when the link drops or an attempt outlasts MAX_TRY_SECONDS. FixedUpdate pumps queued
/// client events, and the private On* handlers update State and call the one-shot completion
/// handlers stored by join, create, find and logout requests. Each kind of pending handler sits in
/// a single field, so a second request of that kind before the reply replaces the first.
/// </summary>
public class SFS : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// OnLoginError compares the server's short error code against this value; on a match it stops
    /// reconnecting instead of scheduling a retry.
    /// </summary>
    public enum SFSErrorCode : int
    {
        LOGIN_ALREADY_LOGGED = 6
    };

    /// <summary>
    /// The values are ordered by progress, and Update compares them numerically against NONE. Any
    /// state above NONE other than LOGGED and JOINED counts toward the TrySeconds timeout.
    /// </summary>
    public enum SFSState : int
    {
        NONE = 0,
        /// <summary>
        /// Update starts a connect attempt only from this state; Connect and ResetRetry are what
        /// set it.
        /// </summary>
        SHOULDBECONNECTED = 1,
        CONNECTING = 2,
        CONNECTED = 3,
        LOGINING = 4,
        LOGGED = 5,
        JOINED = 6,
    }

    /// <summary>
    /// The State setter calls this only when the value actually changes, passing the old value; the
    /// new one is read from sfs.State.
    /// </summary>
    public delegate void OnSFSStateChanged(SFS sfs, SFSState previousState);
    public OnSFSStateChanged onSFSStateChanged;

    /// <summary>
    /// Static, so every SFS instance shares it. Update compares TrySeconds against it and recycles
    /// the client once it is exceeded.
    /// </summary>
    public static float MAX_TRY_SECONDS = 15; 

    public event System.EventHandler<SFSArgs> onConnection;
    public event System.EventHandler<SFSArgs> onConnectionError;
    public event System.EventHandler<SFSArgs> onConnectionLost;
    public event System.EventHandler<SFSArgs> onConnectionRetry;
    public event System.EventHandler<SFSArgs> onConnectionResume;
    public event System.EventHandler<SFSArgs> onLogin;
    public event System.EventHandler<SFSArgs> onLoginError;
    public event System.EventHandler<SFSArgs> onNewRoom;
    public event System.EventHandler<SFSArgs> onRoomDeleted;
    public event System.EventHandler<SFSArgs> onEnteredRoom;
    public event System.EventHandler<SFSArgs> onUserEntersRoom;
    public event System.EventHandler<SFSArgs> onUserExitsRoom;
    public event System.EventHandler<SFSArgs> onUserCountChange;
    public event System.EventHandler<SFSArgs> onRoomVariablesUpdated;
    public event System.EventHandler<SFSArgs> onUserVariablesUpdated;
    public event System.EventHandler<SFSArgs> onPublicMessage;
    public event System.EventHandler<SFSArgs> onPrivateMessage;
    public event System.EventHandler<SFSArgs> onObjectReceived;
    public event System.EventHandler<SFSArgs> onExtensionResponse;

    // BuddyList 
    public event System.EventHandler<SFSArgs> onBuddyListInit;
    public event System.EventHandler<SFSArgs> onBuddyAdded;
    public event System.EventHandler<SFSArgs> onBuddyRemoved;
    public event System.EventHandler<SFSArgs> onBuddyBlocked;
    public event System.EventHandler<SFSArgs> onBuddyError;
    public event System.EventHandler<SFSArgs> onBuddyMessage;
    public event System.EventHandler<SFSArgs> onBuddyVariableUpdated;
    public event System.EventHandler<SFSArgs> onBuddyOnlineStateUpdated;

    /// <summary>
    /// SFSInit(string dns) always uses this port, whatever the host name resolves to.
    /// </summary>
    private const int DEFAULT_PORT = 9933;
    public  const int UNKNOWN_ID = -1;

    // configuration
	public bool LaunchAutoInspector = false;
	/// <summary>
	/// SFSInit(url, port, protocol) copies these Inspector values into the live configuration; the
	/// extension id and class name are taken from PerpetuousObjectBehaviour's GamePrivateConfig
	/// instead.
	/// </summary>
	public string ZoneInspector = string.Empty;
	public string InitialRoomInspector = "Lobby";
	public int  MaxPlayersInspector   = 4;
    public int  MinPlayersInspector = 2;   
	public string ExtensionIdInspector = "RoomExtension"; 
	public string ExtensionClassNameInspector = "room.extension.RoomExtension";

    /// <summary>
    /// Incremented once per connect call in Update; Start, Disconnect and JoinLobby set it back to
    /// zero.
    /// </summary>
    public int TryCount;
    /// <summary>
    /// Seconds spent in a state above NONE that is neither LOGGED nor JOINED. Connect and
    /// ResetTries zero it, and Update recycles the client once it passes MAX_TRY_SECONDS.
    /// </summary>
    public float TrySeconds;
    /// <summary>
    /// Delay that ResetRetry loads into retryIn. Update acts only after retryIn drops below zero,
    /// so at 60 frames per second a value of 2 takes about 121 frames.
    /// </summary>
    private float retrySeconds = 2;
    public float retryIn;

    /// <summary>
    /// Seconds between pings while a room is joined; idleSeconds counts down from this value and is
    /// refilled after each ping and on each join.
    /// </summary>
    public float maxIdleSeconds = 5;
    public float idleSeconds;

    /// <summary>
    /// Set by the parameterless SFSInit; until then Update never starts a connection.
    /// </summary>
    bool inited = false;
    /// <summary>
    /// Backs ServerName, ServerPort, ServerProtocol, Zone and InitialRoom. It stays null until an
    /// SFSInit overload runs, so those properties must not be read or written before that.
    /// </summary>
    private SFSInitData data = null;

    void Awake()
    {
        // The setter fires onSFSStateChanged only if the serialized state field held something
        // other than NONE.
        State = SFSState.NONE;
    }

    /// <summary>
    /// Takes the store as given. No Inspector values are copied, so the store must already hold
    /// url, port, zone and room before the client is built.
    /// </summary>
    public void SFSInit(SFSInitData data)
    {
        this.data = data;
        SFSInit();
    }

    [System.Obsolete("unused force")]
    public void SFSInit(string dns, bool force)
    {
        SFSInit(dns);
    }

    /// <summary>
    /// Resolves the name through NetUtil and uses the first address returned. If the lookup throws
    /// or returns nothing, the name itself is used as the server address. The port is always
    /// DEFAULT_PORT and the protocol is dns.
    /// </summary>
    public void SFSInit(string dns)
    {
        int port = DEFAULT_PORT;
        string url = null;
        try
        {
            System.Net.IPAddress[] addresses = NetUtil.Instance.NSLookUpSync(dns);
            if (null != addresses && 0 < addresses.Length)
            {
                url = addresses[0].ToString();
            }
        } catch(System.Exception ex)
        {
            Logging.LogWarning(ex.ToString(), ex);
        }

        // Fallback, so a host that fails to resolve is still handed to the client unchanged.
        if (null == url)
        {
            url = dns;
        }
        SFSInit(url, port, SFSProtocol.dns);
    }

    [System.Obsolete("unused force")]
    public void SFSInit(string urlServer, int portServer, bool force)
    {
        SFSInit(urlServer, portServer, SFSProtocol.direct);
    }

    /// <summary>
    /// With no store yet, a new one is built from these three values. Otherwise only these three
    /// keys are overwritten and the other keys are kept. The zone, room, player limits and
    /// extension names are then overwritten from the Inspector fields and the game config.
    /// </summary>
    public void SFSInit(string urlServer, int portServer, SFSProtocol protocol)
    {
        // A store passed earlier through SFSInit(SFSInitData) keeps its other keys, and only url,
        // port and protocol are replaced below.
        if (null == data)
        {
            // default is null, to be compatible
            this.data = new SFSInitData(
                new System.Collections.Generic.Dictionary<object, object>
                {
                    {SFSInitDataSetKey.url, urlServer},
                    {SFSInitDataSetKey.port, portServer},
                    {SFSInitDataSetKey.protocol, protocol}
                }
            );
        }
        else
        {
            this.ServerName = urlServer;
            this.ServerPort = portServer;
            this.ServerProtocol = protocol;
        }
        
        // These overwrite any zone and room already in the store, so the Inspector values win over
        // earlier data.
        this.Zone = ZoneInspector;
        this.InitialRoom = InitialRoomInspector;
        this.maxPlayers = MaxPlayersInspector;
        this.minPlayers = MinPlayersInspector;
        this.LaunchAuto = LaunchAutoInspector;
        // Reads PerpetuousObjectBehaviour.Instance, so that singleton must exist before this
        // overload is called.
        this.ExtensionId = PerpetuousObjectBehaviour.Instance.GamePrivateConfig.SFSExtensionName;
        this.ExtensionClassName = PerpetuousObjectBehaviour.Instance.GamePrivateConfig.SFSExtensionClassName;

		SFSInit();
    }

    [System.Obsolete("unused force")]
    void SFSInit(bool force)
    {
        SFSInit();
    }

    /// <summary>
    /// Every call builds a new SmartFox and replaces mSfsClient. Callers that recycle remove the
    /// old client's listeners first so its events no longer reach these handlers.
    /// </summary>
    void SFSInit()
    {
        // The client's debug flag follows Unity's isDebugBuild.
        mSfsClient = new Sfs2X.SmartFox(UnityEngine.Debug.isDebugBuild);

        // Register listeners
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.CONNECTION, new Sfs2X.Core.EventListenerDelegate(OnConnection));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.CONNECTION_LOST, new Sfs2X.Core.EventListenerDelegate(OnConnectionLost));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.CONNECTION_RETRY, new Sfs2X.Core.EventListenerDelegate(OnConnectionRetry));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.CONNECTION_RESUME, new Sfs2X.Core.EventListenerDelegate(OnConnectionResume));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.LOGIN, new Sfs2X.Core.EventListenerDelegate(OnLogin));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.LOGIN_ERROR, new Sfs2X.Core.EventListenerDelegate(OnLoginError));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.LOGOUT, new Sfs2X.Core.EventListenerDelegate(OnLogout));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.ROOM_ADD, new Sfs2X.Core.EventListenerDelegate(OnRoomAdd));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.ROOM_CREATION_ERROR, new Sfs2X.Core.EventListenerDelegate(OnRoomCreationError));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.ROOM_REMOVE, new Sfs2X.Core.EventListenerDelegate(OnRoomRemove));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.ROOM_JOIN, new Sfs2X.Core.EventListenerDelegate(OnRoomJoin));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.ROOM_JOIN_ERROR, new Sfs2X.Core.EventListenerDelegate(OnRoomJoinError));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.ROOM_VARIABLES_UPDATE, new Sfs2X.Core.EventListenerDelegate(OnRoomVariablesUpdated));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.ROOM_FIND_RESULT, new Sfs2X.Core.EventListenerDelegate(OnRoomFindResult));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.USER_ENTER_ROOM, new Sfs2X.Core.EventListenerDelegate(OnUserEnterRoom));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.USER_EXIT_ROOM, new Sfs2X.Core.EventListenerDelegate(OnUserExitRoom));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.USER_COUNT_CHANGE, new Sfs2X.Core.EventListenerDelegate(OnUserCountChange));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.USER_VARIABLES_UPDATE, new Sfs2X.Core.EventListenerDelegate(OnUserVariablesUpdated));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.USER_FIND_RESULT, new Sfs2X.Core.EventListenerDelegate(OnUsersFindResult));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.PUBLIC_MESSAGE, new Sfs2X.Core.EventListenerDelegate(OnPublicMessage));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.PRIVATE_MESSAGE, new Sfs2X.Core.EventListenerDelegate(OnPrivateMessage));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.OBJECT_MESSAGE, new Sfs2X.Core.EventListenerDelegate(OnObjectReceived));
        mSfsClient.AddEventListener(Sfs2X.Core.SFSEvent.EXTENSION_RESPONSE, new Sfs2X.Core.EventListenerDelegate(OnExtensionResponse));

        // Only ERROR-level client log messages are routed to OnDebugMessage.
        mSfsClient.AddLogListener(Sfs2X.Logging.LogLevel.ERROR, new Sfs2X.Core.EventListenerDelegate(OnDebugMessage));
        
        inited = true;

        // When the client is rebuilt during an active attempt, the timeout is zeroed and a new
        // connect is scheduled after retrySeconds. On a first init with State NONE nothing is
        // scheduled, and the component waits for Connect.
        if ( inited && SFSState.NONE != this.State)
        {
            ResetTries();
            ResetRetry();
        }
    }

    private bool logining
    {
        get { return State == SFSState.LOGINING; }
    }

    private bool logged
    {
        get { return State == SFSState.LOGGED; }
    }


    void Start()
    {
        TryCount = 0;
    }

    /// <summary>
    /// Sets SHOULDBECONNECTED and reloads the countdown. Update tries to connect again once retryIn
    /// falls below zero.
    /// </summary>
    void ResetRetry()
    {
        this.State = SFSState.SHOULDBECONNECTED;
        retryIn = retrySeconds;
    }
    

    /// <summary>
    /// Runs in two phases: connection handling once the retryIn countdown has expired, then either
    /// keep-alive pings for a logged session or the timeout for an unfinished attempt.
    /// </summary>
    void Update()
    {
        // retryIn is zeroed on a successful connection and never raised except by ResetRetry, so
        // after a connect this branch runs every frame.
        if (this.retryIn < 0)
        {
            // Only SHOULDBECONNECTED starts work here. CONNECTING waits for OnConnection or for
            // the TrySeconds timeout.
            if (inited && this.ShouldBeConnected)
            {
                if (!SfsClient.IsConnected && !SfsClient.IsConnecting)
                {
                    // State leaves SHOULDBECONNECTED before Connect is called, so later frames do
                    // not enter this branch again while the attempt is pending.
                    this.State = SFSState.CONNECTING;
                    TryCount++;
                    Logging.LogDebug("SFS Connecting: {0}:{1}", this.ServerName, this.ServerPort);
                    try
                    {
                        // Server connexion
                        SfsClient.Connect(this.ServerName, this.ServerPort);
                    }
                    catch(System.Exception e)
                    {
                        // A synchronous connect failure throws away this client, builds a new one
                        // and retries after retrySeconds.
                        SfsClient.RemoveAllEventListeners();
                        SFSInit();
                        Logging.LogWarning(e.Message, e);
                        ResetRetry();
                    }
                }
                else if (SfsClient.IsConnected)
                {
                    // The client is already connected, so State jumps to CONNECTED and the login
                    // check below can run in this same frame.
                    this.State = SFSState.CONNECTED;
                }
                else
                {
                    // The client reports it is still connecting while State asks for a new
                    // attempt. That attempt is dropped and a fresh client is scheduled.
                    SfsClient.RemoveAllEventListeners();
                    SfsClient.Disconnect();
                    SFSInit();
                    ResetRetry();
                }
            }

            // The login is sent once the client is connected, no login is in flight and no zone is
            // joined. Login sets LOGINING, so this fires once per connection.
            if ( this.State == SFSState.CONNECTED && !this.logining && string.IsNullOrEmpty(SfsClient.CurrentZone))
            {
                this.Login();
            }
        }

        else
        {
            retryIn -= UnityEngine.Time.deltaTime;
        }

        // Keep-alive phase; it applies only once the server has accepted the login.
        if (SFSState.LOGGED == this.State || SFSState.JOINED == this.State)
        {
            // IsConnected also requires LOGGED or JOINED, so what is tested here is the socket
            // itself.
            if (this.IsConnected)
            {
                // 若有房间则需要PING
                if (null != this.room)
                {
                    // With maxIdleSeconds at 5 a ping goes out about every 5 seconds plus one
                    // frame. The countdown pauses whenever LastJoinedRoom is null.
                    if (idleSeconds <= 0)
                    {
                        this.Ping();
                        idleSeconds = maxIdleSeconds;
                    }
                    else
                    {
                        idleSeconds -= UnityEngine.Time.deltaTime;
                    }
                }
            }
            else
            {
                // The socket dropped while logged in. The client is rebuilt and State goes back to
                // SHOULDBECONNECTED, so the user is logged in again with the stored name.
                SfsClient.RemoveAllEventListeners();
                SFSInit();
                ResetRetry();
            }
        }

        else if ((int)(SFSState.NONE) < (int)(this.State))
        {
            // reconnect sfs after 15 seconds
            if (TrySeconds <= MAX_TRY_SECONDS)
            {
                // TrySeconds is tested before it grows, so the reset happens on the first frame
                // after the sum passes 15. The ResetTries call inside SFSInit starts a fresh
                // 15-second window for the rebuilt client.
                TrySeconds += UnityEngine.Time.deltaTime;
            }
            else
            {
                // 尝试重连SFS服务器放弃
                SfsClient.RemoveAllEventListeners();
                // Unlike the lost-link branch above, the stalled client is disconnected explicitly
                // before its replacement is built.
                SfsClient.Disconnect();
                SFSInit();
                ResetRetry();
            }
        }
    }


	/// <summary>
	/// Queued client events are dispatched here, so the On* handlers run on Unity's main thread at
	/// the fixed-step rate, which can be zero or several times per rendered frame.
	/// </summary>
	void FixedUpdate()
	{
        if (null != mSfsClient)
        {
            mSfsClient.ProcessEvents();
        }
	}

	/// <summary>
	/// Listeners are removed before disconnecting, so the disconnect's own events cannot call back
	/// into this destroyed component.
	/// </summary>
	void OnDestroy()
	{
		if (null != mSfsClient)
		{
			mSfsClient.RemoveAllEventListeners();
			mSfsClient.Disconnect();
		}
	}

    public string ServerName
    {
        // Returns an empty string when the store has no url key.
        get {  return this.data.Get<string>(SFSInitDataSetKey.url, string.Empty); }
        set { this.data.Put(SFSInitDataSetKey.url, value); }
    }

    public int ServerPort
    {
        // Returns -1 when the store has no port key.
        get { return this.data.Get(SFSInitDataSetKey.port, -1); }
        set { this.data.Put(SFSInitDataSetKey.port, value); }
    }

    public SFSProtocol ServerProtocol
    {
        // Falls back to SFSProtocol.direct when the store has no protocol key.
        get { return this.data.Get(SFSInitDataSetKey.protocol, SFSProtocol.direct); }
        set { this.data.Put(SFSInitDataSetKey.protocol, value); }
    }

    public string Zone
    {
        get { return this.data.Get<string>(SFSInitDataSetKey.zone, string.Empty); }
        set { this.data.Put(SFSInitDataSetKey.zone, value); }
    }

    public string InitialRoom
    {
        get { return this.data.Get<string>(SFSInitDataSetKey.room, string.Empty); }
        set { this.data.Put(SFSInitDataSetKey.room, value); }
    }

	private int mMaxPlayers;
	/// <summary>
	/// CreateGame uses this as MaxUsers after casting it to short, so values above 32767 wrap
	/// around (for example 40000 becomes -25536).
	/// </summary>
	public int maxPlayers
	{
		get{ return mMaxPlayers; }
		set{ mMaxPlayers = value; }
	}

	private int mMinPlayers; 
	public int minPlayers
	{
		get{ return mMinPlayers; }
		set{ mMinPlayers = value; }
	}
	
	private bool mLaunchAuto;
	public bool LaunchAuto
	{
		get{ return mLaunchAuto; }
		set{ mLaunchAuto = value; }
	}

	private string mExtensionId = string.Empty;
	public string ExtensionId
	{
		get{ return mExtensionId; }
		set{ mExtensionId = value; }
	}

	private string mExtensionClassName = string.Empty;
	public string ExtensionClassName
	{
		get{ return mExtensionClassName; }
		set{ mExtensionClassName = value; }
	}

    private string mLocalUserName = string.Empty;
    /// <summary>
    /// Sent as the login name by Login; Connect sets it and rejects null.
    /// </summary>
    public string localUserName
    {
        get { return mLocalUserName; }
        set { mLocalUserName = value; }
    }

	private System.Collections.Generic.Dictionary<string,object> mLocalUserProfile = null;
	/// <summary>
	/// Every SetUserVariables call re-sends each entry of this profile as a user variable,
	/// converting nested lists and dictionaries first.
	/// </summary>
	public System.Collections.Generic.Dictionary<string,object> localUserProfile
	{
		get { return mLocalUserProfile; }
		set { mLocalUserProfile = value; }
	}

	private Sfs2X.SmartFox mSfsClient = null;
	/// <summary>
	/// If no client exists yet, a bare one is created with no listeners and a warning is logged;
	/// events it receives reach none of the On* handlers. A later SFSInit replaces it.
	/// </summary>
	public Sfs2X.SmartFox SfsClient
	{
		get
        {
            if (null == mSfsClient)
            {
                mSfsClient = new Sfs2X.SmartFox(UnityEngine.Debug.isDebugBuild);
                Logging.LogWarning("SFS has not been initialized");
            }
            return mSfsClient;
        }

        private set
        {
            mSfsClient = value;
        }
	}
    
#region User Variable

    /// <summary>
    /// Variable names read and written by the ready and game-started helpers; every client in a
    /// room must use the same names.
    /// </summary>
    const string kIsPlayerReady = "SFS_isPlayerReady";
    const string kIsGameStarted = "SFS_isGameStarted";
    
    public bool readyToPlay
    {
        get
        {
            // Returns false when there is no client, no local user, no such variable, or a
            // variable that is not an SFSUserVariable.
            bool result = false;
            if (null != mSfsClient)
            {
                Sfs2X.Entities.SFSUser mySelf = mSfsClient.MySelf as Sfs2X.Entities.SFSUser;
                if (null != mySelf && mySelf.ContainsVariable(kIsPlayerReady))
                {
                    Sfs2X.Entities.Variables.SFSUserVariable uv = mySelf.GetVariable(kIsPlayerReady) as Sfs2X.Entities.Variables.SFSUserVariable;
                    if (null != uv)
                    {
                        result = uv.GetBoolValue();
                    }
                }
            }

            return result;
        }

        set
        {
            // Goes through SetUserVariable, so the whole local profile is re-sent along with this
            // flag.
            SetUserVariable(kIsPlayerReady, value);
        }
    }

    /// <summary>
    /// Looks the id up only in LastJoinedRoom. An unknown id, no room, or a missing variable all
    /// give false.
    /// </summary>
    public bool isPlayerReady(int id)
    {
        bool result = false;
        if (null != mSfsClient && null != mSfsClient.LastJoinedRoom)
        {
            Sfs2X.Entities.SFSUser user = mSfsClient.LastJoinedRoom.GetUserById(id) as Sfs2X.Entities.SFSUser;
            if (null != user && user.ContainsVariable(kIsPlayerReady))
            {
                Sfs2X.Entities.Variables.SFSUserVariable uv = user.GetVariable(kIsPlayerReady) as Sfs2X.Entities.Variables.SFSUserVariable;
                if (null != uv)
                {
                    result = uv.GetBoolValue();
                }
            }
        }

        return result;
    }

    public Sfs2X.Entities.SFSUser mySelf
    {
        // Reads mSfsClient directly, so unlike readyToPlay it needs a client to exist.
        get { return mSfsClient.MySelf as Sfs2X.Entities.SFSUser; }
    }

    public bool isGameStarted
    {
        get
        {
            bool result = false;
            // Rooms made through CreateGame get this room variable set to true when they are
            // created.
            if (null != mSfsClient  && null != mSfsClient.LastJoinedRoom && mSfsClient.LastJoinedRoom.ContainsVariable(kIsGameStarted))
            {
                Sfs2X.Entities.Variables.SFSRoomVariable rv = mSfsClient.LastJoinedRoom.GetVariable(kIsGameStarted) as Sfs2X.Entities.Variables.SFSRoomVariable;
                result = rv.GetBoolValue();
            }
            return result;
        }
    }
    
#endregion
    
    /// <summary>
    /// Writes go into this instance's store, so this instance needs SFSInit first. ServerProtocol
    /// is not among the copied values.
    /// </summary>
    public void CopyConfig(SFS source)
    {
        ServerName   = source.ServerName;
        ServerPort   = source.ServerPort;
        Zone         = source.Zone;
        InitialRoom  = source.InitialRoom;
        maxPlayers   = source.maxPlayers;
        minPlayers   = source.minPlayers;
        LaunchAuto   = source.LaunchAuto;
        ExtensionId  = source.ExtensionId;
        ExtensionClassName = source.ExtensionClassName;
    }
#region Server Connection 

    /// <summary>
    /// No connect happens here. Update starts it once the component is inited and retryIn is below
    /// zero. TrySeconds is zeroed so the new attempt gets a full timeout window.
    /// </summary>
    public void Connect(string userName = null)
    {
        if (null == userName)
        {
            throw new System.ArgumentNullException("userName");
        }
        this.mLocalUserName = userName;
        this.TrySeconds = 0;
        this.State = SFSState.SHOULDBECONNECTED;
    }

    public void Disconnect()
    {
        Logging.LogDebug("SFS - Disconnect");
        // State goes to NONE before the client disconnects. When the resulting loss is processed,
        // OnConnectionLost skips its retry reset and Update stops reconnecting.
        this.State = SFSState.NONE;
        SfsClient.Disconnect();
        TryCount = 0;
    }

    public void DisconnectAndCleanUp()
    {
        Disconnect();
    }

    public void KillConnection()
    {
        // State is left unchanged, so Update and OnConnectionLost treat this drop like any other
        // lost link and reconnect.
        Logging.LogDebug("SFS - Kill connection");
        if (null != mSfsClient)
        {
            mSfsClient.KillConnection();
        }
    }
#endregion

#region Properties

    /// <summary>
    /// Backs State. Writing the field directly bypasses the setter, so onSFSStateChanged does not
    /// fire.
    /// </summary>
    public SFSState state;
    public SFSState State
    {
        get
        {
            return state;
        }

        private set
        {
            // Assigning the current value again is a no-op and raises nothing.
            if (state != value)
            {
                SFSState previousState = this.state;
                this.state = value;
                if (null != this.onSFSStateChanged)
                {
                    this.onSFSStateChanged(this, previousState);
                }
            }
        }
    }

    public bool ShouldBeConnected
    {
        get { return SFSState.SHOULDBECONNECTED == State; }
    }
    

#endregion

#region Connection

	public bool IsConnected
	{
		// Stricter than the client's own flag: it also requires State to be LOGGED or JOINED.
		get{ return (null != mSfsClient && mSfsClient.IsConnected) && (this.logged || SFSState.JOINED == this.State); }
	}

	public bool IsConnecting
	{
		// True while the socket is connecting or while a login request is still waiting for its
		// reply.
		get{ return (null != mSfsClient && (mSfsClient.IsConnecting || this.logining)); }
	}

#endregion


#region Login and Logout

	/// <summary>
	/// OnLogin and OnLoginError each call this handler once and clear it first, so a handler that
	/// sends a new login can store another.
	/// </summary>
	private System.Action<bool,string> LoginCompletionHandler;
	/// <summary>
	/// State is set to LOGINING before sending so that Update does not send a second login. The
	/// request has no password and no parameters.
	/// </summary>
	private void Login(System.Action<bool,string> completionHandler = null)
    {
        this.State = SFSState.LOGINING;
        Logging.LogDebug("SFS.Login({0}, {1})", mLocalUserName, this.Zone);
		SfsClient.Send(new Sfs2X.Requests.LoginRequest(mLocalUserName, null, Zone, null));
	}

	private System.Action LogoutCompletionHandler;
	/// <summary>
	/// Only the completion handler is stored; State is not changed here, and OnLogout calls the
	/// handler once.
	/// </summary>
	public void Logout(System.Action completionHandler)
	{
		Logging.LogDebug("SFS - Logout");

		if (null != mSfsClient)
		{
			LogoutCompletionHandler = completionHandler;
			mSfsClient.Send (new Sfs2X.Requests.LogoutRequest ());
		}
	}
#endregion

#region Game Creation 

    private System.Action<bool> RoomCreationHandler;
	/// <summary>
	/// Builds a public game room in the default group that takes the caller out of the last joined
	/// room, has no spectators and holds up to 100 variables. Game-started is set to true, and the
	/// caller's variables follow, each sent as an SFSRoomVariable. OnRoomAdd completes the handler
	/// on the next room-add event, and OnRoomCreationError completes it with false.
	/// </summary>
	public void CreateGame(string roomName, System.Collections.Generic.Dictionary<string,object> roomVariables, System.Action<bool> completionHandler)
	{
		Logging.LogDebug("SFS.CreateGame({0}, {1})");
		if (null != mSfsClient)
		{
			RoomCreationHandler = completionHandler;

			Sfs2X.Requests.Game.SFSGameSettings settings = new Sfs2X.Requests.Game.SFSGameSettings(roomName);
			settings.GroupId = "default";
			settings.IsGame = true;
			settings.IsPublic = true;
			settings.LeaveLastJoinedRoom = true;
			settings.MinPlayersToStartGame = mMinPlayers;
			// Cast to short; see maxPlayers for how large values wrap.
			settings.MaxUsers = (short)mMaxPlayers;
			settings.MaxSpectators = 0;
			settings.MaxVariables = 100;
			settings.Variables.Add(new Sfs2X.Entities.Variables.SFSRoomVariable(kIsGameStarted, true));

			Sfs2X.Requests.RoomExtension extension = new Sfs2X.Requests.RoomExtension(mExtensionId, mExtensionClassName);
			settings.Extension = extension;

			if (null != roomVariables)
			{
				foreach (System.Collections.Generic.KeyValuePair<string,object> kv in roomVariables)
				{
					Sfs2X.Entities.Variables.SFSRoomVariable rv = new Sfs2X.Entities.Variables.SFSRoomVariable(kv.Key, kv.Value);
					settings.Variables.Add(rv);
				}
			}

			mSfsClient.Send(new Sfs2X.Requests.Game.CreateSFSGameRequest(settings));
		}
	}		

#endregion

#region Game Join

    public void JoinLobbyAsync()
    {
        this.JoinLobby(null);
    }

	/// <summary>
	/// TryCount is zeroed before joining the InitialRoom value stored in the config.
	/// </summary>
	public void JoinLobby(System.Action<bool> completionHandler)
	{
        this.TryCount = 0;
		Join(InitialRoom, completionHandler);
	}

	public void JoinGame(string roomName, System.Action<bool> completionHandler)
	{
		Join(roomName, completionHandler);
	}

	private System.Action<bool> JoinRoomHandler;
	/// <summary>
	/// Null when no room is joined. Reading it goes through SfsClient, which creates a bare client
	/// if none exists.
	/// </summary>
	public Sfs2X.Entities.SFSRoom room
	{
		get 
		{
			return SfsClient.LastJoinedRoom as Sfs2X.Entities.SFSRoom;
		}
	}
#endregion

#region Leave room

	public void LeaveRoom()
	{
		Logging.LogDebug("SFS - Leave room");

		if (null != this.room)
		{
            // State drops to LOGGED before the server confirms the leave. Pings continue for as
            // long as LastJoinedRoom stays non-null.
            this.State = SFSState.LOGGED;

			SfsClient.Send(new Sfs2X.Requests.LeaveRoomRequest(mSfsClient.LastJoinedRoom));
		}
	}

#endregion

#region Update room variables

	/// <summary>
	/// The entries are copied into a List&lt;RoomVariable&gt; because the request takes the base
	/// type. A null list sends a request with no variables.
	/// </summary>
	public void SetRoomVariables(System.Collections.Generic.List<Sfs2X.Entities.Variables.SFSRoomVariable> roomVarsIn)
	{
		Logging.LogDebug("SFS - Set room variables");

		if (null != mSfsClient)
		{
			System.Collections.Generic.List<Sfs2X.Entities.Variables.RoomVariable> roomVars = new System.Collections.Generic.List<Sfs2X.Entities.Variables.RoomVariable>();

			// Provided user vars
			if (null != roomVarsIn)
			{
				foreach (Sfs2X.Entities.Variables.SFSRoomVariable rv in roomVarsIn)
				{
					roomVars.Add(rv);
				}

			}
			mSfsClient.Send(new Sfs2X.Requests.SetRoomVariablesRequest(roomVars));
		}
	}

	public void SetRoomVariable(Sfs2X.Entities.Variables.SFSRoomVariable roomVar)
	{
		System.Collections.Generic.List<Sfs2X.Entities.Variables.SFSRoomVariable> rvs = new System.Collections.Generic.List<Sfs2X.Entities.Variables.SFSRoomVariable>();
		rvs.Add(roomVar);
		SetRoomVariables(rvs);
	}

	public void SetRoomVariable(string name, object value)
	{
		Sfs2X.Entities.Variables.SFSRoomVariable roomVar = new Sfs2X.Entities.Variables.SFSRoomVariable(name, value);
		SetRoomVariable(roomVar);
	}

#endregion

#region Find rooms

	private System.Action<System.Collections.Generic.List<Sfs2X.Entities.Room>> FindRoomHandler;
	/// <summary>
	/// A later find request replaces the stored handler, so only the latest caller gets the next
	/// result.
	/// </summary>
	public void FindRooms(System.Action<System.Collections.Generic.List<Sfs2X.Entities.Room>> completionHandler, Sfs2X.Entities.Match.MatchExpression matchExpression = null)
	{
		Logging.LogDebug("SFS - Find rooms");

		if(null != mSfsClient)
		{
			FindRoomHandler = completionHandler;
			mSfsClient.Send( new Sfs2X.Requests.FindRoomsRequest(matchExpression));
		}
	}

	public void GetAvailableRooms(System.Action<System.Collections.Generic.List<Sfs2X.Entities.Room>> completionHandler)
	{
		Logging.LogDebug("SFS - Get available rooms");

		if(null != mSfsClient)
		{
			FindRoomHandler = completionHandler;
			// Matches only rooms whose IS_GAME property is true.
			Sfs2X.Entities.Match.MatchExpression matchExpression = new Sfs2X.Entities.Match.MatchExpression(Sfs2X.Entities.Match.RoomProperties.IS_GAME, Sfs2X.Entities.Match.BoolMatch.EQUALS, true);
			mSfsClient.Send( new Sfs2X.Requests.FindRoomsRequest(matchExpression));
		}
	}

	/// <summary>
	/// Answers at once from the client's local room list without asking the server. An empty or
	/// null name gives false.
	/// </summary>
	public void CheckGameExists(string gameName, System.Action<bool> completionHandler)
	{
		Logging.LogDebug("SFS - Check game exists"); 

		if (!string.IsNullOrEmpty(gameName))
		{
			completionHandler(null != mSfsClient.GetRoomByName(gameName));
		}
		else
		{
			completionHandler(false);
		}
	}

	/// <summary>
	/// Resolves the room from the client's local list and passes its UserList; a null or empty name
	/// passes null.
	/// </summary>
	public void GetUsersInRoom(string roomName, System.Action<System.Collections.Generic.List<Sfs2X.Entities.User>> completionHandler)
	{
		Logging.LogDebug("SFS - Get users in rooms"); 

		if (!string.IsNullOrEmpty(roomName))
		{
			Sfs2X.Entities.Room room = mSfsClient.GetRoomByName(roomName);

			if (null != room)
			{
				completionHandler(room.UserList);
			}

		}
		else
		{
			completionHandler(null);
		}
	}

	/// <summary>
	/// Matches on each user's "userId" user variable, not the server user id. It scans the whole
	/// list, so a user with userId 7 gives true for id 7 whatever its position.
	/// </summary>
	public bool IfUserInCurrentRoom(int id)
	{
		bool result = false;
		foreach (Sfs2X.Entities.User user in room.UserList)
		{
			if(user.ContainsVariable ("userId") && user.GetVariable ("userId").GetIntValue () == id) 
			{
				result = true;
			}
		}

		return result;
	}

#endregion


#region Update user variables
	/// <summary>
	/// Profile entries are sent first, then the given variables. Lists become SFSArray,
	/// dictionaries become SFSObject, and anything else is sent as is. For example a profile
	/// {"level":3,"tags":["a","b"]} plus a ping timestamp sends three variables, with tags as an
	/// SFSArray of UTF strings.
	/// </summary>
	public void SetUserVariables(System.Collections.Generic.List<Sfs2X.Entities.Variables.SFSUserVariable> userVarsIn)
	{
		Logging.LogDebug("SFS - Set user variables");
		
		if (null != mSfsClient)
		{
			System.Collections.Generic.List<Sfs2X.Entities.Variables.UserVariable> uservars = new System.Collections.Generic.List<Sfs2X.Entities.Variables.UserVariable>();

			// Local user vars
			if (null != mLocalUserProfile)
			{
				foreach (System.Collections.Generic.KeyValuePair<string,object> kv in mLocalUserProfile)
				{
					object value = null;
                    if (kv.Value is System.Collections.IList)
                    {
                        value = IListToSFSArray(kv.Value as System.Collections.IList);
                    } else if (kv.Value is System.Collections.IDictionary)
                    {
                        value = IDictionaryToSFSObject(kv.Value as System.Collections.IDictionary);
                    } else
                    {
                        value = kv.Value;
                    }
                    Sfs2X.Entities.Variables.SFSUserVariable uv = new Sfs2X.Entities.Variables.SFSUserVariable(kv.Key, value);
					uservars.Add(uv);
				}
			}

			// Provided user vars
			if (null != userVarsIn)
			{
				foreach (Sfs2X.Entities.Variables.SFSUserVariable uv in userVarsIn)
				{
					uservars.Add(uv);
				}
			}
			// The request goes out even when the resulting list is empty.
			mSfsClient.Send(new Sfs2X.Requests.SetUserVariablesRequest(uservars));
		}
	}

	public void SetUserVariable(Sfs2X.Entities.Variables.SFSUserVariable userVar)
	{
		System.Collections.Generic.List<Sfs2X.Entities.Variables.SFSUserVariable> uvs = new System.Collections.Generic.List<Sfs2X.Entities.Variables.SFSUserVariable>();
		uvs.Add(userVar);
		SetUserVariables(uvs);
	}

	public void SetUserVariable(string name, object value)
	{
		Sfs2X.Entities.Variables.SFSUserVariable userVar = new Sfs2X.Entities.Variables.SFSUserVariable(name, value);
		SetUserVariable(userVar);
	}

	public void UpdateUserIntVariable(string key, int intValue)
	{
		SetUserVariable(key, intValue);
	}

	public void UpdateUserVariable(string key, object value)
	{
		SetUserVariable(key, value);
	}
#endregion

#region Find users

	private System.Action<System.Collections.Generic.List<Sfs2X.Entities.User>> FindUsersHandler;

	/// <summary>
	/// The expression, target and limit are passed to the server unchanged. The stored handler is
	/// replaced by any later FindUsers call.
	/// </summary>
	public void FindUsers(Sfs2X.Entities.Match.MatchExpression expr, string target = null, int limit = 0, System.Action<System.Collections.Generic.List<Sfs2X.Entities.User>> completionHandler = null)
	{
		if(null != mSfsClient)
		{
			FindUsersHandler = completionHandler;
			mSfsClient.Send(new Sfs2X.Requests.FindUsersRequest(expr, target, limit));
		}
	}

#endregion

#region Send public message

	public void SendPublicMessage(string msg)
	{
		Logging.LogVerbose("SFS.SendPublicMessage({0})", msg);
		if(null != mSfsClient)
		{
            mSfsClient.Send(new Sfs2X.Requests.PublicMessageRequest(msg));
		}
	}

    public void SendPublicMessage(string msg, Sfs2X.Entities.Data.ISFSObject parameters)
    {
		Logging.LogVerbose("SFS.SendPublicMessage({0})", msg);
		if(null != mSfsClient)
		{
            mSfsClient.Send(new Sfs2X.Requests.PublicMessageRequest(msg, parameters));
		}
    }
#endregion

#region Send private message

	/// <summary>
	/// The recipient id is also put into the message parameters under "receiver"; OnPrivateMessage
	/// reads it back to resolve the receiving user.
	/// </summary>
	public void SendPrivateMessage(string msg, int recipientId)
	{
		Logging.LogVerbose("SFS.SendPrivateMessage({0}, {1})", msg, recipientId);
		if(null != mSfsClient)
		{
            Sfs2X.Entities.Data.SFSObject parameters = new Sfs2X.Entities.Data.SFSObject();
            parameters.PutInt("receiver", recipientId);
            mSfsClient.Send(new Sfs2X.Requests.PrivateMessageRequest(msg, recipientId, parameters));
		}
	}

#endregion

#region Object message

	public void Send(Sfs2X.Entities.Data.SFSObject obj, System.Collections.Generic.List<Sfs2X.Entities.User> recipients)
	{
		Logging.LogDebug("SFS - Send object");

		if (null != mSfsClient)
		{
			// The message is bound to LastJoinedRoom, with only the listed users as recipients.
			mSfsClient.Send(new Sfs2X.Requests.ObjectMessageRequest(obj, mSfsClient.LastJoinedRoom, recipients));
		}
	}

	public void Send(Sfs2X.Entities.Data.SFSObject obj, int recipientId)
	{
		Logging.LogDebug("SFS - Send object");

		if (null != mSfsClient)
		{
			// The recipient must be in LastJoinedRoom; an id not found there sends nothing.
			Sfs2X.Entities.User recipient = mSfsClient.LastJoinedRoom.GetUserById(recipientId);
			if (null != recipient)
			{
                System.Collections.Generic.List<Sfs2X.Entities.User> users = new System.Collections.Generic.List<Sfs2X.Entities.User>();
				users.Add(recipient);
				mSfsClient.Send(new Sfs2X.Requests.ObjectMessageRequest(obj, mSfsClient.LastJoinedRoom, users));
			}
		}
	}

	public void Send(Sfs2X.Entities.Data.SFSObject obj, Sfs2X.Entities.SFSUser recipient)
	{
		Logging.LogDebug("SFS - Send object");
		if (null != mSfsClient && null != recipient)
		{
            System.Collections.Generic.List<Sfs2X.Entities.User> users = new System.Collections.Generic.List<Sfs2X.Entities.User>();
			users.Add(recipient);
			mSfsClient.Send(new Sfs2X.Requests.ObjectMessageRequest(obj, mSfsClient.LastJoinedRoom, users));
		}
	}

	/// <summary>
	/// Sends the object with no room or recipient list, then raises onObjectReceived locally with
	/// the local user as sender, so local listeners handle this client's own message as well.
	/// </summary>
	public void Send(Sfs2X.Entities.Data.SFSObject obj)
	{
		Logging.LogDebug("SFS - Send object");

		if (null != mSfsClient)
		{
			mSfsClient.Send(new Sfs2X.Requests.ObjectMessageRequest(obj));

			Sfs2X.Core.SFSEvent evt = new Sfs2X.Core.SFSEvent(null);
			evt.Params.Add("message", obj);
			evt.Params.Add("sender", mSfsClient.MySelf);

			OnObjectReceived(evt);
		}
	}

#endregion

#region Call extension

	/// <summary>
	/// Sends a fixed command with an empty parameter object to the room named here, looked up in
	/// the client's local list.
	/// </summary>
	public void CallRoomExtension(string extension, string room)
	{
		Logging.LogDebug("SFS - Call room extension");

		if (null != mSfsClient)
		{
			Sfs2X.Entities.Data.SFSObject obj = new Sfs2X.Entities.Data.SFSObject();
            mSfsClient.Send(new Sfs2X.Requests.ExtensionRequest("setVaraiblesToGlobalRequest", obj, mSfsClient.GetRoomByName(room)));
		}
	}

	/// <summary>
	/// A null parameter object is replaced with an empty one. A null room addresses the zone-level
	/// extension rather than a room extension.
	/// </summary>
	public void CallExtension(string extCmd, Sfs2X.Entities.Data.SFSObject parameters, Sfs2X.Entities.SFSRoom room, bool useUDP = false)
	{
		Logging.LogDebug("SFS - Call room extension");

		if (null != mSfsClient)
		{
			if (null == parameters)
			{
				parameters = new Sfs2X.Entities.Data.SFSObject();
			}
			mSfsClient.Send(new Sfs2X.Requests.ExtensionRequest(extCmd, parameters, room, useUDP));
		}
	}

	/// <summary>
	/// The room is resolved from the client's local list, and nothing is sent when no room has that
	/// name.
	/// </summary>
	public void CallExtension(string extCmd, Sfs2X.Entities.Data.SFSObject parameters, string roomName)
	{
		Logging.LogDebug("SFS - Call room extension");
		
		if (null != mSfsClient)
		{
			Sfs2X.Entities.Room r = mSfsClient.GetRoomByName(roomName);
			if (null != r)
			{
				if (null == parameters)
				{
					parameters = new Sfs2X.Entities.Data.SFSObject();
				}
				
				mSfsClient.Send(new Sfs2X.Requests.ExtensionRequest(extCmd, parameters, r));
			}
		}
	}
#endregion

#region Helper methods for sending SFSObjects with Array or Object properties 

	/// <summary>
	/// The element type is chosen from the first element alone, and each element is then cast to
	/// that type. [1,2,3] gives three AddInt calls, while [1,2.5] throws InvalidCastException on
	/// the boxed double. An empty list, or one whose first element is null or of another type,
	/// gives an empty array.
	/// </summary>
	public Sfs2X.Entities.Data.SFSArray IListToSFSArray(System.Collections.IList list)
	{
		Sfs2X.Entities.Data.SFSArray sfsArray = new Sfs2X.Entities.Data.SFSArray();

        // 因为类型的检测都是按照第0个来规则处理分的
		if (list.Count > 0)
		{
			if (list[0] is bool)
			{
				foreach (bool val in list)
				{
					sfsArray.AddBool(val);
				}
			}
			else if (list[0] is byte)
			{
				foreach (byte val in list)
				{
					sfsArray.AddByte(val);
				}
			}
			else if (list[0] is short)
			{
				foreach (short val in list)
				{
					sfsArray.AddShort(val);
				}
			}
			else if (list[0] is int)
			{
				foreach (int val in list)
				{
					sfsArray.AddInt(val);
				}
			}
			else if (list[0] is long)
			{
				foreach (long val in list)
				{
					sfsArray.AddLong(val);
				}
			}
			else if (list[0] is float)
			{
				foreach (float val in list)
				{
					sfsArray.AddFloat(val);
				}
			}
			else if (list[0] is double)
			{
				foreach (double val in list)
				{
					sfsArray.AddDouble(val);
				}
			}
			else if (list[0] is string)
			{
				foreach (string val in list)
				{
					sfsArray.AddUtfString(val);
				}
			}
            else if (list[0] is System.Collections.IList)
            {
                // Each element is converted by recursion, so lists can nest to any depth as long
                // as every element is itself a list.
                foreach (var val in list)
                {
                    sfsArray.AddSFSArray(IListToSFSArray(val as System.Collections.IList));
                }
            }
            else if (list[0] is System.Collections.IDictionary)
            {
                foreach (var val in list)
                {
                    sfsArray.AddSFSObject(IDictionaryToSFSObject(val as System.Collections.IDictionary));
                }
            }
		}

		return sfsArray;
	}
#endregion

#region Proccess received events

    /// <summary>
    /// On success the timeout is cleared, retryIn is zeroed and State becomes CONNECTED. The next
    /// Update takes retryIn below zero, and the Update after that sends the login. On failure a new
    /// attempt is scheduled after retrySeconds.
    /// </summary>
    private void OnConnection(Sfs2X.Core.BaseEvent evt)
    {
        bool success = (bool)evt.Params["success"];

        Logging.LogDebug("SFS.OnConnection({0})", success);

        if (success)
        {
            ResetTries();

            // Immediate retry
            retryIn = 0;
            this.State = SFSState.CONNECTED;
            if (null != onConnection)
            {
                onConnection(this, null);
            }
        }
        else
        {
            ResetRetry();

            if (null != onConnectionError)
            {
                onConnectionError(this, null);
            }
        }
    }

    /// <summary>
    /// Unless the session was deliberately stopped (State NONE), a reconnect is scheduled. Any
    /// pending join is then completed with false before listeners are told.
    /// </summary>
    private void OnConnectionLost(Sfs2X.Core.BaseEvent evt)
    {
        Logging.LogDebug("SFS.OnConnectionLost");

        if (SFSState.NONE != this.State)
        {
            ResetTries();
            ResetRetry();
        }

        if (null != JoinRoomHandler)
        {
            var handler = JoinRoomHandler;
            JoinRoomHandler = null;
            handler(false);
        }

        if (null != onConnectionLost)
        {
            onConnectionLost(this, null);
        }
    }

    /// <summary>
    /// Only relays the client's event; it does not change State or the retry timer.
    /// </summary>
    private void OnConnectionRetry(Sfs2X.Core.BaseEvent evt)
    {
        Logging.LogDebug("SFS - On connection retry");
        
        if (null != onConnectionRetry)
        {
            onConnectionRetry(this, null);
        }
    }

    private void OnConnectionResume(Sfs2X.Core.BaseEvent evt)
    {
        Logging.LogDebug("SFS - On connection resume");
        
        if (null != onConnectionResume)
        {
            onConnectionResume(this, null);
        };
    }

    /// <summary>
    /// SetUserVariables(null) first sends the stored profile. The login handler then runs, State
    /// becomes LOGGED, and listeners receive the user.
    /// </summary>
    private void OnLogin(Sfs2X.Core.BaseEvent evt)
    {
        Logging.LogDebug("SFS.OnLogin");

		SetUserVariables(null);

        if (null != LoginCompletionHandler)
        {
            var handler = LoginCompletionHandler;
            LoginCompletionHandler = null;
            handler(true, "Login correcto");
        }
        this.State = SFSState.LOGGED;

		if (null != onLogin)
		{
			onLogin(this, new SFSArgs("user", evt.Params["user"]));
		}
    }

    private void OnLoginError(Sfs2X.Core.BaseEvent evt)
    {
        string  errorMessage = (string)evt.Params["errorMessage"];
        // The server sends the code as a short, so it is unboxed as short before being compared
        // with the enum value.
        short   errorCode    = (short) evt.Params["errorCode"];

        Logging.LogWarning("SFS.OnLoginError({0})", errorMessage);

        if (null != this.LoginCompletionHandler)
        {
            var handler = this.LoginCompletionHandler;
            this.LoginCompletionHandler = null;
            handler(false, errorMessage);
        }
        
        // Code 6 stops reconnecting for good by setting NONE. Any other code retries after
        // retrySeconds, for example a wrong zone name retries every 2 seconds.
        if ((int)SFSErrorCode.LOGIN_ALREADY_LOGGED == (int)errorCode)
        {
            // 当前用户已登陆，则不重试连接，直接退出
            State = SFSState.NONE;
        }
        else
        {
            ResetRetry();
        }

		if (null != onLoginError)
		{
			onLoginError(this, new SFSArgs("errorMessage", errorMessage, "errorCode", errorCode));
		}
    }

    /// <summary>
    /// Only the stored handler runs; State is left as it was.
    /// </summary>
    private void OnLogout(Sfs2X.Core.BaseEvent evt)
    {
        Logging.LogDebug("SFS.OnLogout");

        if (null != this.LogoutCompletionHandler)
        {
            var handler = this.LogoutCompletionHandler;
            this.LogoutCompletionHandler = null;
            handler();
        }
	}

    /// <summary>
    /// Any room-add event completes a pending creation with true, whichever room was added.
    /// </summary>
    private void OnRoomAdd(Sfs2X.Core.BaseEvent evt)
	{
		Logging.LogDebug("SFS - On room add");
        
		if (null != RoomCreationHandler)
		{
            var handler = RoomCreationHandler;
			RoomCreationHandler = null;
			handler(true);
		}

		if (null != onNewRoom)
		{
			onNewRoom(this, new SFSArgs("room", evt.Params["room"]));
		}
	}

	/// <summary>
	/// Only the pending creation handler is told; no public event is raised.
	/// </summary>
	private void OnRoomCreationError(Sfs2X.Core.BaseEvent evt)
	{
		string errorMessage = (string)evt.Params["errorMessage"];

		Logging.LogWarning ("SFS.OnRoomCreationError({0})", errorMessage);

		if (null != RoomCreationHandler)
		{
			var handler = RoomCreationHandler;
			RoomCreationHandler = null;
            handler(false);
		}
	}

	private void OnRoomRemove(Sfs2X.Core.BaseEvent evt)
	{
		var room = evt.Params["room"];
		Logging.LogDebug("SFS.OnRoomRemove({0})", room);

		if (null != onRoomDeleted)
		{
			onRoomDeleted(this, new SFSArgs("room", room));
		}
	}

	/// <summary>
	/// This only works when the client is connected and not already joining. In that case an
	/// earlier pending join is completed with false before the new handler is stored. Otherwise
	/// both the earlier and the new handler get false immediately.
	/// </summary>
	private void Join(string roomName, System.Action<bool> completionHandler)
	{
		Logging.LogDebug("SFS.Join({0}, {1})", roomName, completionHandler);

		if (this.SfsClient.IsConnected && !this.SfsClient.IsJoining)
		{
		    this.NotifyJoinFinished(false);
            JoinRoomHandler = completionHandler;
            SfsClient.Send(new Sfs2X.Requests.JoinRoomRequest(roomName));
        }
        else
        {
            this.NotifyJoinFinished(false);
            if (null != completionHandler) completionHandler(false);
        }
    }

    /// <summary>
    /// The handler is cleared before it is called, so a handler that starts another join can safely
    /// store a new one.
    /// </summary>
    private void NotifyJoinFinished(bool result)
    {
        if (null != JoinRoomHandler)
        {
            var handler = JoinRoomHandler;
            JoinRoomHandler = null;
            handler(result);
        }
    }

	private void OnRoomJoin(Sfs2X.Core.BaseEvent evt)
	{
		Logging.LogDebug("SFS - On room join");

        // Clearing readyToPlay sends the user variables, profile included, before listeners learn
        // of the join.
        this.readyToPlay = false;
        
		if (null != JoinRoomHandler)
		{
			var handler = JoinRoomHandler;
			JoinRoomHandler = null;
            handler(true);
		}

		if (null != onEnteredRoom)
		{
			onEnteredRoom(this, new SFSArgs("room", evt.Params["room"]));
		}

        // The ping countdown starts from the full interval, and State becomes JOINED only after
        // the handler and listeners have run.
        this.idleSeconds = this.maxIdleSeconds;
        this.State = SFSState.JOINED;
	}

    /// <summary>
    /// State is not changed by a failed join; the pending handler gets false.
    /// </summary>
    private void OnRoomJoinError(Sfs2X.Core.BaseEvent evt)
    {
        string errorMessage = (string)evt.Params["errorMessage"];
        
        Logging.LogWarning("SFS - On room join error - {0}", errorMessage);

        if (null != JoinRoomHandler)
        {
            var handler = JoinRoomHandler;
            JoinRoomHandler = null;
            handler(false);
        }
    }

	private void OnRoomVariablesUpdated(Sfs2X.Core.BaseEvent evt)
	{
		Logging.LogDebug("SFS - On room variables updated");

		if (null != onRoomVariablesUpdated)
		{
			// The ArrayList is copied into a List<string> only when someone listens.
			System.Collections.ArrayList changedVars = evt.Params["changedVars"] as System.Collections.ArrayList;
			System.Collections.Generic.List<string> changedVarsList = new System.Collections.Generic.List<string>();
			foreach (string changedVar in changedVars)
			{
				changedVarsList.Add(changedVar);
			}

			onRoomVariablesUpdated(this, new SFSArgs("room", evt.Params["room"], "changedVars", changedVarsList));
		}
	}

    private void OnRoomFindResult(Sfs2X.Core.BaseEvent evt)
    {
        Logging.LogDebug("SFS - On room find result");
        
        if (null != FindRoomHandler)
        {
            var handler = FindRoomHandler;
            FindRoomHandler = null;
            // The as-cast gives null if the server's list is of another type.
            handler(evt.Params["rooms"] as System.Collections.Generic.List<Sfs2X.Entities.Room>);
        }
    }

	private void OnUserEnterRoom(Sfs2X.Core.BaseEvent evt)
	{
		Logging.LogDebug("SFS - On user enter room");

		if (null != onUserEntersRoom)
		{
			onUserEntersRoom(this, new SFSArgs("room", evt.Params["room"], "user", evt.Params["user"]));
		}
	}

	private void OnUserExitRoom(Sfs2X.Core.BaseEvent evt)
	{
		Logging.LogDebug("SFS - On user exit room");

		if (null != onUserExitsRoom)
		{
			onUserExitsRoom(this, new SFSArgs("room", evt.Params["room"], "user", evt.Params["user"]));
		}
	}

	private void OnUserCountChange(Sfs2X.Core.BaseEvent evt)
	{
		Logging.LogDebug("SFS - On user count change");

		if (null != onUserCountChange)
		{
			// Passes the room's user count and spectator count under "uCount" and "sCount".
			onUserCountChange(this, new SFSArgs("room", evt.Params["room"], "uCount", evt.Params["uCount"], "sCount", evt.Params["sCount"]));
		}
	}

	private void OnUserVariablesUpdated(Sfs2X.Core.BaseEvent evt)
	{
		Logging.LogDebug("SFS - On user variables updated");

		if (null != onUserVariablesUpdated)
		{
			// ArrayList<string>
			System.Collections.ArrayList changedVars = evt.Params["changedVars"] as System.Collections.ArrayList;
			System.Collections.Generic.List<string> changedVarsList = new System.Collections.Generic.List<string>();
			foreach (string changedVar in changedVars)
			{
				changedVarsList.Add(changedVar);
			}

			// The same user object is passed under both "sender" and "user".
			onUserVariablesUpdated(this, new SFSArgs("changedVars", changedVarsList, "sender", evt.Params["user"], "user", evt.Params["user"]));
		}
	}

	private void OnUsersFindResult(Sfs2X.Core.BaseEvent evt)
	{
		Logging.LogDebug("SFS - On users find result");
        
        if (null != FindUsersHandler)
        {
            var handler = FindUsersHandler;
            FindUsersHandler = null;
            handler(evt.Params["users"] as System.Collections.Generic.List<Sfs2X.Entities.User>);
        }
    }

	private void OnPublicMessage(Sfs2X.Core.BaseEvent evt)
	{
		Logging.LogDebug("SFS - On public message");

		if (null != onPublicMessage)
		{
			onPublicMessage(this, new SFSArgs("obj", evt.Params["message"], "sender", evt.Params["sender"]));
		}
	}

	private void OnPrivateMessage(Sfs2X.Core.BaseEvent evt)
	{
		Logging.LogDebug("SFS - On private message");

		if (null != onPrivateMessage)
		{ 
			// The receiver is resolved from the "receiver" int that SendPrivateMessage puts in the
			// parameters, and looked up in LastJoinedRoom.
			Sfs2X.Entities.SFSUser receiver = mSfsClient.LastJoinedRoom.GetUserById ( ((Sfs2X.Entities.Data.SFSObject)evt.Params["data"]).GetInt("receiver") ) as Sfs2X.Entities.SFSUser;
			onPrivateMessage(this, new SFSArgs("receiver", receiver, "sender", evt.Params["sender"], "message", evt.Params["message"]));
		}
	}

	private void OnObjectReceived(Sfs2X.Core.BaseEvent evt)
	{
		Logging.LogDebug("SFS - On object received");

		if (null != onObjectReceived)
		{
			// Also reached from Send(SFSObject), which synthesizes an event with "message" and
			// "sender".
			onObjectReceived(this, new SFSArgs("obj", evt.Params["message"], "sender", evt.Params["sender"]));
		}
	}

	private void OnExtensionResponse(Sfs2X.Core.BaseEvent evt)
	{
		Logging.LogDebug("SFS - On extension response");

		if (null != onExtensionResponse)
		{
			// The source room is passed twice, under "sourceRoom" and under "roomId".
			onExtensionResponse(this, new SFSArgs("cmd", evt.Params["cmd"], "sourceRoom", evt.Params["sourceRoom"], "roomId", evt.Params["sourceRoom"], "params", evt.Params["params"]));
		}
	}

	private void OnDebugMessage(Sfs2X.Core.BaseEvent evt)
	{
		// Gets only ERROR-level client logs, as registered in SFSInit, and writes them at debug
		// level.
		Logging.LogDebug("SFS - On debug message: " + (string)evt.Params["message"]);
    }
#endregion


#region BuddyList management

    public Sfs2X.Entities.Managers.IBuddyManager BuddyManager
    {
        // Reads mSfsClient directly, so a client must exist first.
        get { return mSfsClient.BuddyManager; }
    }

    /// <summary>
    /// Initialize the list (the according callback will return the list and my data)
    /// </summary>
    public void InitBuddyList()
    {
        if (null != mSfsClient)
        {
            mSfsClient.Send(new Sfs2X.Requests.Buddylist.InitBuddyListRequest());
        }
    }

    /// <summary>
    /// Adds a new buddy to the list
    /// </summary>
    /// <param name="buddyName"></param>
    public void AddBuddy(string buddyName)
    {
        if (null != mSfsClient)
        {
            mSfsClient.Send(new Sfs2X.Requests.Buddylist.AddBuddyRequest(buddyName));
        }
    }

    /// <summary>
    /// Removes a buddy from the list
    /// </summary>
    /// <param name="buddyName"></param>
    public void RemoveBuddy(string buddyName)
    {
        if (null != mSfsClient)
        {
            mSfsClient.Send(new Sfs2X.Requests.Buddylist.RemoveBuddyRequest(buddyName));
        }
    }

    /// <summary>
    /// Blocks a buddy
    /// </summary>
    /// <param name="buddyName"></param>
    public void BlockBuddy(string buddyName)
    {
        if (null != mSfsClient)
        {
            // Blocking and unblocking share one request type; the flag chooses which.
            mSfsClient.Send(new Sfs2X.Requests.Buddylist.BlockBuddyRequest(buddyName, true));
        }
    }

    /// <summary>
    /// Unblocks a buddy
    /// </summary>
    /// <param name="buddyName"></param>
    public void UnblockBuddy(string buddyName)
	{
        if (null != mSfsClient)
        {
            mSfsClient.Send(new Sfs2X.Requests.Buddylist.BlockBuddyRequest(buddyName, false));
        }
    }

    /// <summary>
    /// Sends a message to the given buddy
    /// </summary>
    /// <param name="message"></param>
    public void SendBuddyMessage(string message, Sfs2X.Entities.Buddy targetBuddy, Sfs2X.Entities.Data.ISFSObject parameters = null) 
	{
        if (null != mSfsClient)
        {
            // A null parameter object chooses the constructor without parameters.
            if (null == parameters)
            {
                mSfsClient.Send(new Sfs2X.Requests.Buddylist.BuddyMessageRequest(message, targetBuddy));
            }
            else
            {
                mSfsClient.Send(new Sfs2X.Requests.Buddylist.BuddyMessageRequest(message, targetBuddy, parameters));
            }
        }
    }

    public void SetBuddyVariable(string name, object val)
    {
        Sfs2X.Entities.Variables.SFSBuddyVariable v = new Sfs2X.Entities.Variables.SFSBuddyVariable(name, val);
        this.SetBuddyVariable(v);
    }

    /// <summary>
    /// The single variable is wrapped in a List&lt;BuddyVariable&gt; because the request takes the
    /// base type.
    /// </summary>
    public void SetBuddyVariable(Sfs2X.Entities.Variables.SFSBuddyVariable buddyVar)
    {
        if (null != mSfsClient)
        {
            System.Collections.Generic.List<Sfs2X.Entities.Variables.BuddyVariable> buddyVars = new System.Collections.Generic.List<Sfs2X.Entities.Variables.BuddyVariable>();
            buddyVars.Add(buddyVar);

            mSfsClient.Send(new Sfs2X.Requests.Buddylist.SetBuddyVariablesRequest(buddyVars));
        }
    }

    /// <summary>
    /// 改变自己对所有buddy可见的在线状态
    /// </summary>
    /// <param name="onLine"></param>
    public void GoOnlineBuddy(bool onLine)
    {
        if (null != mSfsClient)
        {
            mSfsClient.Send(new Sfs2X.Requests.Buddylist.GoOnlineRequest(onLine));
        }
    }
#endregion

#region Helper methods for sending SFSObjects with Array or Object properties 
    /// <summary>
    /// Each key is cast to string, so a non-string key throws InvalidCastException. Values are
    /// matched per entry, and already-built SFSArray and SFSObject values are stored as they are.
    /// Nulls, plain lists, dictionaries and other types are skipped, so {"a":1,"b":null} gives an
    /// object with only an int "a".
    /// </summary>
    public Sfs2X.Entities.Data.SFSObject IDictionaryToSFSObject(System.Collections.IDictionary dictionary)
    {
        Sfs2X.Entities.Data.SFSObject sfsObj = new Sfs2X.Entities.Data.SFSObject();
        foreach (System.Collections.DictionaryEntry kv in dictionary)
        {
            if (kv.Value is bool)
            {
                sfsObj.PutBool((string)kv.Key, (bool)kv.Value);
            }
            else if (kv.Value is byte)
            {
                sfsObj.PutByte((string)kv.Key, (byte)kv.Value);
            }
            else if (kv.Value is short)
            {
                sfsObj.PutShort((string)kv.Key, (short)kv.Value);
            }
            else if (kv.Value is int)
            {
                sfsObj.PutInt((string)kv.Key, (int)kv.Value);
            }
            else if (kv.Value is long)
            {
                sfsObj.PutLong((string)kv.Key, (long)kv.Value);
            }
            else if (kv.Value is float)
            {
                sfsObj.PutFloat((string)kv.Key, (float)kv.Value);
            }
            else if (kv.Value is double)
            {
                sfsObj.PutDouble((string)kv.Key, (double)kv.Value);
            }
            else if (kv.Value is string)
            {
                sfsObj.PutUtfString((string)kv.Key, (string)kv.Value);
            }
            else if (kv.Value is Sfs2X.Entities.Data.SFSArray)
            {
                sfsObj.PutSFSArray((string)kv.Key, (Sfs2X.Entities.Data.SFSArray)kv.Value);
            }
            else if (kv.Value is Sfs2X.Entities.Data.SFSObject)
            {
                sfsObj.PutSFSObject((string)kv.Key, (Sfs2X.Entities.Data.SFSObject)kv.Value);
            }
        }
        return sfsObj;
    }
    #endregion

    #region Keep-Alive
    /// <summary>
    /// Clear the number of tries
    /// </summary>
    private void ResetTries()
    {
        // Only the timeout is cleared; TryCount is left unchanged.
        TrySeconds = 0;
    }

    /// <summary>
    /// Heartbeat to keep connection alive
    /// </summary>
    private void Ping()
    {
        Logging.LogVerbose("SFS.Ping()");
		// The timestamp uses DateTime.ToString, so its format follows the current culture. Because
		// it goes through SetUserVariable, each ping also re-sends the whole profile.
		SetUserVariable("timestamp", System.DateTime.UtcNow.ToString ());
    }

#endregion
}
