using System;
using System.Collections;
using System.Collections.Generic;
using CalmeZa.Apis;
using UnityEngine;

/// <summary>
/// Concrete implementation of the game info class.
/// </summary>
public class GameInfoBehaviour : MonoBehaviour
{
	/// <summary>
	/// When working with local data, max percentage value.
	/// </summary>
	private const int PROGRESS_MAX_REFRESH_LOCAL = 100;
	
	/// <summary>
	/// When working with remote data, max percentage value.
	/// </summary>
	private const int PROGRESS_MAX_REFRESH_REMOTE = 100;
	
	/// <summary>
	/// The singleton instance of the class.
	/// </summary>
	private static GameInfoBehaviour Instance;
	
	#region Public type, events, properties
	
	/// <summary>
	/// State of the game info retrieve.
	/// </summary>
	public enum GameInfoState
	{
		/// <summary>
		/// The order of these values matters: RefreshGameLocal compares states with "&lt;", so any
		/// new value placed before LoadedLocal would allow a local reload from that state.
		/// </summary>
		None = 0,
		LoadingLocal,
		LoadedLocal,
		LoadingRemote,
		LoadingRemoteFailed,
		LoadedRemote,
		LoadingRemoteList,
		LoadingRemoteListFailed,
		Loaded
	}
	
	/// <summary>
	/// State of the game info retrieved.
	/// </summary>
	public GameInfoState state;
	
	/// <summary>
	/// On game info state updated.
	/// </summary>
	public delegate void OnGameInfoStateUpdated (GameInfoBehaviour instance, GameInfoState stateBefore);
	/// <summary>
	/// Called only on a real change, with the previous state; the new state is already readable
	/// from the instance.
	/// </summary>
	public OnGameInfoStateUpdated onGameInfoStateUpdated;
	
	/// <summary>
	/// Whether to load remote or not.
	/// </summary>
	private bool shouldLoadRemote;
	
	/// <summary>
	/// Whether loading remote was right or not.
	/// </summary>
	private bool loadRemoteOk;
	
	/// <summary>
	/// Gets the state of the game info.
	/// </summary>
	/// <value>The state.</value>
	public GameInfoState State
	{
		get { return state; }
		private set
		{
			// Setting the current state again is silent, so listeners never see the same
			// transition twice in a row.
			if (value != state)
			{
				GameInfoState stateBefore = state;
				state = value;
				if (onGameInfoStateUpdated != null)
					onGameInfoStateUpdated(this, stateBefore);
			}
		}
	}
	
	/// <summary>
	/// Whether the game info failed or not.
	/// </summary>
	public bool LoadingFailed {
		get { return State == GameInfoState.LoadingRemoteFailed || GameInfoState.LoadingRemoteListFailed == State; }
	}
	
	/// <summary>
	/// Local info.
	/// </summary>
	public BackendLocalInfo LocalInfo {
		get;
		private set;
	}
	
	/// <summary>
	/// Game objects.
	/// </summary>
	public BackendGameObjects GameObjects {
		get;
		private set;
	}
	
	/// <summary>
	/// Progress of the game info retrieve.
	/// </summary>
	public InProgressObjects ProgressLocal {
		get;
		private set;
	}
	
	/// <summary>
	/// Progress of the game info retrieve.
	/// </summary>
	public InProgressObjects ProgressRemote {
		get;
		private set;
	}
	
	#endregion
	#region Public static methods
	
	/// <summary>
	/// Gets the id by prog identifier, has to exists the specified objects.
	/// </summary>
	/// <returns>The identifier by prog identifier.</returns>
	/// <param name="progId">Object requested.</param>
	public static int GetId (string progId)
	{
		// Returns -1 before any instance has woken up; otherwise the lookup result comes from the
		// current GameObjects.
		return null != Instance ? Instance.GameObjects.GetId (progId) : -1;
	}
	
	#endregion
	#region Privates type, methods, properties
	
	/// <summary>
	/// Type of methods to be executed by <see cref="RefreshGameLocal"/>.
	/// </summary>
	/// <returns>The coroutine to run.</returns>
	/// <param name="instance">Game info object to work with.</param>
	/// <param name="progress">Remaining progress ready to use and decrement its value.</param>
	private delegate IEnumerator RefreshFromLocalPrototype(GameInfoBehaviour instance, float progress);
	
	/// <summary>
	/// Actions executed on a local refresh.
	/// </summary>
	private readonly ICollection<RefreshFromLocalPrototype> ACTIONS_REFRESH_LOCAL = new List<RefreshFromLocalPrototype> {
		RefreshGameLocalCoroutine
	};
	
	/// <summary>
	/// Type of methods to be executed by <see cref="DoRefreshRemote"/>.
	/// </summary>
	/// <param name="instance">Game info object to work with.</param>
	/// <param name="progress">Remaining progress ready to use and decrement its value.</param>
	private delegate void RefreshFromRemotePrototype(GameInfoBehaviour instance, float progress);
	
	/// <summary>
	/// Actions executed on a remote refresh.
	/// </summary>
	private readonly ICollection<RefreshFromRemotePrototype> ACTIONS_REFRESH_REMOTE = new List<RefreshFromRemotePrototype> {
		RefreshGameObjectsFromBackend
		,RefreshLocalInfo
	};
	
	/// <summary>
	/// Gets the remoted methods count.
	/// </summary>
	/// <value>The remoted methods count.</value>
	private int RemotedMethodsCount {
		get { return ACTIONS_REFRESH_REMOTE.Count; }
	}
	
	#endregion
	#region Privates Unity methods
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake ()
	{
		// Declare instance
		Instance = this;
		
		// Referenced class
		LocalInfo = new BackendLocalInfo (null);
		
		// Progress
		ProgressLocal = new InProgressObjects ("GameInfo.ProgressLocal");
		ProgressLocal.onChange += OnChangeProgressLocal;
		ProgressRemote = new InProgressObjects ("GameInfo.ProgressRemote");
		ProgressRemote.onChange += OnChangeProgressRemote;
		
		// Reboot all info
		ReBoot ();
	}
	
	#endregion
	#region Privates methods
	
	/// <summary>
	/// Reboot it. Cleans up all.
	/// </summary>
	public void ReBoot ()
	{
		GameObjects = new BackendGameObjects ();
		
		// Cleanup progress
		ProgressLocal.Reset ();
		ProgressRemote.Reset ();
		// Remote steps only AND into loadRemoteOk, so it must start true, or one earlier failure
		// would mark every later refresh as failed.
		shouldLoadRemote = false;
		loadRemoteOk = true;
	}
	
	/// <summary>
	/// Refreshs the game remote.
	/// </summary>
	/// <param name="instance">Instance.</param>
	/// <param name="progressSteps">Progress steps.</param>
	private static void RefreshGameObjectsFromBackend (GameInfoBehaviour instance, float progressSteps)
	{
		// Game objects information
		instance.State = GameInfoState.LoadingRemote;
		// The callback checks response.Result, not its own ok flag, to decide whether there is a
		// list to load.
		BackendMethods3.GetGameObjects (AlbeRixConfig.GameName, AlbeRixConfig.ForceGameObjects, true, "3.1", (ok, response, gameObjects) => {
			// Local variables
			IList objects = null;
			
			// On a failed result, LoadObjects still runs with an empty list, so this step's
			// progress share is consumed and the remote progress can still complete.
			if (response.Result)
				objects = response.Response ["objects"] as IList;
			
			// Load them all
			instance.LoadObjects (response.Result, objects, instance.ProgressRemote, progressSteps);
		});
	}
	
	/// <summary>
	/// Refreshes the game objects from list.
	/// </summary>
	/// <param name="ids">Identifiers.</param>
	private void RefreshGameObjectsFromList (IEnumerable<int> ids, System.Action<bool> onDone = null)
	{
		State = GameInfoState.LoadingRemoteList;
		using (IEnumerator<int> iterator = ids.GetEnumerator ()) {
			// An empty id set completes at once with Loaded and onDone(true), and no request is
			// sent.
			if (!iterator.MoveNext ()) {
				State = GameInfoState.Loaded;
				if (null != onDone)
					onDone (true);
			} else {
				BackendMethods3.GetObjects (AlbeRixConfig.Community, ids,
					(ok, response, gameObjects) => {
						// Local variables
						IList objects = null;
						
						if (response.Result)
							objects = response.Response ["objects"] as IList;
						
						// Load them all
						StartCoroutine (LoadObjectsCoroutine (ok ? objects : null, new InProgressObjects (""), 0, () => {
							// The final state follows the callback's ok flag, even if
							// response.Result disagrees.
							State = ok ? GameInfoState.Loaded : GameInfoState.LoadingRemoteListFailed;
							if (null != onDone)
								onDone (ok);
						}));
					});
			}
		}
	}

	
	/// <summary>
	/// Refreshs the local info.
	/// </summary>
	/// <param name="instance">Instance.</param>
	/// <param name="progressSteps">Progress steps.</param>
	private static void RefreshLocalInfo (GameInfoBehaviour instance, float progressSteps)
	{
		instance.DoRefreshLocalInfo (instance.ProgressRemote, progressSteps);
	}
	
	/// <summary>
	/// Refreshs the local info.
	/// </summary>
	/// <param name="inProgress">In progress instance.</param>
	/// <param name="progressSteps">Progress steps.</param>
	private void DoRefreshLocalInfo (InProgressObjects inProgress, float progressSteps)
	{
		// The step's share is split in two: half is removed before the request and half on the
		// reply. The remote progress cannot finish until this reply arrives, even when it fails.
		// With 50 per step, that is 25 and 25.
		float progressStep = progressSteps / 2;
		inProgress.RemoveAnonymous (progressStep);
		BackendMethods3.GetLocalInfo ((ok, message, localInfo) => {
			// Any failed step clears the flag for the whole remote refresh, and DoRefreshRemote is
			// the only place that sets it back.
			loadRemoteOk = loadRemoteOk && ok;
			if (ok)
				LocalInfo = localInfo;
			inProgress.RemoveAnonymous (progressStep);
		});
	}
	
	/// <summary>
	/// Loads the objects.
	/// </summary>
	/// <param name="objects">Objects.</param>
	/// <param name="inProgress">In progress instance</param>
	/// <param name="progressSteps">Progress reference thou variable.</param>
	private void LoadObjects (bool ok, IList objects, InProgressObjects inProgress, float progressSteps, System.Action onFinish = null)
	{
		// Once any step has failed, later object lists are dropped and loaded as empty, but their
		// progress is still consumed.
		loadRemoteOk = loadRemoteOk && ok;
		StartCoroutine (LoadObjectsCoroutine (loadRemoteOk ? objects : null, inProgress, progressSteps, onFinish));
	}
	
	/// <summary>
	/// Loads the objects.
	/// </summary>
	/// <param name="objects">Objects.</param>
	/// <param name="progressSteps">Number of steps to load by accesing to the global progress variable.</param>
	private IEnumerator LoadObjectsCoroutine (IList objects, InProgressObjects inProgress, float progressSteps, System.Action onFinish = null)
	{
		// Be patient
		yield return null;
		
		// All dummy ;)
		if (null == objects)
			objects = new List<object> ();
			
		// Enough with that
		lock (GameObjects) {
			// Progress steps
			float progressTotal = progressSteps;
			// Float division: 50 steps over 4 objects gives 12.5 each. An empty list gives
			// Infinity instead of throwing, the loop is skipped, and the whole 50 is removed as
			// the remainder below.
			float progressStep = progressTotal / objects.Count;
			
			// For all game objects
			foreach (object element in objects) {
				IDictionary gameObject = element as IDictionary;
				BackendGameObjectInfo info = new BackendGameObjectInfo (gameObject);
				GameObjects.AddGameObject (info);
				inProgress.RemoveAnonymous (progressStep);
				progressTotal -= progressStep;
				// One object per frame, so large lists are spread over many frames.
				yield return null;
			}
			
			// Any remaining?
			if (0 < progressTotal)
				inProgress.RemoveAnonymous (progressTotal);
		}
		
		// Execute it
		if (null != onFinish)
			onFinish ();
	}
	
	/// <summary>
	/// Refreshs the game local.
	/// </summary>
	/// <param name="instance">Instance.</param>
	/// <param name="progressSteps">Progress steps.</param>
	private static IEnumerator RefreshGameLocalCoroutine (GameInfoBehaviour instance, float progressSteps)
	{
		yield return null;
		
		// Data
		string gameObjectsTxt = TextAssetBundle.Instance.GetCachedText ("GameObjects");
		Dictionary<string, object> gameObjectsDic = MiniJSON.JsonDecode (gameObjectsTxt) as Dictionary<string,object>;
		// A null list is handled as empty by LoadObjectsCoroutine.
		IList gameObjectsList = SecureDictionaryAccesor.GetValue<IList> (gameObjectsDic, "objects");
		instance.LoadObjects (true,
			gameObjectsList,
			instance.ProgressLocal,
			progressSteps);
	}
	
	/// <summary>
	/// Refreshs the game local.
	/// </summary>
	public void RefreshGameLocal ()
	{
		// Wrong state
		if (GameInfoState.LoadedLocal < State)
			return;
		
		// Reached only from None, LoadingLocal or LoadedLocal, because of the guard above and the
		// enum order.
		State = GameInfoState.LoadingLocal;
		
		ProgressLocal.Reset ();
		// With 100 and one local action, that action receives the full 100.
		ProgressLocal.AddAnonymous (PROGRESS_MAX_REFRESH_LOCAL);
		
		// Actions progress
		float progressSteps = (float)PROGRESS_MAX_REFRESH_LOCAL / ACTIONS_REFRESH_LOCAL.Count;
		
		foreach (RefreshFromLocalPrototype action in ACTIONS_REFRESH_LOCAL)
			StartCoroutine (action (this, progressSteps));
	}
	
	/// <summary>
	/// Refreshs the game remote.
	/// </summary>
	public void RefreshGameRemote ()
	{
		// The progress is reset even when the remote load is only being deferred.
		ProgressRemote.Reset ();
		
		// From any other state the load is deferred; OnChangeProgressLocal starts it once local
		// progress drains.
		if (State == GameInfoState.LoadedLocal || State == GameInfoState.LoadedRemote || State == GameInfoState.Loaded || State == GameInfoState.LoadingRemoteFailed)
			DoRefreshRemote ();
		else if (!shouldLoadRemote) {
			shouldLoadRemote = true;
			loadRemoteOk = true;
		}
	}
	
	/// <summary>
	/// Refreshs the game remote.
	/// </summary>
	public void RefreshGameRemoteList (IEnumerable<int> exptectedIds, System.Action<bool> onDone = null)
	{
		// Only ids not already known are requested. Duplicates in the input are not removed.
		ICollection<int> ids = new LinkedList<int> ();
		foreach (int expectedId in exptectedIds)
			if (!GameObjects.ContainsInfo (expectedId))
				ids.Add (expectedId);
		
		RefreshGameObjectsFromList (ids, onDone);
	}
	
	/// <summary>
	/// Refreshs the game remote.
	/// </summary>
	private void DoRefreshRemote ()
	{
		// Clears any failure left over from an earlier refresh before the steps start.
		loadRemoteOk = true;
		ProgressRemote.Reset ();
		ProgressRemote.AddAnonymous (PROGRESS_MAX_REFRESH_REMOTE);
		
		// Actions progress
		float progressSteps = (float)PROGRESS_MAX_REFRESH_REMOTE / RemotedMethodsCount;
		
		// The actions start in list order but finish when their backend replies arrive, in any
		// order.
		foreach (RefreshFromRemotePrototype action in ACTIONS_REFRESH_REMOTE)
			action (this, progressSteps);
	}
	
	/// <summary>
	/// Does the load.
	/// </summary>
	public void DoLoad ()
	{
		// Local automatic goes first
		RefreshGameLocal ();
		
		// Remote might not go first
		RefreshGameRemote ();
	}
	
	/// <summary>
	/// Raises the change progress event.
	/// </summary>
	/// <param name="count">Count.</param>
	private void OnChangeProgressLocal (InProgressObjects inProgress, int count)
	{
		// A count of zero means the local load has drained; this is also where a deferred remote
		// load is started.
		if (0 == count) {
			State = GameInfoState.LoadedLocal;
			
			if (shouldLoadRemote)
				RefreshGameRemote ();
		}
	}
	
	/// <summary>
	/// Raises the change progress event.
	/// </summary>
	/// <param name="count">Count.</param>
	private void OnChangeProgressRemote (InProgressObjects inProgress, int count)
	{
		// Finished?
		if (1 == inProgress.Progress) {
			// Text asset bundles are refreshed only after every remote step has finished
			// successfully.
			if (loadRemoteOk) {
				State = GameInfoState.LoadedRemote;
				StartCoroutine (UpdateTextAssetBundles ());
			} else
				State = GameInfoState.LoadingRemoteFailed;
		}
	}
	
	/// <summary>
	/// Updates the cached text asset bundles.
	/// </summary>
	private IEnumerator UpdateTextAssetBundles ()
	{
		// Be patient
		yield return null;
		
		foreach (int id in GameObjects.GetIdsByType ("assetbundle")) {
			// Local variables
			BackendGameObjectInfo element = GameObjects [id];
			if (null == element)
				continue;
			string name = (string)element ["name"];
			string url = (string)element ["url"];
			// int.Parse throws if the version is not numeric text, which ends this coroutine for
			// the remaining entries.
			int version = int.Parse ((string)element ["version"]);
			
			// Start the update
			TextAssetBundle.Instance.UpdateCachedText (name, url, version);
			
			// Look for special asset bundles
			TextAssetBundleType assetBundleType;
			// Entries with a missing or unknown type are still updated; only language registration
			// is skipped.
			if (!SecureEnum.TryParse<TextAssetBundleType> (element ["type"] as string, out assetBundleType))
				continue;
				
			// What is it?
			if (TextAssetBundleType.language == assetBundleType)
				LanguageManager.instance.AddLanguage (name);
		}
		
		// Finish
		yield break;
	}
	
	#endregion
	
	#region Public methods, methods
	
	/// <summary>
	/// Gets the value.
	/// </summary>
	/// <returns>The value.</returns>
	/// <param name="progId">Game object identifier.</param>
	/// <param name="key">Key to extract.</param>
	public object GetValue (string progId, string key, object defaultValue = null)
	{
		return GetValue (GameObjects.GetId (progId), key, defaultValue);
	}
	
	/// <summary>
	/// Gets the value.
	/// </summary>
	/// <returns>The value.</returns>
	/// <param name="id">Game object identifier.</param>
	/// <param name="key">Key to extract.</param>
	public object GetValue (int id, string key, object defaultValue = null)
	{
		BackendGameObjectInfo gameObject = GameObjects [id];
		// An unknown object and a missing or null value both return defaultValue.
		object value = null != gameObject ? gameObject [key] : null;
		return null != value ? value : defaultValue;
	}
	
	#endregion
}
