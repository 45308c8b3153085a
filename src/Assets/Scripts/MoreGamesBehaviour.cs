/*
 * Fills a "more games" grid with backend entries each time the object is enabled, and destroys
 * them when it is disabled. OnEnable reads the store name and requests all games; on success
 * AddGame builds one item per game, skipping the running game itself. Each item is an
 * orientation-specific prefab under the grid, filled with labels, cached textures, a "Soon" badge
 * and a target URL. GameItem opens that URL when clicked.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using CyteTecGUI.Localization;
using CyteTec.Application;
using CyteTec.Localization;

/// <summary>
/// One entry in the grid: stores the URL to open and the game's creation time.
/// </summary>
public class GameItem : MonoBehaviour 
{
	private string url;
	private DateTime creationTime;
	
	
	public DateTime CreationTime {
		get { return this.creationTime; }
		set { this.creationTime = value; }
	}
	
	public string URL {
		get { return this.url; }
		set { this.url = value; }
	}  
	
	#region UnityMethod
	//====================================================================================
	void OnClick() {
		if (!string.IsNullOrEmpty(this.url)) {
			CyteTec.Application.Application.OpenURL(this.url, true);
		}
	}
	#endregion
}

public class MoreGamesBehaviour : MonoBehaviour
{
	private UIGrid grid;
	MultiLabel moregamesLbl;

	#region UnityMethod
	//====================================================================================
	void Awake() {
    }

	void Start() {
		this.grid = this.transform.GetComponentInChildren<UIGrid>();
	}
	
	void OnEnable() {
		// The store name selects which per-store redirect keys AddGame reads from each game.
		string store = ConfigAsset.Instance.GetValue<string>("Store");			
		BackendMethods3.GetAllGames(AlbeRixConfig.Community, (result, message) => {
            // A failed request adds nothing and leaves the grid empty.
            if (result)
            {
                List<object> data = new List<object>();
                data = (List<object>)message.Response["games"]; 
                foreach (object game in data)
                {
					AddGame(game, store);
                }
            }
		});
	}

	void OnDisable() {
		// Emptying the grid on disable lets the next OnEnable repopulate it without duplicate
		// items.
		this.Clear();
	}
	#endregion
	
	#region Private
	//====================================================================================
	private bool AddGame(object g, string store) {
		Dictionary<string, object> data = new Dictionary<string, object>();
		data = ((Dictionary<string, object>)g);
		
		string name = data["name"].ToString();
		bool isGameAdded = false;
		
		if (name != AlbeRixConfig.GameName) {
			string urlRedirecttag= "URLRedirect_" + store;
			string redirecttostore= "redirectURLStore_" + store;
			string description = data["description"].ToString();
			string image = data["imageURL"].ToString();
			string icon = data["iconURL"].ToString();
			string url = data[urlRedirecttag].ToString();
			// The store redirect is optional; when it is missing or empty, the plain redirect URL
			// is used instead.
			string urlstore = (data.ContainsKey(redirecttostore))? data[redirecttostore].ToString():string.Empty;
			
			DateTime creationDate = Convert.ToDateTime(data["creationTime"].ToString());
			
			GameObject gameitemsinstance = null;
			string gobjectname = "GameItem";
			string prefab = "MoreGames/"; 
			// Prefab path under Resources, e.g. "MoreGames/" followed by the "GameItem" name
			// adjusted for the current screen orientation.
			string key = prefab + AlbeRixConsts.GetObjectNameWithOrientation(gobjectname, PerpetuousObjectBehaviour.Instance.ConfigMenus.ScreenOrientation);
			gameitemsinstance = (GameObject)GameObject.Instantiate(Resources.Load(key));
			
			if (gameitemsinstance != null) {
				gameitemsinstance.transform.parent = this.grid.transform;
				gameitemsinstance.transform.localPosition = Vector3.zero;
				gameitemsinstance.transform.localRotation = Quaternion.identity;
				gameitemsinstance.transform.localScale = Vector3.one;

				// A creation time later than now marks the game as upcoming with the "Soon" badge.
				if(creationDate.CompareTo(DateTime.UtcNow) > 0) {
					gameitemsinstance.transform.FindChild("Soon").gameObject.SetActive(true);
				}
					
					
				UILabel[] labels = gameitemsinstance.GetComponentsInChildren<UILabel>();
				foreach (UILabel label in labels) {
					string stringtolocalize = null;
					// Description is localized, Name is shown as-is, and any other label is
					// cleared. A UILocalize component may reformat the text; when it returns null,
					// the unformatted string is used.
					if (label.gameObject.name == "Description") {
						stringtolocalize = CyteTec.Localization.Localization.Localize(description);
					} else if (label.gameObject.name == "Name") {
						stringtolocalize = name;
					} else {
						stringtolocalize = String.Empty;
					}
					
					CyteTecGUI.Localization.UILocalize uilocalize = label.gameObject.GetComponent<CyteTecGUI.Localization.UILocalize>();
					string s = null;
					if (uilocalize != null) {
						s = uilocalize.LocalizeText(stringtolocalize);
					}
					
					if (s == null) {
						s = stringtolocalize;
					}
						
					label.text = s;
				}
				
				if(creationDate.CompareTo(DateTime.UtcNow) > 0) {
					gameitemsinstance.transform.FindChild("Soon").gameObject.SetActive(true);
				}	 
			
				// Image and Icon textures load through the URL cache; their callbacks do nothing
				// extra.
				UITexture[] tex = gameitemsinstance.GetComponentsInChildren<UITexture>();
				foreach(UITexture t in tex) {
					if (t.gameObject.name=="Image") {
						t.gameObject.GetComponent<Texture2DCached>().CacheUrl(image, (texture) => {
						});
					} else if( t.gameObject.name=="Icon"){
						t.gameObject.GetComponent<Texture2DCached>().CacheUrl(icon, (texture) => {
						});
					}
				}
						
				gameitemsinstance.GetComponent<GameItem>().URL = string.IsNullOrEmpty(urlstore)?url:urlstore;
				gameitemsinstance.GetComponent<GameItem>().CreationTime = creationDate;
				
				isGameAdded = true;
				// Asks the grid to lay out its children again now that an item was added.
				this.grid.repositionNow = true;
			}
				
		}
		
		return isGameAdded;
	}
	
	/// <summary>
	/// Destroys every grid child.
	/// </summary>
	private void Clear() {
		foreach (Transform t in this.grid.transform) {
			GameObject.Destroy(t.gameObject);
		}
	}
	#endregion
}
