/*
 * Drives a settings entry that sends players not registered by RegisterType.inn to account
 * creation and registered non-VIP players to the VIP popup. Awake finds the enclosing child
 * component and logs each missing reference. Start subscribes to account state and applies the
 * current state at once, and OnDestroy unsubscribes.
 */
using System;

using Beetle.Util.Serialization;

using UnityEngine;

public class SettingRegisterButtonBehaviour : MonoBehaviour {
	public UISprite spriteRegister;
	public UISprite spriteVIP;

	public bool IsInternal { get; private set; }
	public bool IsVIP { get; private set; }

	private SelteZoChildBehaviour selteZoChild;

	void Awake()
	{
		selteZoChild = GetComponentInParent<SelteZoChildBehaviour>();
		if(null == selteZoChild) {
			Logging.LogError("SelteZoChildBehaviour in parent", new ArgumentNullException());
		}
		if(null == spriteRegister) {
			Logging.LogError("spriteRegister", new ArgumentNullException());
		}
		if(null == spriteVIP) {
			Logging.LogError("spriteVIP", new ArgumentNullException());
		}
	}

	// Use this for initialization
	void Start ()
	{
		PerpetuousObjectBehaviour.Instance.Account.onAccountStateUpdated += OnAccountStateUpdated;
		OnAccountStateUpdated(PerpetuousObjectBehaviour.Instance.Account, PerpetuousObjectBehaviour.Instance.Account.state);
	}

	void OnClick(object sender)
	{
		if(!IsInternal)
		{
			PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MenuCreateAccount");
		}
		else if(!IsVIP)
		{
			PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("VipPopup");
		}
	}

    void OnAccountStateUpdated(AccountBehaviour account, AccountBehaviour.AccountState state)
    {
		IsVIP = account.IsVIP;
		IsInternal = account.IsRegisterBy(RegisterType.inn);
		// An unregistered player sees the register sprite, and a registered non-VIP sees the VIP
		// sprite. For a registered VIP the whole entry is hidden. An unregistered VIP keeps the
		// entry shown with neither sprite.
		selteZoChild.SetActive(!IsVIP || !IsInternal);
		spriteRegister.gameObject.SetActive(!IsVIP && !IsInternal);
		spriteVIP.gameObject.SetActive(!IsVIP && IsInternal);
	}

	void OnDestroy()
	{
		PerpetuousObjectBehaviour.Instance.Account.onAccountStateUpdated -= OnAccountStateUpdated;
	}
}
