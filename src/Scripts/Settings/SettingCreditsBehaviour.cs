/*
 * Opens the credits screen through the shared menu controller when the object is clicked.
 */
using UnityEngine;


using Beetle.MenuController;
using Beetle.Util.Localization;
using Beetle.Util.Serialization;

using BWF;

public class SettingCreditsBehaviour : MonoBehaviour {

    void OnClick()
    {
		PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("./CreditsMenu");
    }
}
