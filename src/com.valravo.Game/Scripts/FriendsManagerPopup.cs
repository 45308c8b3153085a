/*
 * Runs the friends popup: on Start it asks the account for friend ids, clears the grid and adds
 * one FriendStatusItem row for each friend whose info loads. Rows arrive in the order their info
 * requests finish, and each new row triggers a grid reposition after a short delay. The same popup
 * sends app recommendations by Facebook invite or by email, checks email addresses with a pattern,
 * and shows a message chosen by the backend's status code.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using NvIFacebook;
using CyteTec.Localization;

public class FriendsManagerPopup : MonoBehaviour {
	
	//UI
	public GameObject mPopup;
	public UITablePositioned mGrid;
	public UIDraggablePanel mDraggablePanel;
	public UIInput mMailInput;
	public UILabel mConditionLabel;
	public UILabel mMailInputLabel;

	public BuddiesBehaviour mBuddiesComponent;
	
	void Awake(){
		if(mPopup == null){
			mPopup = transform.FindChild("Popup").gameObject;
		}
		if(mGrid == null){
			mGrid = transform.FindChild("Popup/FriendsClippedPanel/FriendsGrid").GetComponent<UITablePositioned>();
		}
		if(mDraggablePanel == null){
			mDraggablePanel = transform.FindChild("Popup/FriendsClippedPanel").GetComponent<UIDraggablePanel>();
		}
		if(mMailInput == null){
			mMailInput = transform.FindChild("Popup/FrontPanel/MailInput").GetComponent<UIInput>();
		}
		if(mMailInputLabel == null){
			mMailInputLabel = transform.FindChild("Popup/FrontPanel/MailInput/InputLabel").GetComponent<UILabel>();
		}
		if(mConditionLabel == null){
			mConditionLabel = transform.FindChild("Popup/FrontPanel/ConditionLabel").GetComponent<UILabel>();
		}
		if (mBuddiesComponent == null) {
			var chatController = PerpetuousObjectBehaviour.Instance.ChatController;
			if (chatController != null) {
				// The buddies component comes from the chat controller only when one exists;
				// otherwise rows cannot open a private chat.
				mBuddiesComponent = chatController.privateChatRootBehaviour.buddiesBehaviour;
			}
		}
	}
	
	void Start () {
		LoadFriends ();
	}

	void OnEnable () {
		mConditionLabel.gameObject.SetActive (false);
	}
	
	void ShowFriends (List<int> friends) {
		// Each friend's info loads separately, so rows are added in the order replies arrive
		// rather than list order, and friends whose load fails get no row.
		for (int i = 0; i < friends.Count; i++) {
			var currentId = friends[i];
			var friendInfo = new UserInfo ();
			friendInfo.LoadInfoAndObjects (currentId, 
			                               AlbeRixConfig.GameName, 
			                               AlbeRixConfig.ProgIdPoints, 
			                               NvIFacebook.NvIFacebook.instance.AppId, 
			                               "achievement",
			                               (bool friendInfoOk) => {
				if(friendInfoOk){
					AddFriend(friendInfo);
				}
			});
		}
	}
	
	void AddFriend (UserInfo userInfo) {
		var itemGO = FriendStatusItem.NewInstance
			(userInfo.userId, userInfo, this);
		itemGO.transform.parent = mGrid.transform;
		itemGO.transform.localPosition = Vector3.zero;
		itemGO.transform.localRotation = Quaternion.identity;
		itemGO.transform.localScale = Vector3.one;
		// The grid is repositioned 0.1 seconds after each added row instead of at once.
		StartCoroutine( WaitForReposition(() => {
			mGrid.repositionNow = true;
			mGrid.Reposition();
		}));
	}
	
	void LoadFriends () {
		if (PerpetuousObjectBehaviour.Instance.Account != null) {
			PerpetuousObjectBehaviour.Instance.Account.GetFriends(
				(List<int> friendsIds, bool ok) => {
					// A failed request leaves the current rows in place; only a successful one
					// clears and rebuilds the list.
					if(ok) {
						Clear();
						ShowFriends(friendsIds);
					}
				}, true);
		}
	}
	
	void Clear () {
		// Indexing up to childCount works while destroying because Unity removes the objects only
		// at the end of the frame.
		for (int i = 0; i < mGrid.transform.childCount; i++) {		
			var childGO = mGrid.transform.GetChild (i).gameObject;
			Destroy (childGO);
		}
		mGrid.repositionNow = true;
		mDraggablePanel.ResetPosition ();
		// Frees cached textures once the old rows are gone, so the new rows load their images
		// again.
		TextureCache.instance.FreeCache ();
	}
	
	IEnumerator WaitForReposition (Action onDone = null) {
		yield return new WaitForSeconds (0.1f);
		if (onDone != null) {
			onDone.Invoke();
		}
	}
	
	public void ReloadFriendsList () {
		LoadFriends ();
	}
	
	// Recomendar app a un amigo de facebook
	public void ActionFacebookSendButton() {
		Logging.LogWarning("ActionFacebookSendButton");
		// Its reply goes to the same handler as the email recommendation.
		FacebookMethods.Instance.FacebookAction(
			FacebookActions.invite_friends,
			RecomendMailResponse);
	}
	
	// Recomendar app por correo
	public void ActionMailSendButton() {
		var email = mMailInput.text;
		var message = string.Empty;
		// The input is cleared only for a valid address, but the input label is reset in both
		// cases.
		if(CheckMail(email)) {
			var userId = PerpetuousObjectBehaviour.Instance.Account.UserId.ToString();
			var username = PerpetuousObjectBehaviour.Instance.Account.GetValue("username") as string;
			// Se borra el texto de mail
			mMailInput.text = string.Empty;
			BackendMethods.RecommendMail(userId, 
			                             username, 
			                             AlbeRixConfig.Community, 
			                             email, 
			                             AlbeRixConfig.GameName, 
			                             LanguageManager.instance.CurrentLanguage, 
			                             RecomendMailResponse);
		}
		else {
			MessagePopupPredefined.ShowError("recommendation_mail_error".Localize(), null);
		}
		mMailInputLabel.text = "recommendation_mail_input".Localize();
	}

	// Verifica si el mail es valido
	private bool CheckMail(string mail) {
		string strRegex = @"^[_A-Za-z0-9-\+]+(\.[_A-Za-z0-9-]+)*@[A-Za-z0-9-]+(\.[A-Za-z0-9]+)*(\.[A-Za-z]{2,4})$";
		return Regex.IsMatch(mail, strRegex);
	}
	
	// Manejo de mensajes de respuesta de api de recomendacion.
	private void RecomendMailResponse(bool ok, BackendResponse response) {
		if(ok) {
			var data = response.Response;
			int estado = (int)data["status"];
			// status: 
			// 0 -> no relacion entre ambos
			// 1 -> ya recomendado 
			// 5 -> el amigo ya existe (ya fueron apadrinados)
			var displayMessage = string.Empty;
			GameObject popupGO = null;
			
			if(estado == 0) {
				// Nuevo registro. Mostrar mensaje de exito
				displayMessage = "recommendation_mail_continue".Localize();
			}
			else if(estado == 1) {
				// Ya recomendado. Mostrar mensaje de exito
				displayMessage = "recommendation_mail_continue".Localize();
			}
			else if(estado == 5) {
				// El amigo ya fue apadrinado
				displayMessage = "recommendation_user_exists".Localize();
			}
			// Status codes other than 0, 1 and 5 leave displayMessage empty, so no popup is shown.
			if(!String.IsNullOrEmpty (displayMessage)) {
				popupGO = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
				popupGO.GetComponent<MessagePopupBehaviour>().Show (
				MessagePopupBehaviour.MessagePopupType.success.ToString(), 
				displayMessage);
			}
		} else {
			MessagePopupPredefined.ShowError("recommendation_be_error".Localize(), null);
		}
	}
}
