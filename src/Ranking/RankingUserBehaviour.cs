/*
 * Builds and fills one row of the ranking list. A static factory instantiates the row prefab for
 * the current screen orientation and stores the id, position, points and an optional completion
 * callback. If only an id was given, Start first fetches the user's data through LoadInfo3; if a
 * UserInfo was supplied, it waits one frame instead. LoadInfo then fills the labels and starts two
 * texture downloads. A stack of placeholder entries counts the outstanding work, and onLoadFinish
 * receives the user id once the avatar, flag and label steps have all finished.
 */
using UnityEngine;
using System.Collections;
using CyteTec;
using ifid;
using IFacebook;
using CyteTec.Localization;
using System;
using System.Collections.Generic;

public class RankingUserBehaviour: MonoBehaviour {
	#region private variables
	private UITexture textureIcon;
	#endregion
	
	#region public properties

	/// <summary>
	/// id del usuario
	/// </summary>
	public int UserId{get;private set;}
	
	/// <summary>
	/// Posición en el rancking
	/// </summary>
	public int Position{get;private set;}
		
	public int Points{get;private set;}
	
	public UserInfo userInfo{get;private set;}
	
	/// <summary>
	/// True for rows made from a bare id; the UserInfo overload clears it because the data is
	/// already present, and this value picks Start's branch.
	/// </summary>
	private bool needsLoadUserInfo = true;
	public bool NeedsLoadUserInfo{
		get{
			return needsLoadUserInfo;
		}
		private set{
			needsLoadUserInfo = value;
		}
	}
	
	/// <summary>
	/// Receives UserId when the pending count in processControl drops to zero; may be null.
	/// </summary>
	private Action<int> onLoadFinish;
	
	//control multihilo de la carga de la información
	private Stack<object> processControl;
	#endregion
	#region public methods
	/// <summary>
	/// Loads the prefab named for the current screen orientation under Ranking/, so both overloads
	/// need PerpetuousObjectBehaviour.Instance to be ready; userInfo stays the empty object made in
	/// Awake until Start fills it.
	/// </summary>
	public static GameObject NewInstance(int userId, int position, int points, Action<int> onLoadFinish = null)
	{
		string objectName = "RankingEntity";
		string path = "Ranking/";
		string finalPath = path + AlbeRixConsts.GetObjectNameWithOrientation(objectName, PerpetuousObjectBehaviour.Instance.ConfigMenus.ScreenOrientation);
		GameObject result = (GameObject) GameObject.Instantiate(Resources.Load(finalPath));
		RankingUserBehaviour rankingUser = result.GetComponent<RankingUserBehaviour>();
		rankingUser.UserId = userId;
		rankingUser.Position = position;
		rankingUser.Points = points;
		rankingUser.onLoadFinish = onLoadFinish;
		
		return result;
	}
	
	/// <summary>
	/// For an active prefab, Awake runs inside Instantiate, so the userInfo assigned here replaces
	/// the empty one Awake creates.
	/// </summary>
	public static GameObject NewInstance(UserInfo user, int position, int points, Action<int> onLoadFinish = null)
	{
		string objectName = "RankingEntity";
		string path = "Ranking/";
		string finalPath = path + AlbeRixConsts.GetObjectNameWithOrientation(objectName, PerpetuousObjectBehaviour.Instance.ConfigMenus.ScreenOrientation);
		GameObject result = (GameObject) GameObject.Instantiate(Resources.Load(finalPath));
		RankingUserBehaviour rankingUser = result.GetComponent<RankingUserBehaviour>();
		rankingUser.userInfo = user;
		rankingUser.NeedsLoadUserInfo = false;
		rankingUser.UserId = user.userId;
		rankingUser.Points = points;
		rankingUser.Position = position;
		rankingUser.onLoadFinish = onLoadFinish;
		
		return result;
	}
	#endregion
	#region private methods
	void Awake()
	{
		userInfo	= new UserInfo();
		processControl	= new Stack<object>();

		textureIcon = transform.FindChild("Avatar/Icon").GetComponent<UITexture>();
		
	}

	void ShowInfo()
	{
		// Skips the request when the stored user's id is -1.
		if (userInfo.userId != -1) {
			userInfo.LoadInfo3(UserId, PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(AlbeRixConfig.ProgIdPoints), AlbeRixConfig.GameName, AlbeRixConfig.ProgIdPoints,
			                   "achievement", BackendRankingPeriodType.global, delegate(bool ok) {
				if (ok) {
					PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("./FriendProfile");
					FriendProfileBehaviour.Instance.Show(userInfo);
				} else {
					MessagePopupPredefined.ShowNeedConnection();
				}
          	});
		}
	}
	void Start()
	{
		// Positions of zero or below show as "?": Position 0 gives "?", Position 7 gives "7".
		transform.FindChild("Position/Label").GetComponent<UILabel>().text = Position > 0 ? Position.ToString() : "?" ;
		if (needsLoadUserInfo)
		{
			userInfo.LoadInfo3(UserId,PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(AlbeRixConfig.ProgIdPoints),AlbeRixConfig.GameName,AlbeRixConfig.ProgIdPoints,
			                   "achievement",BackendRankingPeriodType.global,delegate(bool result) {
				if (result)
				{
					LoadInfo();
				}
				else
				{
					Debug.LogError(Backend.instance.lastError);
					// No entries have been pushed on this path, so this pops the current count
					// (normally zero) and still reaches the zero check that fires onLoadFinish,
					// which lets the list stop waiting for this row.
					ProcessControlRemove(processControl.Count);
				}
			});
		}
		else
		{
			// Rows built from a UserInfo defer LoadInfo to the end of the frame instead of running
			// it during Start.
			StartCoroutine(LoadAfterEndOfFrame(delegate {
				LoadInfo();
			}));
		}
	}

	IEnumerator LoadAfterEndOfFrame(Action onDone = null)
	{
		yield return new WaitForEndOfFrame();
		if (onDone != null)
			onDone();
	}

	void LoadInfo()
	{
		// Three pending steps: the avatar download, the flag download and the label block at the
		// end. Each pops one, and the last pop fires onLoadFinish.
		ProcessControlAdd(3);
		Texture2DCached.NewInstance().CacheUrl((string)userInfo.GetValue("avatar"), delegate(Texture avatarTexture) {
			if (avatarTexture != null && textureIcon != null) {
				// Passes half the source height as both an offset and a size, so the clipped
				// texture is half as tall as the download.
				Texture2D resize = Texture2DCached.ClipTexture((Texture2D) avatarTexture, 0, (int)(avatarTexture.height*0.5f), avatarTexture.width, (int)(avatarTexture.height*0.5f));
				Vector3 integralScale = textureIcon.transform.localScale;
				// Only shrinks, never enlarges, and keeps the aspect ratio by taking the smaller
				// factor: with a local scale of 100x100 and a 200x64 clip, X gives 0.5 and Y gives
				// 1, so 0.5 wins and the icon becomes 100x32.
				float scaleXApplied = resize.width > integralScale.x ? integralScale.x/resize.width : 1f; 
				float scaleYApplied = resize.height > integralScale.y ? integralScale.y/resize.height : 1f;
				float scaleApplied = Math.Min(scaleXApplied, scaleYApplied);
				textureIcon.mainTexture = resize;
				textureIcon.transform.localScale = new Vector2(resize.width * scaleApplied, resize.height * scaleApplied);
			}
			ProcessControlRemove(1);
		});
		// Unity's equality treats a destroyed component as null, so the flag and labels are
		// skipped if the row was destroyed before the data arrived.
		if (this != null) {
			string urlImageFlag = FenroRel.GetFlagUrl((string)userInfo.GetValue("country"));
			Transform flag = transform.FindChild("Avatar/Bandera");
			Texture2DCached.NewInstance().CacheUrl(urlImageFlag, delegate(Texture texture) {
				if (texture != null && this != null) {
					flag.GetComponent<UITexture>().mainTexture = texture;
				}
				ProcessControlRemove(1);
			});
			Dictionary<string, object> pointsInfo = (Dictionary<string, object>)userInfo.GetValue(PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(AlbeRixConfig.ProgIdPoints).ToString());
			// This amount from the loaded data drives the level label, while the points label
			// below shows the Points value passed to the factory.
			int points	= (int) pointsInfo["amount"];
			transform.FindChild("Nick").GetComponent<UILabel>().text						= userInfo.GetValue("username").ToString();
			string puntos															= Localization.Localize("PUNTOS");
			transform.FindChild("Points").GetComponent<UILabel>().text 			= Points.ToString("N0",Localization.instance.CurrentCultureInfo) + " "+puntos;
			transform.FindChild("Position/Label").GetComponent<UILabel>().text 	= Position > 0 ? Position.ToString() : "?";
			Dictionary<string, object> count	= (Dictionary<string, object>)userInfo.GetValue("count");
			transform.FindChild("Avatar/Level/Label").GetComponent<UILabel>().text		= ((int)FenroRel.GetLevel(points)).ToString();
			transform.FindChild("Achivements/Label").GetComponent<UILabel>().text	= count["achievement"].ToString();
			// Online or offline comes from whether the user is in the current SFS room, not from
			// the loaded data.
			SetStatus(PerpetuousObjectBehaviour.Instance.GetComponent<SFS>().IfUserInCurrentRoom(userInfo.userId));
			//finished
			ProcessControlRemove();
		}
	}

	#region multihilo
	private void ProcessControlAdd(int processes = 1)
	{
		lock(processControl)
		{
			for (int i=0; i<processes; i++)
			{
				processControl.Push(null);
			}
		}
	}
	/// <summary>
	/// Pops the given number of entries; Pop on an empty stack throws, so removals must not
	/// outnumber additions.
	/// </summary>
	private void ProcessControlRemove(int processes = 1)
	{
		lock (processControl)
		{
			for (int i=0; i<processes; i++)
			{
				processControl.Pop();
			}
			//avisar si no queda ningún proceso pendiente
			if (processControl.Count <= 0 && onLoadFinish != null)
				onLoadFinish(UserId);
		}
	}
	#endregion
	
	/// <summary>
	/// Exactly one of the two status children is left active.
	/// </summary>
	private void SetStatus(bool connected) 
	{
		transform.FindChild("Status/Online").gameObject.SetActive(connected);
		transform.FindChild("Status/Offline").gameObject.SetActive(!connected);
	}
	#endregion
}
