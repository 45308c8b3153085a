/*
 * Clicking sends the shared menu controller to the more-games menu path.
 */
using UnityEngine;

using BWF;
using Beetle.Util.Localization;

public class SelteZoMoreGamesButton : MonoBehaviour {

    private void OnClick()
    {
		PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("./MoreGamesMenu");
	}
}
