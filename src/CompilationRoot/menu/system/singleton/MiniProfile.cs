/*
 * Keeps a small profile panel (avatar, name, credits, level and XP bar) in step with the shared
 * account object. Awake caches the child widgets. Start takes the account from the
 * PerpetuousObjectBehaviour singleton, subscribes to its state, avatar, credits and points
 * updates, and fills every widget at once if the account is already loaded. Later changes arrive
 * through those handlers, and OnDestroy removes the same subscriptions.
 */
using System;
using UnityEngine;

public class MiniProfile : MonoBehaviour
{
	/// <summary>
	/// Upper bounds for the avatar's scaled size: UpdatedAvatar shrinks the texture proportionally
	/// to fit both, but never enlarges it.
	/// </summary>
	public float maxImagenWidth;
	public float maxImagenHeight;

	private GameObject avatarImg;
	private AccountBehaviour Account;
	private GameInfoBehaviour GameInfo;

	private GameObject coins;
	private GameObject levelLabel;
	private GameObject progressGameObject;
	private GameObject username;

	void Awake()
	{
		// Child paths are fixed. A missing child makes FindChild return null, and the .gameObject
		// access then throws.
		avatarImg = transform.FindChild("AvatarImg").gameObject;
		coins = transform.FindChild("Coins/Label").gameObject;
		levelLabel = transform.FindChild("XP/Label").gameObject;
		progressGameObject = transform.FindChild("XP/ProgressBar").gameObject;
		username = transform.FindChild("Username").gameObject;
	}

	void Start ()
	{
		Account = PerpetuousObjectBehaviour.Instance.Account;
		GameInfo = PerpetuousObjectBehaviour.Instance.GameInfo;

		// OnDestroy removes each of these four subscriptions with the same keys and handlers, so
		// the two lists must be changed together.
		Account.onAccountStateUpdated += OnAccountStateChanged;
		Account.AddOnUserProfileUpdated("avatar", Account_OnAvatarUpdated);
		Account.AddOnUserObjectUpdated("credits", Account_OnUserCreditsUpdated);
		Account.AddOnUserObjectUpdated(AlbeRixConfig.ProgIdPoints, Account_OnUserPointsUpdated);

		// Relies on the enum order: any state at or after Loaded counts as loaded, so a panel
		// created after loading fills in immediately instead of waiting for a state change.
		if(AccountBehaviour.AccountState.Loaded <= PerpetuousObjectBehaviour.Instance.Account.state) {
			UpdateData();
		}
	}

	void OnDestroy()
	{
		Account.onAccountStateUpdated -= OnAccountStateChanged;
		Account.RemoveOnUserProfileUpdated("avatar", Account_OnAvatarUpdated);
		Account.RemoveOnUserObjectUpdated("credits", Account_OnUserCreditsUpdated);
		Account.RemoveOnUserObjectUpdated(AlbeRixConfig.ProgIdPoints, Account_OnUserPointsUpdated);
	}

	//Recibe el número del balance actual de créditos y los actualiza en el texto del mini profile
	void OnCreditsUpdated(System.Object sender, EventArgs args)
	{
		int? credits = PerpetuousObjectBehaviour.Instance.Account.Credits;
		if(credits.HasValue) {
			SetCredits(credits.Value);
		}
	}

	private void SetCredits(int credits)
	{
		// N0 formats with group separators and no decimals in the current localization culture,
		// then appends a space and the ≠ sign; for example 12345 becomes "12,345 ≠" under an
		// English culture.
		string formattedCredits = credits.ToString ("N0", CyteTec.Localization.Localization.instance.CurrentCultureInfo) + " " + '≠';
		coins.GetComponent<UILabel> ().text = formattedCredits;
	}

	private void OnUsernameChanged(string progId, object before, object after)
	{
		string userName = SecureCasting.Cast<string>(after, null);
		if(null == userName) {
			return;
		}
		SetUserName(userName);
	}

	private void SetUserName(string userName)
	{
		username.GetComponent<UILabel>().text = userName;
	}

	private void OnLevel(string progId, int before, int after)
	{
		SetLevel(after);
	}

	private void SetLevel(int level)
	{
		levelLabel.GetComponent<UILabel>().text = level.ToString();
	}

	private void SetProgress(float progress)
	{
		progressGameObject.GetComponent<UISlider> ().sliderValue = progress;
	}

	private void OnAccountStateChanged(AccountBehaviour account, AccountBehaviour.AccountState before)
	{
		// Only these two exact states trigger a refresh, unlike the ordered comparison used in
		// Start.
		if(AccountBehaviour.AccountState.Loaded == account.state ||
		   AccountBehaviour.AccountState.LoadedLocal == account.State) {
			UpdateData();
		}
	}

	private void UpdateData()
	{
		// Pulls every value fresh from the account; level and progress are both derived from the
		// points total through FenroRel.
		string avatar = PerpetuousObjectBehaviour.Instance.Account.Avatar;
		string nick = PerpetuousObjectBehaviour.Instance.Account.GetValue("username") as String;
		int credits = PerpetuousObjectBehaviour.Instance.Account.Credits;
		int points = PerpetuousObjectBehaviour.Instance.Account.Points;
		float level = FenroRel.GetLevel(points);
		float progress = FenroRel.GetProgress(points);
		
		// Negative balances show as 0, so -20 becomes 0; the credits event handler passes the raw
		// value without this clamp.
		credits = credits > 0 ? credits : 0;
		
		SetUserName(nick);
		SetCredits(credits);
		// The level is truncated, so 3.8 shows as 3.
		SetLevel((int) level);
		SetProgress(progress);
		UpdatedAvatar(avatar);
	}

	private void UpdatedAvatar(string avatar = null)
	{
		// A null or empty avatar leaves the current texture in place.
		if(!string.IsNullOrEmpty(avatar)) {
			// The texture arrives in a callback, so the widget changes whenever loading finishes
			// rather than during this call.
			TextureCache.instance.LoadTexture(
				avatar,
				(Texture2D texture) => {
				if(null != texture) {
					// The clip receives the full width and half the height, offset by half the
					// height.
					Texture newTexture = Texture2DCached.ClipTexture(texture, 0, (int)(texture.height * 0.5f), texture.width, (int)(texture.height * 0.5f));
					avatarImg.GetComponent<UITexture>().mainTexture = newTexture;
					Texture myTexture = avatarImg.GetComponent<UITexture>().mainTexture;
					
					if(myTexture != null)
					{
						// Each factor is below 1 only when that side exceeds its limit, and taking
						// the smaller keeps the aspect ratio; e.g. 200x100 with limits 100x100
						// gives factors 0.5 and 1, scale 0.5 and a 100x50 widget.
						float maxWidthFactor = (myTexture.width > maxImagenWidth) ? (maxImagenWidth / myTexture.width) : 1;
						float maxHeightFactor = (myTexture.height > maxImagenHeight) ? (maxImagenHeight / myTexture.height) : 1;
						float maxScale = Math.Min (maxWidthFactor, maxHeightFactor);

						avatarImg.transform.localScale = new Vector2 (myTexture.width * maxScale, myTexture.height * maxScale);
					}
				}
			},
				true
				);
		}
	}

	private void Account_OnUserPointsUpdated(AccountBehaviour instance, string key, int amountBefore)
	{
		// Recomputes level and XP bar from the new points total; amountBefore is not used.
		int points = instance.Points;
		float level = FenroRel.GetLevel(points);
		float progress = FenroRel.GetProgress(points);
		SetLevel((int) level);
		SetProgress(progress);
	}

	private void Account_OnUserCreditsUpdated(AccountBehaviour instance, string key, int amountBefore)
	{
		SetCredits(instance.Credits);
	}

	private void Account_OnAvatarUpdated(AccountBehaviour instance, string key, object value)
	{
		// A value that is not a string becomes null, which UpdatedAvatar ignores.
		UpdatedAvatar(value as string);
	}

	public void GoToCoinsShop()
	{
		// Opens the coin shop popup by name through the menu controller.
		PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("ShopCoinsMenu");
	}

}
