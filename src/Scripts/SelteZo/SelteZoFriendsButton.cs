/*
 * Clicking opens the friend manager popup through the shared menu controller.
 */
using UnityEngine;

using BWF;

public class SelteZoFriendsButton : MonoBehaviour 
{
    private void OnClick()
    {
        PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("./FriendManagerPopup");
    }

}
