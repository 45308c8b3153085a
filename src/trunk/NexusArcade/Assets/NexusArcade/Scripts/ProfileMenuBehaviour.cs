/*
 * Fills the profile screen each time it is enabled with the account's name, credits, level,
 * avatar, country flag and unlocked achievement count. It also builds the flag picker once.
 * Buttons send messages to the GoTo methods and to the flag handlers. Picking a flag saves the
 * country locally, shows the new flag and sends the country to the backend; when that succeeds,
 * the flag is reloaded and the culture for that country is loaded. showFlagsPanel links the flag
 * picker builder to showFlagsMenu, so the picker stays shut when there are no flag objects.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using CyteTec;
using CyteTec.Localization;

public class ProfileMenuBehaviour : MonoBehaviour
{
	/// <summary>
	/// The avatar texture is scaled to fit inside this width and height while keeping its aspect
	/// ratio.
	/// </summary>
	public float avatarMaxWidth;
	public float avatarMaxHeight;
	/// <summary>
	/// Set to true on each enable and to false when the game has no flag objects. showFlagsMenu
	/// opens the picker only while it is true.
	/// </summary>
	bool showFlagsPanel;
	
	GameObject avatarImg;
	GameObject coins;
	GameObject username;
	GameObject levelLabel;
	GameObject flag;
	GameObject numLogros;
	GameObject flagRoot;
	
	void Awake()
	{
		avatarImg = transform.FindChild("Inner/Profile/Avatar/Texture").gameObject;
		coins = transform.FindChild("Inner/Coins/Label").gameObject;
		username = transform.FindChild("Inner/Profile/Name/Label").gameObject;
		levelLabel = transform.FindChild("Inner/Profile/Level/Label").gameObject;
		flag = transform.FindChild("Inner/Profile/Bandera/Texture").gameObject;
		numLogros = transform.FindChild("Inner/Achievements/lblNumLogros").gameObject;
		flagRoot = transform.FindChild("Inner/BanderaRoot").gameObject;
		
		// With fewer than two languages there is nothing to choose, so the language button is
		// hidden.
		if(LanguageManager.instance.Languages.Count<2)
		{
			transform.FindChild("Inner/buttonLanguage").gameObject.SetActive(false);
		}
	}
	
	void OnEnable() 
	{
		// This must be set before UpdateData, because UpdateData may clear it. The final call with
		// a null sender then closes the picker.
		showFlagsPanel = true;
		UpdateData();
		showFlagsMenu(null);
	}
	
	void OnCredits(string progId, object before, object after)
	{
		// The label is updated only when the new value casts to an int; any other value leaves it
		// unchanged.
		int? credits = SecureCasting.Cast(after, (int?) null);
		
		if(credits.HasValue)
		{
			SetCredits(credits.Value);
		}
	}
		
		
	void UpdateData()
	{
		username.GetComponent<UILabel>().text = PerpetuousObjectBehaviour.Instance.Account.GetValue("username") as string;
		
		int credits = PerpetuousObjectBehaviour.Instance.Account.GetUserObjectAmount(PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId("credits"));
		SetCredits(credits);
		
		float levelf = FenroRel.GetLevel(PerpetuousObjectBehaviour.Instance.Account.Points);
		// The cast truncates the level, so 3.9 is shown as 3.
		SetLevel((int)levelf);
		
		string avatar = PerpetuousObjectBehaviour.Instance.Account.GetValue("avatar") as string;
		SetAvatar(avatar);
		
		string flagName = PerpetuousObjectBehaviour.Instance.Account.GetValue("country") as string;
		string flagUrl = FenroRel.GetFlagUrl(flagName);
		
		flag.GetComponent<Texture2DCached>().CacheUrl(flagUrl, (Texture texture) => {
			
			// Unity treats a destroyed component as equal to null, so the texture is skipped if
			// the menu was destroyed before the download finished.
			if(texture!=null && this!=null)
			{
				flag.GetComponent<UITexture>().mainTexture = texture;
			}
			
		});
		
		
		int numLogrosId = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId("achievement");
		int unlockedNum = PerpetuousObjectBehaviour.Instance.Account.GetUserObjectAmount(numLogrosId);
		// An empty format string gives the general numeric format, so 7 is shown as "7".
		numLogros.GetComponent<UILabel>().text = unlockedNum.ToString(String.Empty);
		
		UpdatedFlagsPanel();
	}
	
	void SetLevel(int level)
	{
		levelLabel.GetComponent<UILabel>().text = level.ToString();
	}
	
	void GoToRanking()
	{
		PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("./RankingMenu");
	}
	
	void GoToAchievements()
	{
		PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("./AchievementsMenu");
	}
	
	public void GoToCoinsShop()
	{
		PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("ShopCoinsMenu");
	}
	
	
	void SetAvatar(string URLavatar)
	{
		// The texture is assigned first and then read back, so the scaling uses whatever texture
		// the UITexture now holds.
		avatarImg.GetComponent<Texture2DCached>().CacheUrl(URLavatar, (Texture texture) => {
					
			avatarImg.GetComponent<UITexture>().mainTexture = texture;
			Texture texture2D = avatarImg.GetComponent<UITexture>().mainTexture;
			
			if(texture2D!=null)
			{
				float newScaleMaxWidth = avatarMaxWidth/texture2D.width;
				float newScaleMaxHeight = avatarMaxHeight/texture2D.height;
			
				// The smaller ratio makes both sides fit. For a 200x100 box and a 400x100 texture,
				// the ratios are 0.5 and 1.0, so 0.5 is used and the size becomes 200x50.
				float minNewScale = Math.Min(newScaleMaxWidth, newScaleMaxHeight);	
			
				avatarImg.transform.localScale = new Vector2(texture2D.width*minNewScale, texture2D.height*minNewScale);
			}
			
		});
	}

	void SetCredits(int credits)
	{
		// The credits are formatted by ToStringInt, followed by a space and a fixed symbol
		// character.
		coins.GetComponent<UILabel>().text = string.Format("{0} {1}", AlbeRixConsts.ToStringInt(credits), '\u2260');
	}
	
	void LinkUser2Fb()
	{
		PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("MenuCreateAccount");
	}
	
	void UpdatedFlagsPanel()
	{
		Transform gridTransform = flagRoot.transform.FindChild("BanderaPanel/BanderaGrid");
		
		// The buttons are built only while the grid is empty, so later enables do not add
		// duplicates.
		if(gridTransform.transform.childCount==0)
		{
			
			List<int> flagObjects = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetIdsByType("flag") as List<int>;
			
			showFlagsPanel = flagObjects.Count>0;
			
			int i = 1;
			foreach (int flagObj in flagObjects)
			{
				GameObject flagButton = Instantiate(Resources.Load("FlagSelection/FlagButton")) as GameObject;
				// Buttons are named Bandera1, Bandera2 and so on, in the order GetIdsByType
				// returns the ids.
				flagButton.name="Bandera"+i;
				flagButton.transform.parent = gridTransform.transform;
				flagButton.GetComponent<UIButtonMessage>().target = this.gameObject;
				
				BackendGameObjectInfo flagObject = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[flagObj];
				Dictionary<string, object> flagInfo = flagObject["info"] as Dictionary<string, object>;
				
				string url = flagObject["url"] as string;
				string flagCountry = flagObject["country"] as string;
				
				// The country stored here is what UpdatedFlagAvatar reads from the clicked button.
				flagButton.GetComponent<SerializableDictionary>().dictionaryConfig.Add(new SerializableDictionary.KeyValuePair("country", flagCountry) );
				flagButton.GetComponent<UIDragPanelContents>().draggablePanel = flagRoot.transform.FindChild("BanderaPanel").GetComponent<UIDraggablePanel>();
				
				Transform flagTexture = flagButton.transform.FindChild("Texture");
				
				flagTexture.GetComponent<Texture2DCached>().CacheUrl(url, (Texture texture) => {
							
					flagTexture.GetComponent<UITexture>().mainTexture = texture;
					
					});
				// Reparenting keeps the world transform, so the local position and scale are reset
				// once the button is in the grid.
				flagTexture.transform.localPosition = Vector3.zero;
			
				flagButton.transform.localScale = Vector3.one;
				flagButton.transform.localPosition = Vector3.one;
				++i;
			}

			// Once all buttons are added, the background is told to reposition so it fits them.
			flagRoot.transform.FindChild("Background").GetComponent<UIGameObjectStrech>().repositionNow = true;			
		}
	}
	void HideFlagsMenu()
	{
		showFlagsMenu(null);
	}
	
	/// <summary>
	/// A null sender always closes the picker. A button sender opens it only if its dictionary maps
	/// "showFlagsMenu" to "true" and there are flags to show; any other sender closes it.
	/// </summary>
	void showFlagsMenu(System.Object sender)
	{
		if(sender==null)
		{
			flagRoot.SetActive(false);
		}
		else
		{
			GameObject senderObj = sender as GameObject;
		
			SerializableDictionary serDic = senderObj.GetComponent<SerializableDictionary>();
			string showFlagsMenu = serDic.Dictionary.ContainsKey("showFlagsMenu")? serDic.Dictionary["showFlagsMenu"] : null;
			flagRoot.SetActive("true".Equals(showFlagsMenu) && showFlagsPanel?true:false);
		}
	}
	
	/// <summary>
	/// Handles a click on a flag button. Nothing changes when the button has no country or the
	/// country is the current one, but the picker is closed either way.
	/// </summary>
	void UpdatedFlagAvatar(System.Object sender)
	{
		GameObject senderObj = sender as GameObject;
		
		SerializableDictionary serDic = senderObj.GetComponent<SerializableDictionary>();
		string countryOld = PerpetuousObjectBehaviour.Instance.Account.GetValue("country") as string;
		string countryNew = serDic.Dictionary.ContainsKey("country")? serDic.Dictionary["country"] : null;
		
		if(countryNew!=null && countryNew!=countryOld)
		{
			PerpetuousObjectBehaviour.Instance.Account.SetValue("country", countryNew);
			// The game object key is "flag" followed by the country, so "es" looks up "flages".
			BackendGameObjectInfo go = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[string.Format("flag{0}", countryNew)];
			string url = go["url"] as string;
			flag.GetComponent<Texture2DCached>().CacheUrl(url, (Texture texture) => {
				flag.GetComponent<UITexture>().mainTexture = texture;
			}); 
			
			// The backend stores the country under the key "pais".
			BackendUserInfoData data = new BackendUserInfoData("pais", countryNew, BackendUserInfoData.UserInfoType.STRING);
			
			BackendMethods.SetUserInfo(PerpetuousObjectBehaviour.Instance.Account.UserId.ToString(), data, (bool ok, BackendResponse result) =>
				{
					if(ok)
					{
						PerpetuousObjectBehaviour.Instance.Account.SetValue("country", countryNew);					
						string flagName = PerpetuousObjectBehaviour.Instance.Account.GetValue("country") as string;	
						string flagUrl = FenroRel.GetFlagUrl(flagName);
		
						flag.GetComponent<Texture2DCached>().CacheUrl(flagUrl, (Texture texture) => {
							
						if(texture!=null)
						{
							flag.GetComponent<UITexture>().mainTexture = texture;
						}
						
						});
						// The culture is reloaded only after the backend accepts the new country.
						Localization.instance.LoadCulture(null, countryNew);
					}
			});
		}
		
		showFlagsMenu(null);
	}
	
	public void GoToLanguageSelection()
	{
		PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("LanguageSelectionMenu");
	}
}
