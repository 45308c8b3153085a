/*
 * Toggles the notifications popup on click. If an instance exists it is hidden as a popup;
 * otherwise the menu controller opens it.
 */
using UnityEngine;

public class SelteZoNotificationsButton : MonoBehaviour {

    void OnClick()
    {
        if(null != NotificationsPopupBehaviour.Instance) {
            PerpetuousObjectBehaviour.Instance.MenuController.Hide(NotificationsPopupBehaviour.Instance.gameObject, MenuShownAs.Popup);
        }
        else {
            PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("NotificationsPopup/NotificationsPopup");
        }
    }
}
