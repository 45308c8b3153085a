/*
 * Runs one back-style button whose action depends on which of three sprites is visible: log out, a
 * confirmed quit to the main menu, or a plain step back. Start subscribes to the menu controller's
 * shown event. Each time a menu is shown, OnMenuShown picks the visible sprite from the
 * controller's state, and GoBack later reads that choice.
 */
using System;

using Beetle.MenuController;
using Beetle.Util.Serialization;

using UnityEngine;

public class SelteZoButtonGoBack : MonoBehaviour {

    public UISprite spriteGoBack, spriteExit, spriteLogout;

    private SelteZoChildBehaviour selteZoChild;

    void Awake()
    {
        selteZoChild = GetComponentInParent<SelteZoChildBehaviour>();
		if(null == selteZoChild) {
			Logging.LogError("SelteZoChildBehaviour in parent", new ArgumentNullException());
        }
        if (null == spriteGoBack)
        {
			Logging.LogError("spriteGoBack", new ArgumentNullException());
        }
        if (null == spriteExit)
        {
			Logging.LogError("spriteExit", new ArgumentNullException());
        }
        if (null == spriteLogout)
        {
			Logging.LogError("spriteLogout", new ArgumentNullException());
        }
    }

    private void OnClick()
    {
        GoBack();
    }

    private void GoBack()
    {
        // The checks run in order, so if several sprites were active, logout takes priority over
        // exit, and exit over back.
        if (spriteLogout.gameObject.activeSelf)
        {
			PerpetuousObjectBehaviour.Instance.LogOut();
        }
        else if (spriteExit.gameObject.activeSelf)
        {
			// Leaving gameplay happens only after the player accepts the popup; any other action
			// leaves the current screen as it is.
			MessagePopupPredefined.ShowQuitGameplay((MessagePopupActions action) =>
			{
				if (action == MessagePopupActions.Accept)
				{
					PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("MainMenu");
				}
			});
		}
        else
        {
            PerpetuousObjectBehaviour.Instance.MenuController.GoBack();
        }
    }


    // Use this for initialization
    void Start()
    {
        PerpetuousObjectBehaviour.Instance.MenuController.OnMenuShown += OnMenuShown;
    }

    public void OnMenuShown(MenuControllerBehaviour menuController, MenuShown menuLoaded)
    {
        var _enable = true;
        var _haveToShowBackButton = spriteGoBack.gameObject.activeSelf;
        var _haveToShowExitButton = spriteExit.gameObject.activeSelf;
        var _haveToShowLogoutButton = spriteLogout.gameObject.activeSelf;

        // Each of three states maps to one sprite. Any other state hides all three, and a click
        // then falls through to the controller's plain GoBack.
        _haveToShowBackButton = MenuControllerBehaviour.MenuControllerState.InChild == menuController.State;
        _haveToShowExitButton = MenuControllerBehaviour.MenuControllerState.GamePlay == menuController.State;
        _haveToShowLogoutButton = MenuControllerBehaviour.MenuControllerState.MainMenu == menuController.State;

        selteZoChild.SetActive(_enable);
        spriteGoBack.gameObject.SetActive(_haveToShowBackButton);
        spriteExit.gameObject.SetActive(_haveToShowExitButton);
        spriteLogout.gameObject.SetActive(_haveToShowLogoutButton);
    }
}
