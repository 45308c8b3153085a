/*
 * A single persistent Unity component that shows another player's profile panel. It finds its
 * child objects by path once in Awake, then fills labels and textures from a loaded UserInfo.
 * Show(int, User) reopens the panel as it is for the same user; for a new user it shows a progress
 * HUD and loads the data asynchronously, then either renders it through Show(UserInfo) or forgets
 * the id and opens an error popup. Show(UserInfo) writes the text fields and starts image
 * downloads whose callbacks finish later. ShowMoreInfo passes the remembered user and button
 * position to a separate panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Localization = CyteTec.Localization.Localization;

public class FriendProfileBehaviour : MonoBehaviour{


	/// <summary>
	/// Bounding box for the avatar; the texture callback scales the avatar to fit inside it while
	/// keeping its aspect ratio.
	/// </summary>
	public float maxImagenWidth;
	public float maxImagenHeight;

	// callbacks
	public delegate void onFriendRemoved (int id);
	public onFriendRemoved OnFriendRemoved;

    public static FriendProfileBehaviour Instance { get { return instance; } }


	/// <summary>
	/// Each entry is an id and a child path. Awake skips paths that are not found, but the Show
	/// methods index idToGameObject directly, so every id used there needs a path that exists.
	/// </summary>
	private static readonly string[][] ID_TO_GOPATH = new string[][] {
		// THE STRING MUST MATCH THE PATH FROM THE ROOT GAMEOBJECT (*INCLUDING* THE ROOT GAMEOBJECT NAME)
		new string[]{"root", 		    "FriendProfileRoot"},
		new string[]{"levelLabel",		"FriendProfileRoot/Profile/Level/Label"},
		new string[]{"rankingLabel",	"FriendProfileRoot/Ranking/Pos"},
		new string[]{"achievementsLabel","FriendProfileRoot/Achievements/Logros"},
		new string[]{"coinsLabel",		"FriendProfileRoot/Coins/Label"},
		new string[]{"nameLabel",		"FriendProfileRoot/Name/Label"},
        new string[]{"avatarTexture",	"FriendProfileRoot/Profile/Avatar/Texture"},
        new string[]{"flagTexture",		"FriendProfileRoot/Profile/Bandera/Texture"}
	};

	private Dictionary<string, GameObject> idToGameObject;

    private int profileUserId;
    private string profileUserName;

    private Sfs2X.Entities.User sfsUser;


    private static FriendProfileBehaviour instance;

	private MoreInfoBehaviour moreInfo;
	private Vector3 moreInfoPos;

    private void Awake() {
        // A second copy destroys itself before any setup, so the first copy stays as Instance.
        if( instance != null && instance != this ) {
            Destroy(gameObject);
            return;
        }

		idToGameObject = new Dictionary<string, GameObject>();

		moreInfo = transform.FindChild("FriendProfileRoot/MoreInfoPanel").GetComponent<MoreInfoBehaviour>();
		// Captured once here and passed on each time ShowMoreInfo opens the panel.
		moreInfoPos = this.transform.FindChild("FriendProfileRoot/ButtonMoreOptions").localPosition;

		foreach (string[] pairIdToPath in ID_TO_GOPATH) {
			// set elements with the gameobject path
			string id		= pairIdToPath[0];
			string GOPath	= pairIdToPath[1];
			Transform trans = transform.FindChild(GOPath);
			if (trans != null) {
				idToGameObject[id]	= trans.gameObject;
			}
		}

        // DontDestroyOnLoad keeps the panel and its cached lookups alive across scene loads.
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void Show(int userId, Sfs2X.Entities.User user = null) {
        // profileUserId starts at 0. Asking again for the loaded user only reactivates the root,
        // without reloading or sending the visit event.
        if (profileUserId == userId) {
            Show();
        } else {
            
            PerpetuousObjectBehaviour.Instance.NotifyEvent("visitprofile", new BackendExtraData(null, new object[] { userId }, null));

            profileUserId = userId;

            sfsUser = user;

            bool cancelled = false;

			ICollection<InProgressObjects> inProgresses = new LinkedList<InProgressObjects>();
			inProgresses.Add(new InProgressObjects("Friends"));
			PerpetuousObjectBehaviour.Instance.progressHUD.Show(inProgresses);	


			UserInfo friendInfo = new UserInfo();

			GameInfoBehaviour gi = PerpetuousObjectBehaviour.Instance.GameInfo;
            // The HUD opened above is hidden in both branches of this callback. On success,
            // Show(friendInfo) also sends the visit event.
            friendInfo.LoadInfo3(userId, gi.GameObjects.GetId(AlbeRixConfig.ProgIdPoints), AlbeRixConfig.GameName, AlbeRixConfig.ProgIdPoints, "achievement", BackendRankingPeriodType.global, (userInfoLoadOk) => {

				if(userInfoLoadOk) {
					if(!cancelled) {
						Show(friendInfo);
						PerpetuousObjectBehaviour.Instance.progressHUD.Hide();
					}
				}
				else {
					// Clearing the id makes the next request for this user load again instead of
					// reopening a panel that was never filled.
					profileUserId = 0;
					GameObject popup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
                    popup.GetComponent<MessagePopupBehaviour>().
                        Show("fail", Backend.instance.lastError, null, 
					     null, null, null, null, true, false);
					PerpetuousObjectBehaviour.Instance.progressHUD.Hide();
				}

            });

        }
    }

    public void Show(UserInfo userInfo) {

		PerpetuousObjectBehaviour.Instance.NotifyEvent("visitprofile", new BackendExtraData(null, new object[] { userInfo.userId }, null));

        GameInfoBehaviour gi = PerpetuousObjectBehaviour.Instance.GameInfo;

        profileUserId = userInfo.userId;
		string pName = userInfo.GetValue("username").ToString();
        profileUserName = pName;
        // This entry is keyed by the points object's id. It holds "amount" and can hold a "global"
        // sub-dictionary with "position".
        Dictionary<string, object> pointsInfo = (Dictionary<string, object>)userInfo.GetValue(gi.GameObjects.GetId(AlbeRixConfig.ProgIdPoints).ToString());

        Dictionary<string, object> pointsGlobal = pointsInfo.ContainsKey(BackendRankingPeriodType.global.ToString()) ? (Dictionary<string, object>)pointsInfo[BackendRankingPeriodType.global.ToString()] : null;

        Dictionary<string, object> count = (Dictionary<string, object>)userInfo.GetValue("count");
        string avatarURL = userInfo.GetValue("avatar").ToString();

		string ranking = pointsGlobal != null && pointsGlobal.ContainsKey("position") ? pointsGlobal["position"].ToString() : null;
		// Points default to 0 when "amount" is absent, so the level below is then GetLevel(0).
		int points = pointsInfo.ContainsKey("amount") ? System.Convert.ToInt32(pointsInfo["amount"]) : 0;
        string logros = (count.ContainsKey("achievement")) ? count["achievement"].ToString() : (null);
		int coinsCount = (int)userInfo.GetValue("credits");
		string flagUrl = FenroRel.GetFlagUrl(userInfo.GetValue("country").ToString());
        int nivel = (int)FenroRel.GetLevel(points);
        var str = new StringBuilder();
        // "N0" groups thousands with no decimals in the current culture, e.g. 12345 gives "12,345"
        // in en-US. A space and the currency sign follow it.
        str.Append(coinsCount.ToString("N0",Localization.instance.CurrentCultureInfo));
        str.Append(" ").Append("≠");


        idToGameObject["nameLabel"].GetComponent<UILabel>().text = pName;
        SetLevel(nivel);
        idToGameObject["coinsLabel"].GetComponent<UILabel>().text = str.ToString() ;
        idToGameObject["achievementsLabel"].GetComponent<UILabel>().text = logros;
		// A missing or negative position shows "?", e.g. "-1" gives "?" and "17" stays "17".
		idToGameObject["rankingLabel"].GetComponent<UILabel>().text = ranking == null || int.Parse(ranking) < 0 ? "?" : ranking;



		idToGameObject["avatarTexture"].GetComponent<Texture2DCached>().CacheUrl(avatarURL, new Action<Texture>((texture) => {

            idToGameObject["avatarTexture"].GetComponent<UITexture>().mainTexture = texture;

			/**SCALE TO FIT WITHOUT DISTORTING THE IMAGEN**/
			Texture tempTexture = idToGameObject["avatarTexture"].GetComponent<UITexture>().mainTexture;

			if(tempTexture!=null)
				{
				// Example with a 100x100 bound and a 200x50 texture: scaleWidth 0.5, scaleHeight
				// 2, minimum 0.5. The scale becomes 100x25, so the wider side fills the box and
				// the aspect ratio is kept.
				float scaleWidth   = maxImagenWidth/tempTexture.width;
				float scaleHeight  = maxImagenHeight/tempTexture.height;
				float scaleMinimo = System.Math.Min(scaleWidth, scaleHeight);

				idToGameObject["avatarTexture"].transform.localScale = new Vector2(tempTexture.width*scaleMinimo, tempTexture.height * scaleMinimo);
				}

        }));

		idToGameObject["flagTexture"].GetComponent<Texture2DCached>().CacheUrl(flagUrl, new Action<Texture>((texture) => {
            // Unity reports a destroyed component as null, so this guards against the panel being
            // destroyed before the download finishes.
            if (texture != null && this != null) {
                idToGameObject["flagTexture"].GetComponent<UITexture>().mainTexture = texture;
            }

        }));

        Show();
    }

    private void Show() {
        idToGameObject["root"].SetActive(true);
    }

    private void Hide() {
        idToGameObject["root"].SetActive(false);
    }


    private void SetLevel(int level) {
        // Localizes the "Nivel" key with the level as a whole-number argument.
        idToGameObject["levelLabel"].GetComponent<UILabel>().text = Localization.LocalizeMod("Nivel",1, new string[]{level.ToString("0")});
    }

	private void Quit(){

		// Deactivates the same root as Hide, looked up again by path rather than through the
		// cached table.
		gameObject.transform.FindChild("FriendProfileRoot").gameObject.SetActive(false);
	}

	public void ShowMoreInfo(){
		// Friendship is checked at click time, so it reflects the account state when the panel
		// opens.
		bool isFriend = PerpetuousObjectBehaviour.Instance.Account.IsFriend(profileUserId);
		moreInfo.Show(sfsUser, profileUserId, profileUserName, moreInfoPos, isFriend);
	}
    
    private void GoToRanking() {
        PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("./RankingMenu");
    }

    private void GoToAchievements() {
        PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("./AchievementsMenu");
    }
}
