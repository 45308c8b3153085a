/*
 * Holds the signed-in user's account in memory: a profile dictionary, owned game objects with
 * amounts, and a friends list, each mirrored to PlayerPrefs and announced to per-key listeners.
 * Awake derives the starting state from whether a cached profile exists, and Start then loads that
 * cache through coroutines that feed the dictionaries while removing shares from the ProgressLocal
 * tracker. When that tracker reports zero the state becomes LoadedLocal, and if RefreshRemote had
 * set the pending flag the backend refresh starts. Its results feed the same dictionaries through
 * ProgressRemote, whose zero count ends in Loaded or LoadingRemoteFailed. Backend writes such as
 * AddXP or SubCredits change local amounts only inside their success callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

public class AccountBehaviour : MonoBehaviour, IRegistar
{
    /// <summary>
    /// IsLogged, IsLoaded and LoadLocal compare these members as integers, so their declared order
    /// is part of the logic; reordering changes which states count as logged in or loaded.
    /// </summary>
    public enum AccountState
    {
        None, LoggedOut, LoggedIn, LoadingLocal, LoadedLocal, LoadingRemote, LoadingRemoteFailed, Loaded
    }

	/// <summary>
	/// Total progress registered for a local load, split evenly among the loaders; with the two
	/// loaders below each owns 50.
	/// </summary>
	private const int PROGRESS_MAX_LOAD_LOCAL = 100; 
	private const int PROGRESS_MAX_LOAD_REMOTE = 100;

    public delegate void OnAccountStateUpdated(AccountBehaviour account, AccountState stateBefore);
    /// <summary>
    /// Invoked by the State setter only when the value really changes; Awake subscribes
    /// OnAccountStateUpdatedDo, which chains the local and remote loads.
    /// </summary>
    public OnAccountStateUpdated onAccountStateUpdated;

    public delegate void OnUserObjectUpdated(AccountBehaviour account, string key, int amountBefore);
    public delegate void OnUserProfileUpdated(AccountBehaviour account, string key, object value);

    /// <summary>
    /// Listeners are kept per progid in a HashSet, so registering the same delegate twice for one
    /// key stores it once. The dictionary itself is the lock object that OnUserObjectsUpdated also
    /// takes while notifying.
    /// </summary>
    private Dictionary<string, ICollection<OnUserObjectUpdated>> progidToObjectListener;
    private Dictionary<string, ICollection<OnUserProfileUpdated>> progidToProfileListener;

    public void AddOnUserObjectUpdated(string progid, OnUserObjectUpdated onUpdated)
    {
        lock (progidToObjectListener)
        {
            if (!progidToObjectListener.ContainsKey(progid))
            {
                progidToObjectListener[progid] = new HashSet<OnUserObjectUpdated>();
            }

            ICollection<OnUserObjectUpdated> listeners = progidToObjectListener[progid];
            listeners.Add(onUpdated);
        }
    }

    /// <summary>
    /// Removing from an unknown progid, or a listener never added, does nothing; empty sets are
    /// left in place.
    /// </summary>
    public void RemoveOnUserObjectUpdated(string progid, OnUserObjectUpdated onUpdated)
    {
        lock (progidToObjectListener)
        {
            if (progidToObjectListener.ContainsKey(progid))
            {
                ICollection<OnUserObjectUpdated> listeners = progidToObjectListener[progid];
                listeners.Remove(onUpdated);
            }
        }
    }

    public void AddOnUserProfileUpdated(string progid, OnUserProfileUpdated onUpdated)
    {
        lock (progidToProfileListener)
        {
            if (!progidToProfileListener.ContainsKey(progid))
            {
                progidToProfileListener[progid] = new HashSet<OnUserProfileUpdated>();
            }

            ICollection<OnUserProfileUpdated> listeners = progidToProfileListener[progid];
            listeners.Add(onUpdated);
        }
    }

    public void RemoveOnUserProfileUpdated(string progid, OnUserProfileUpdated onUpdated)
    {
        lock (progidToProfileListener)
        {
            if (progidToProfileListener.ContainsKey(progid))
            {
                ICollection<OnUserProfileUpdated> listeners = progidToProfileListener[progid];
                listeners.Remove(onUpdated);
            }
        }
    }

    /// <summary>
    /// Friend ids held only in memory; filled by GetFriends and AddFriend and never written to
    /// PlayerPrefs.
    /// </summary>
    private List<int> friendsList;

    public AccountState State
    {
        get
        {
            return state;
        }

        // Assigning the current value fires nothing, so repeated transitions to one state notify
        // once.
        private set
        {
            if (value != state)
            {
                AccountState stateBefore = state;
                state = value;
                if (onAccountStateUpdated != null)
                {
                    onAccountStateUpdated(this, stateBefore);
                }
            }
        }
    }
    /// <summary>
    /// Writing this public field directly skips the onAccountStateUpdated notification that the
    /// property setter provides.
    /// </summary>
    public AccountState state;

    public int NumberTransactionsPayGatewayTrial
    {
        get
        {
            // Reads -1 when the object is absent, while the setter clamps negatives to 0, so -1
            // means the value was never stored.
            return GetUserObjectAmount("unfinished_gw_transactions", -1);
        }
        set
        {
            SetUserObjectAmount("unfinished_gw_transactions", value > 0 ? value : 0);
        }
    }

    public int Credits
    {
        get
        {
            return GetUserObjectAmount("credits", 0);
        }
        set
        {
            // Negative input is clamped to 0; an absent credits object reads as 0.
            int newValue = value > 0 ? value : 0;
            SetUserObjectAmount("credits", newValue);
        }
    }

    public int Points
    {
        get
        {
            return GetUserObjectAmount(AlbeRixConfig.ProgIdPoints, 0);
        }
        set
        {
            int newValue = value > 0 ? value : 0;
            // After storing, the stored level is compared with FenroRel.GetLevel for the new
            // points. Only a rise is handled: the level is stored, the backend is told the
            // difference and RewardsPopup receives the range. Example: stored 2, computed 4 sends
            // an amount of 2 and calls GetAwardsByLevel(2, 4). An absent stored level reads as 0,
            // and falling points never lower it.
            SetUserObjectAmount(AlbeRixConfig.ProgIdPoints, newValue);
            //Si el progid es del nivel actual, se otorga la recompensa correspondiente
            int oldLevelPoints = PerpetuousObjectBehaviour.Instance.Account.GetUserObjectAmount(AlbeRixConfig.LastLevelProgid, 0);
            int newLevelPoints = (int)FenroRel.GetLevel(PerpetuousObjectBehaviour.Instance.Account.Points);
            if (oldLevelPoints != newLevelPoints && oldLevelPoints < newLevelPoints)
            {
                //Actualzar el nivela mayor
                PerpetuousObjectBehaviour.Instance.Account.SetUserObjectAmount(AlbeRixConfig.LastLevelProgid, newLevelPoints);
                //Notificar backend que subió de nivel
                BackendMethods3.NotifyObjectConsecution3(
                    AlbeRixConfig.LastLevelProgid, AlbeRixConfig.Community, ConsecutionMotiveV3.got,
                    PerpetuousObjectBehaviour.Instance.Account.UserId, AlbeRixConfig.GameName,
                    newLevelPoints - oldLevelPoints, 1,
                    AlbeRixConfig.GameName, ((boolOk, dataResponse) =>
                    {
                        // The level-up notification result is ignored; the local level is already
                        // stored before the reply.
                        return;
                    }));

                GameObject popup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("RewardsPopup");
                popup.GetComponent<RewardsBehaviour>().GetAwardsByLevel(oldLevelPoints, newLevelPoints);
            }
        }
    }


    //Obtiene los puntos de experiencia y categoriza el evento, si el motivo de se no se sabe
    public void AddXP(int points, ConsecutionMotiveV3 motive = ConsecutionMotiveV3.got, Action<bool> whenDone = null)
    {
        // Zero points makes no backend call and reports false to the callback.
        if (points == 0)
        {
            if(whenDone != null)
            {
                whenDone(false);
            }
            return;
        }

        BackendRankingDefinition definitionRanking = new BackendRankingDefinition(
                        AlbeRixConfig.GameName,
                        BackendRankingPeriodType.global);

        // The backend is notified first; Points is raised only inside the success callback, so the
        // level-up check in the Points setter runs only after the server accepted the XP.
        BackendMethods3.NotifyObjectAction(
            new BackendObjectDefinition(
                AlbeRixConfig.ProgIdPoints,
                AlbeRixConfig.Community),
            motive,
            UserId,
            AlbeRixConfig.GameName,
            AlbeRixConfig.GameName,
            points,
            ObjectAction3.add,
            definitionRanking,
            (ok, response) =>
            {
                if (ok)
                {
                    Points += points;
                }
                else
                {
                    Logging.LogError(response.Error.ToString());
                }

                if(whenDone != null)
                {
                    whenDone(ok);
                }
            });
    }

    /// <summary>
    /// Credits drop only after the backend confirms the use; a failed call leaves them unchanged
    /// and reports nothing. The Credits setter clamps the result at 0.
    /// </summary>
    public void SubCredits(int amount)
    {
        int id = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId("credits");
        BackendMethods3.NotifyObjectUse3(id, ConsecutionMotiveNegativeV3.use, UserId,
            AlbeRixConfig.GameName, AlbeRixConfig.GameName, amount,
            (boolOk, dataResponse)
                =>
            {
                if (boolOk)
                {
                    Credits = Credits - amount;
                }
            });
    }

    public int UserId
    {
        get
        {
            // Kept in PlayerPrefs, not in the profile; -1 when absent, which IsLogged, IsLoaded
            // and IsSolitary treat as no user. The private setter saves immediately.
            return PlayerPrefs.GetInt("userId", -1);
        }

        private set
        {
            PlayerPrefs.SetInt("userId", value);
            PlayerPrefs.Save();
        }
    }

    public string UserName
    {
        get
        {
            // The cast in GetValueAs throws if the stored "username" value is not a string.
            return GetValueAs<string>("username", string.Empty);
        }
    }

    public string Avatar
    {
        get
        {
            return GetValueAs<string>("avatar", string.Empty);
        }

        set
        {
            // Goes through SetValue, so the whole profile is re-saved and "avatar" listeners are
            // called.
            SetValue("avatar", value);
        }
    }

    public AlbeRixGender Gender
    {
        get
		{
			// A missing "gender" key passes null to SecureEnum.Parse together with
			// AlbeRixGender.u.
			return SecureEnum.Parse<AlbeRixGender>(GetValueAs<string>("gender", null), AlbeRixGender.u);
        }
    }

    /// <summary>
    /// Progress trackers for the two load phases; their onChange handlers set LoadedLocal, Loaded
    /// or LoadingRemoteFailed when the count reaches 0.
    /// </summary>
    public InProgressObjects ProgressLocal { get; private set; }
    public InProgressObjects ProgressRemote { get; private set; }

    //Aqui almacenamos las características del usuario: nombre, avatar, geneor etc
    private Dictionary<string, object> userProfile;
    public Dictionary<string, object> UserProfile
    {
        get
        {
            return userProfile;
        }
    }

    /// <summary>
    /// Entries whose Amount is 0 stay in this dictionary and are saved, but GetUserObjects hides
    /// them.
    /// </summary>
    private Dictionary<int, BackendEntityObject> userObjects;

    #region status
    public bool IsLoading
    {
        get
        {
            // LoadingRemote is only reached through RefreshRemote; the automatic chain after a
            // local load keeps the state at LoadedLocal while the remote requests run.
            return AccountState.LoadingLocal == State || AccountState.LoadingRemote == State;
        }
    }

    /// <summary>
    /// Set by RefreshRemote so that reaching LoadedLocal starts the remote refresh; cleared on
    /// Loaded, logout and reboot.
    /// </summary>
    private bool shouldLoadRemote;
    /// <summary>
    /// ANDed with every feed result; once a remote response fails, later remote feeds in the same
    /// refresh are skipped until RefreshRemote resets it.
    /// </summary>
    private bool loadRemoteOk = true;

    public bool IsLogged
    {
        get
        {
            // Needs a state of LoggedIn or later and a stored user id; None and LoggedOut fail the
            // integer comparison.
            return (int)AccountState.LoggedIn <= (int)State && !(-1 == UserId);
        }
    }

    public bool IsLoaded
    {
        get
        {
            // LoadedLocal and every later member pass, so LoadingRemote and LoadingRemoteFailed
            // still count as loaded because local data is present.
            return UserId != -1 && (int)AccountState.LoadedLocal <= (int)State;
        }
    }
    #endregion

    #region friendsmanagement
    public bool IsFriend(int friendId)
    {
        return friendsList.Contains(friendId);
    }

	public void AddFriend(int friendId, int objectId, Action<bool> onDone = null)
	{
			// An existing friend returns at once without calling onDone. Otherwise the backend is
			// notified for objectId and the id is added locally only on success.
			if (!IsFriend(friendId))
		{
				BackendMethods3.NotifyObjectConsecution3(
					objectId,
					ConsecutionMotiveV3.got,
					UserId,
					AlbeRixConfig.GameName,
					AlbeRixConfig.GameName,
					1,
					(result, data)
					    =>
					{
						if (result)
						{
								friendsList.Add(friendId);
						}
						if (onDone != null)
						{
								onDone(result);
						}
					});
		}
	}
	

    public void RemoveFriend(int friendId)
    {
        // Local only; the backend is not told.
        friendsList.Remove(friendId);
    }

    public int CurrentFriendsCount
    {
        get
        {
            return friendsList.Count;
        }
    }

    public void GetFriends(Action<List<int>,bool> onDone, bool refresh = true)
    {
        if (refresh)
        {
            // The list is emptied before the request, so it stays empty until the reply arrives;
            // on failure onDone receives that empty list and false.
            friendsList.Clear();
            BackendMethods3.GetUserInfo(UserId, "friends",
                (result, datos) =>
                    {
                        if (result)
                        {
                            
                            var lst = (IList)datos.Response["friends"];
                            foreach(object item in lst)
                            {
                                // Unboxing with (int) needs each item to be a boxed int; any other
                                // numeric type throws.
                                friendsList.Add((int)item);
                            }
                        }
                        onDone(friendsList,result);
                    });
        }
        else
        {
            onDone(friendsList,true);
        }
    }
    #endregion

    /// <summary>
    /// Without an id no user checks run. With an id: loading the same user skips LoadLocal and only
    /// refreshes remotely, a different user throws, a loaded different user throws, and otherwise
    /// the id is stored and the state re-derived. Example: fresh install with DoLoading(42) stores
    /// 42, InitState gives LoggedOut, LoadLocal still proceeds because LoggedOut is not above
    /// LoggedIn, and RefreshRemote leaves the flag for the LoadedLocal transition.
    /// </summary>
    public void DoLoading(int? id = null)
    {
        bool refresh = true;
        if (id != null)
        {
            if (IsLoading)
            {
                if (UserId == id.GetValueOrDefault() && id!=null)
                {
                    refresh = false;
                }
                else
                {
                    throw new InvalidOperationException(
                        string.Format("Trying logining with user id {0}, but already loading with {1}", id.Value, UserId));
                }
            }
            else if (IsLogged)
            {
                if (UserId != id.Value)
                {
                    throw new InvalidOperationException(
                        string.Format("Trying logining with user id {0}, but already loaded {1}", id.Value, UserId));
                }
            }
            else
            {
                UserId = id.Value;
                InitState();
            }
        }

        if (refresh)
        {
            LoadLocal();
        }
        RefreshRemote();
    }

    /// <summary>
    /// Clears the pending remote refresh, both dictionaries and the cached prefs, so on the next
    /// launch InitState yields LoggedOut.
    /// </summary>
    public void DoLogOut()
    {
        shouldLoadRemote = false;

        lock (userProfile)
        {
            userProfile.Clear();
        }

        lock (userObjects)
        {
            userObjects.Clear();
        }

        ClearPrefs();

        State = AccountState.LoggedOut;
    }

    /// <summary>
    /// Unlike logout, the PlayerPrefs cache is kept; InitState lowers the state so that Start can
    /// reload everything from that cache.
    /// </summary>
    public void DoReboot()
    {
        shouldLoadRemote = false;

        lock (userProfile)
        {
            userProfile.Clear();
        }

        lock (userObjects)
        {
            userObjects.Clear();
        }

        InitState();
        Start();
    }

    private delegate IEnumerator LoadFromLocalPrototype(AccountBehaviour account, float progress);

    /// <summary>
    /// Loaders run as parallel coroutines, each given an equal share of PROGRESS_MAX_LOAD_LOCAL;
    /// adding a loader shrinks the share automatically.
    /// </summary>
    private readonly ICollection<LoadFromLocalPrototype> ACTIONS_LOAD_LOCAL = new List<LoadFromLocalPrototype>
    {
        LoadLocalUserInfo,
        LoadLocalUserObjects,
    };

    public void LoadLocal()
    {
        // Any state past LoggedIn counts as loading or loaded, so a second call is ignored;
        // DoReboot lowers the state through InitState before reloading.
        if ((int)AccountState.LoggedIn < (int)State)
        {
            // Already loading or loaded
            return;
        }

        State = AccountState.LoadingLocal;
        // The tracker is reset before the total is added; each coroutine later removes its share,
        // and a count of 0 triggers OnChangeProgressLocal.
        ProgressLocal.Reset();

        ProgressLocal.AddAnonymous(PROGRESS_MAX_LOAD_LOCAL);
        float progress = ((float)PROGRESS_MAX_LOAD_LOCAL / ACTIONS_LOAD_LOCAL.Count);
        foreach(LoadFromLocalPrototype prototype in ACTIONS_LOAD_LOCAL)
        {
            StartCoroutine(prototype(this, progress));
        }
    }

    private delegate void RefreshFromRemotePrototype(AccountBehaviour account, float progress);

    /// <summary>
    /// These only start backend requests; their callbacks feed the data and remove progress shares
    /// later.
    /// </summary>
    private readonly ICollection<RefreshFromRemotePrototype> ACTIONS_LOAD_REMOTE = new List<RefreshFromRemotePrototype>
    {
        RefreshUserprofile,
        RefreshUserObjects,
    };

    /// <summary>
    /// Starts the requests at once only from LoadedLocal or LoadingRemoteFailed. While loading
    /// locally the flag defers them to the LoadedLocal transition; from Loaded or LoggedIn the call
    /// only sets the flag.
    /// </summary>
    public void RefreshRemote()
    {
        shouldLoadRemote = true;
        loadRemoteOk = true;
        ProgressRemote.Reset();
        if(State == AccountState.LoadedLocal || State == AccountState.LoadingRemoteFailed)
        {
            State = AccountState.LoadingRemote;
            DoRefreshRemote();
        }
    }

    /// <summary>
    /// Has no state guard; callers are RefreshRemote and the LoadedLocal handler. Each action
    /// receives PROGRESS_MAX_LOAD_REMOTE divided by the action count, 50 here.
    /// </summary>
    public void DoRefreshRemote()
    {
        ProgressRemote.Reset();
        ProgressRemote.AddAnonymous(PROGRESS_MAX_LOAD_REMOTE);
        float progress = ((float)PROGRESS_MAX_LOAD_REMOTE / ACTIONS_LOAD_REMOTE.Count);
        foreach(RefreshFromRemotePrototype prototype in ACTIONS_LOAD_REMOTE)
        {
            prototype(this, progress);
        }
    }

    #region objects
    public void SetUserObjectAmount(string progId, int amount)
    {
        int id = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(progId);
        SetUserObjectAmount(new BackendEntityObject(id, amount, progId, null, null));
    }

    public void SetUserObjectAmount(int id, int amount)
    {
        SetUserObjectAmount(new BackendEntityObject(id, amount, null, null, null));
    }

    public void SetUserObjectAmount(BackendEntityObject entityObject)
    {
        // An id of -1 is ignored, so no entry, save or listener call happens.
        if (entityObject.Id == -1)
        {
            return;
        }

        if(entityObject.ProgId==null)
        {
            entityObject.ProgId = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetProgId(entityObject.Id);
        }

        // An absent object compares as -1, so storing 0 for a new object still counts as a change.
        // An equal amount is neither stored, saved nor announced. A change replaces the whole
        // stored entry with the given object.
        int amountBefore = GetUserObjectAmount(entityObject.Id, -1);
        if (entityObject.Amount != amountBefore)
        {
            userObjects[entityObject.Id] = entityObject;
            OnUserObjectsUpdated(entityObject, amountBefore);
        }
    }

    public int GetUserObjectAmount(string progId, int defaultAmount = -1)
    {
        int id = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(progId);
        return GetUserObjectAmount(id, defaultAmount);
    }

    public int GetUserObjectAmount(int id, int defaultAmount = -1)
    {
        return userObjects.ContainsKey(id) ? userObjects[id].Amount : defaultAmount;
    }

    public BackendEntityObject GetUserObject(int id)
    {
        return userObjects.ContainsKey(id) ? userObjects[id] : null;
    }

    /// <summary>
    /// Returns a new list holding only non-zero amounts, so callers iterate a snapshot rather than
    /// the dictionary.
    /// </summary>
    public IEnumerable<BackendEntityObject> GetUserObjects()
    {
        ICollection<BackendEntityObject> entityObjects = new LinkedList<BackendEntityObject>();

        foreach (BackendEntityObject entityObject in userObjects.Values)
        {
            if(0!=entityObject.Amount)
            {
                entityObjects.Add(entityObject);
            }
        }

        return entityObjects;
    }

    public IEnumerable<BackendEntityObject> GetUserObjectsByType(string type)
    {
        ICollection<BackendEntityObject> entityObjects = new LinkedList<BackendEntityObject>();

        foreach (BackendEntityObject entityObject in GetUserObjects())
        {
            // Exact ordinal string match on Type, applied after the zero-amount filter.
            if (type == entityObject.Type)
            {
                entityObjects.Add(entityObject);
            }
        }

        return entityObjects;
    }
    #endregion

    #region profile
    public object GetValue(string key)
    {
        return userProfile != null && userProfile.ContainsKey(key) ? userProfile[key] : null;
    }

    public T GetValueAs<T>(string key, T defaultT =default(T))
    {
        // The (T) cast throws when the stored value has a different type; only a missing key
        // returns the default.
        return userProfile != null && userProfile.ContainsKey(key) ? (T)userProfile[key] : defaultT;
    }

    /// <summary>
    /// Unlike the feed coroutines, this writes without taking the userProfile lock, then saves the
    /// whole profile and calls the key's listeners.
    /// </summary>
    public void SetValue(string key, object value)
    {
        if (userProfile.ContainsKey(key))
        {
            userProfile.Remove(key);
        }
        userProfile[key] = value;

        OnUserprofileUpdated(key, value);
    }
    #endregion

    private void Awake()
    {
        // The handler is subscribed before InitState so the first transition out of None goes
        // through it; the collections below must exist before any other member is used.
        onAccountStateUpdated += OnAccountStateUpdatedDo;

        InitState();

        friendsList = new List<int>();
        userProfile = new Dictionary<string, object>();
        userObjects = new Dictionary<int, BackendEntityObject>();

        ProgressLocal = new InProgressObjects("Account.ProgressLocal");
        ProgressLocal.onChange += OnChangeProgressLocal;

        ProgressRemote = new InProgressObjects("Account.ProgressRemote");
        ProgressRemote.onChange += OnChangeProgressRemote;

        progidToObjectListener = new Dictionary<string, ICollection<OnUserObjectUpdated>>();
        progidToProfileListener = new Dictionary<string, ICollection<OnUserProfileUpdated>>();
    }

    private void InitState()
    {
        // Keyed on the cached profile, not on "userId", so a stored id without profile data starts
        // LoggedOut.
        State = PlayerPrefs.HasKey("userInfo") ? AccountState.LoggedIn : AccountState.LoggedOut;
    }

    private void Start()
    {
        // Only the local cache is loaded at startup; remote data waits for RefreshRemote or
        // DoLoading.
        if (State == AccountState.LoggedIn)
        {
            LoadLocal();
        }
    }

    private static IEnumerator LoadLocalUserInfo(AccountBehaviour account, float progressSteps)
    {
        // Delaying one frame lets LoadLocal finish registering progress and starting every loader
        // first.
        yield return null; // Wait for next frame

        string prefsUserInfo = PlayerPrefs.GetString("userInfo", null);
        Dictionary<string, object> data = MiniJSON.JsonDecode(prefsUserInfo) as Dictionary<string, object>;
        // Local feeds pass ok as true, so they are applied even when loadRemoteOk is false.
        account.FeedUserInfo(true, data, account.ProgressLocal, progressSteps);
    }

    private static IEnumerator LoadLocalUserObjects(AccountBehaviour account, float progressSteps)
    {
        yield return null; // Wait for next frame

        // On any failure the error is logged and this loader's share is removed, so ProgressLocal
        // can still reach 0 and the load completes.
        try
        {
            string prefsUserObjects = PlayerPrefs.GetString("userObjects", null);
            IEnumerable<object> data = MiniJSON.JsonDecode(prefsUserObjects) as IEnumerable<object>;
            List<BackendEntityObject> objects = new List<BackendEntityObject>();
            if (data != null)
            {
                foreach (object entityDictionary in data)
                {
                    BackendEntityObject entityObject = BackendEntityObject.NewInstance(entityDictionary as IDictionary);
                    // Entries for which NewInstance returns null are skipped.
                    if (null != entityObject) objects.Add(entityObject);
                }
            }
            account.FeedUserObjects(true, objects, account.ProgressLocal, progressSteps);
        }
        catch (Exception e)
        {
            Logging.LogError(e.ToString(), e);
            account.ProgressLocal.RemoveAnonymous(progressSteps);
        }
    }    

    //Descarga info extra desde el backend sobre el usuario
    private static void RefreshUserObjects(AccountBehaviour account, float progressSteps)
    {
        // The onFinish call saves the merged objects to PlayerPrefs without a specific object, so
        // no per-progid listeners run.
        BackendMethods3.GetEntityObjects(account.UserId, "3.1", (ok, response, objects) =>
        {
            account.FeedUserObjects(ok, objects, account.ProgressRemote, progressSteps,
                () =>
                {
                    account.OnUserObjectsUpdated();
                });
        });
    }

    private static void RefreshUserprofile(AccountBehaviour account, float progressSteps)
    {
        BackendMethods3.GetUserInfo(account.UserId,
                                    1,
                                    GameInfoBehaviour.GetId(AlbeRixConfig.ProgIdPoints).ToString(),
                                    AlbeRixGameObjectType.achievement.ToString(),
                                    AlbeRixConfig.GameName,
                                    (result, datos) =>
                                    {
                                        // On success the profile is emptied and userId re-added
                                        // before feeding, so keys missing from the reply
                                        // disappear; on failure a null response reaches
                                        // FeedUserInfo together with the false result.
                                        Dictionary<string, object> response = null;
                                        if (result)
                                        {
                                            account.userProfile.Clear();
                                            account.userProfile["userId"] = account.UserId;
                                            response = datos.Response;
                                        }
                                        account.FeedUserInfo(result, response, account.ProgressRemote, progressSteps,
                                        () =>
                                        {
                                            account.OnUserprofileUpdated();
                                        });
                                    });
    }

    /// <summary>
    /// The login and stats requests run asynchronously, while the avatar and achievement processing
    /// below starts right away without waiting for them.
    /// </summary>
    public void PostLoaded(GameInfoBehaviour gameInfo)
    {
        // Login
        BackendMethods.NotifyLogin(UserId, AlbeRixConfig.GameName, SystemInfo.deviceUniqueIdentifier, SystemInfo.deviceModel, SystemInfo.deviceType.ToString(),
            (bool loginResult, BackendResponse loginMessage) =>
            {
                if (loginResult)
                {
                    BackendMethods.GetUserStats(UserId, AlbeRixConfig.GameName,
                        (bool state, BackendResponse message) =>
                        {
                            if (state)
                            {
                                // Each value is unboxed as int, so the response must hold boxed
                                // ints for these keys.
                                bool todayLogins = ((int)message.Response["todayLogins"] == 1);
                                bool logins = ((int)message.Response["logins"] == 1);
                                if (todayLogins)
                                {								
                                   PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("PopupSlotMachine");
                                }
                                if (logins)
                                {
                                    GameStats.Instance.Add("gamesPlayed", 1);
                                    GameStats.Instance.Add("logins", 1);
                                }
                                int consLogin = (int)message.Response["consecutiveLogins"];
                                // The stat only increases: stored 3 with a reply of 5 stores 5,
                                // while a reply of 2 keeps 3.
                                bool hasNewConsLognin = consLogin > GameStats.Instance.Get ("consecutiveLogins");
                                if(hasNewConsLognin) {
                                    GameStats.Instance.Set ("consecutiveLogins", (int)message.Response ["consecutiveLogins"]);
                                }
                            }
                        }
                    );
                }
        });

        // Process avatar experience
        List<int> avatarIdsContainer = new List<int>();
        foreach(BackendEntityObject entityObject in GetUserObjectsByType(AlbeRixGameObjectType.avatarcomplement3.ToString()))
        {
            avatarIdsContainer.Add(entityObject.Id);
        }
        // Ids of owned avatar complements with a non-zero amount are handed to the game info for
        // refreshing.
        gameInfo.RefreshGameRemoteList(avatarIdsContainer);

        foreach(int id in gameInfo.GameObjects.GetIdsByType("achievement"))
        {
            // An absent achievement reads as -1, so it counts as not yet earned and gets a stat
            // listener built from its config.
            if(0 >= GetUserObjectAmount(id))
            {
                string config = (string)PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[id]["config"];
                Achievement achievement = Achievement.IntanceNew(id,config);

                GameStats.Instance.AddStatListener(achievement);
            }
        }
    }

    private void FeedUserInfo(bool ok, Dictionary<string, object> data, InProgressObjects inProgress, float progressSteps, Action onFinish = null)
    {
        // Local feeds are always applied; remote feeds only while every remote result so far
        // succeeded. A skipped feed still removes its share so ProgressRemote reaches 0 and the
        // state becomes LoadingRemoteFailed, but onFinish is not called.
        loadRemoteOk = loadRemoteOk && ok;
        if (loadRemoteOk || inProgress == ProgressLocal)
        {
            StartCoroutine(FeedUserInfoCoroutine(data, inProgress, progressSteps, onFinish));
        }
        else
        {
            inProgress.RemoveAnonymous(progressSteps);
        }
    }

    /// <summary>
    /// Merges one key per frame and removes share divided by key count per key; example: a share of
    /// 50 with 5 keys removes 10 each. Keys already present but absent from data are kept.
    /// </summary>
    private IEnumerator FeedUserInfoCoroutine(Dictionary<string, object> data, InProgressObjects inProgress, float progressSteps, Action onFinish)
    {
        yield return null;

        lock (userProfile)
        {
            float progressTotal = progressSteps;
			if (null != data)
			{
				float progressStep = (progressTotal / data.Count);
				foreach (KeyValuePair<string, object> entry in data)
				{
					userProfile[entry.Key] = entry.Value;
					inProgress.RemoveAnonymous(progressStep);
					progressTotal -= progressStep;

					yield return null;
				}
			}

            // Covers null or empty data, where the whole share is removed here, and any float
            // remainder left by the per-key division.
            if (0.0f < progressTotal)
            {
                inProgress.RemoveAnonymous(progressTotal);
            }

            if(onFinish!=null) onFinish();
        }
    }

    private void FeedUserObjects(bool ok, List<BackendEntityObject> objects, InProgressObjects inProgress, float progressSteps, Action onFinish= null)
    {
        loadRemoteOk = loadRemoteOk && ok;
        if (loadRemoteOk || inProgress == ProgressLocal)
        {
            StartCoroutine(FeedUserObjectsCoroutine(objects, inProgress, progressSteps,onFinish));
        }
        else
        {
            inProgress.RemoveAnonymous(progressSteps);
        }
    }

    /// <summary>
    /// Replaces the object set: ids not in the incoming list are dropped afterwards. Example:
    /// stored {1,2,3} with incoming {2,4} leaves {2,4}. An empty list empties the dictionary and
    /// removes the whole share at the end. No object listeners are called here.
    /// </summary>
    private IEnumerator FeedUserObjectsCoroutine(List<BackendEntityObject> objects, InProgressObjects inProgress, float progressSteps, Action onFinish)
    {
        yield return null;

        lock (userObjects)
        {
            float progressTotal = progressSteps;
            float progressStep = (progressTotal / objects.Count);
            // Asumiendo que no va a haber objetos dobles
        

            HashSet<int> notFoundKeys = new HashSet<int>(userObjects.Keys);
            foreach (BackendEntityObject entityObject in objects)
            {
                notFoundKeys.Remove(entityObject.Id);
                userObjects[entityObject.Id] = entityObject;

                inProgress.RemoveAnonymous(progressStep);
                progressTotal -= progressStep;

                yield return null;
            }
            foreach (int key in notFoundKeys)
            {
                userObjects.Remove(key);
            }

            if (0.0f < progressTotal)
            {
                inProgress.RemoveAnonymous(progressTotal);
            }

            if (onFinish != null) onFinish();
        }
    }

    /// <summary>
    /// The whole profile is written to "userInfo", and the presence of that key is what InitState
    /// uses to start as LoggedIn. Listeners run only for a non-empty key, so the refresh completion
    /// just saves.
    /// </summary>
    private void OnUserprofileUpdated(string key =null, object value =null)
    {
        lock (userProfile)
        {
            PlayerPrefs.SetString("userInfo", MiniJSON.JsonEncode(userProfile));
            PlayerPrefs.Save();

            if (!string.IsNullOrEmpty(key))
            {
                lock(progidToProfileListener)
                {
                    if (progidToProfileListener.ContainsKey(key))
                    {
                        foreach (OnUserProfileUpdated listener in progidToProfileListener[key])
                        {
                            listener(this, key, value);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every entry, including zero amounts, is serialised. Listeners receive the progid and the
    /// previous amount, which is -1 when SetUserObjectAmount created the object; they run while
    /// both locks are held.
    /// </summary>
    private void OnUserObjectsUpdated(BackendEntityObject userObject = null, int amountBefore = 0)
    {
        lock (userObjects)
        {
            List<object> values = new List<object>();
            foreach (BackendEntityObject entityObject in userObjects.Values)
            {
                values.Add(entityObject.ToDictionary());
            }

            PlayerPrefs.SetString("userObjects", MiniJSON.JsonEncode(values));
            PlayerPrefs.Save();

            if (userObject != null)
            {
                lock (progidToObjectListener)
                {

					// Objects built from a numeric id carry no ProgId, so it is resolved here
					// before the listener lookup.
					if (userObject.ProgId == null)
					{
						userObject.ProgId = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetProgId(userObject.Id);
					}

					if (progidToObjectListener.ContainsKey(userObject.ProgId))
					{
                        foreach (OnUserObjectUpdated listener in progidToObjectListener[userObject.ProgId])
                        {
                            listener(this, userObject.ProgId, amountBefore);
                        }
                    }
                }
            }
        }
    }

    private void ClearPrefs()
    {
        // After this UserId reads -1 and the missing "userInfo" makes InitState choose LoggedOut.
        PlayerPrefs.DeleteKey("userId");
        PlayerPrefs.DeleteKey("userInfo");
        PlayerPrefs.DeleteKey("userObjects");
        PlayerPrefs.Save();
    }

    private void OnChangeProgressLocal(InProgressObjects inProgress, int count)
    {
        // A count of 0 means every local loader removed its share.
        if (0 == count)
        {
            State = AccountState.LoadedLocal;
        }
    }

    private void OnChangeProgressRemote(InProgressObjects inProgress, int count)
    {
        // loadRemoteOk decides the outcome: a single failed remote response makes the whole
        // refresh end in LoadingRemoteFailed.
        if (0 == count)
        {
            if (loadRemoteOk)
            {
                State = AccountState.Loaded;
            }
            else
            {
                State = AccountState.LoadingRemoteFailed;
            }
        }
    }

    private void OnAccountStateUpdatedDo(AccountBehaviour account, AccountState stateBefore)
    {
        // LoadedLocal with a pending flag starts the remote refresh; Loaded clears the flag.
        // LoadingRemoteFailed leaves it set, and RefreshRemote may be called again from that
        // state.
        switch (account.State)
        {
            case AccountState.LoadedLocal:
                if (shouldLoadRemote)
                {
                    DoRefreshRemote();
                }
                break;
            case AccountState.Loaded:
                shouldLoadRemote = false;
                break;
        }
    }

    #region userinfo_consults
    public bool IsSolitary()
    {
        // Depends only on the stored user id, not on State.
        return this.UserId == -1;
    }

    public bool IsVIP
    {
        // An absent "vip_user" object reads -1, so it is not VIP.
        get{ return GetUserObjectAmount("vip_user")>0;}
    }

    /// <summary>
    /// inn reads "isIntern" as text, defaulting to "false", through
    /// SecurestringConverter.toBoolean. fb needs a non-empty string "fbAccessToken", and a
    /// non-string value becomes null under the as cast. Any other register type returns false.
    /// </summary>
    public bool IsRegisterBy(RegisterType register)
    {
        bool flagLogin = false;
        string userObjectDataValue = string.Empty;
        switch (register)
        {
            case RegisterType.inn:
                object obj = this.GetValue("isIntern");
                userObjectDataValue = null != obj ? obj.ToString() : "false";
                flagLogin = SecurestringConverter.toBoolean(userObjectDataValue, false);
            break;

            case RegisterType.fb:
                userObjectDataValue = this.GetValue("fbAccessToken")as string;
                flagLogin = (!string.IsNullOrEmpty(userObjectDataValue));
            break;
        }
        return flagLogin;
    }
    #endregion
}
