/*
 * Shows the HUD root only while the shared account reports being logged in, and finds its child
 * panels by names built from a base name and the configured screen orientation. Awake fills each
 * reference still unassigned by looking up that child, subscribes to account state changes and
 * applies the current state once. OnDestroy removes the subscription added in Awake.
 */
using UnityEngine;

public class HUDBehaviour : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awoken instance and not cleared anywhere in this class.
    /// </summary>
    public static HUDBehaviour Instance { get; private set; }

    public SelteZoBehaviour SelteZo;

    public OnlineUsersBehaviour OnlineUsers;

    public GameObject Chat;

    void Awake()
    {
        Instance = this;

        string selteZoRootName = AlbeRixConsts.GetObjectNameWithOrientation("SelteZoRoot", PerpetuousObjectBehaviour.Instance.ConfigMenus.ScreenOrientation);
        string onlineUsersName = AlbeRixConsts.GetObjectNameWithOrientation("OnlineUsers", PerpetuousObjectBehaviour.Instance.ConfigMenus.ScreenOrientation);
        string chatName = AlbeRixConsts.GetObjectNameWithOrientation("Chat Root", PerpetuousObjectBehaviour.Instance.ConfigMenus.ScreenOrientation);

        // References assigned in the inspector take precedence, and the lookup runs only for
        // fields that are still null.
        if (SelteZo == null) 
        { 
            SelteZo = transform.FindChild(selteZoRootName).GetComponent<SelteZoBehaviour>();
        }
        if (OnlineUsers == null)
        {
            OnlineUsers = transform.FindChild(onlineUsersName).GetComponent<OnlineUsersBehaviour>();
        } 
        if (Chat == null)
        {
            Chat = transform.FindChild(chatName).gameObject;
        } 

        PerpetuousObjectBehaviour.Instance.Account.onAccountStateUpdated += OnAccountStateUpdated;

        // Called directly so the HUD starts shown or hidden by the current login state instead of
        // waiting for the next change. The handler ignores the previous-state argument, so None is
        // passed.
        OnAccountStateUpdated(PerpetuousObjectBehaviour.Instance.Account, AccountBehaviour.AccountState.None);
    }

    void OnDestroy()
    {
        PerpetuousObjectBehaviour.Instance.Account.onAccountStateUpdated -= OnAccountStateUpdated;
    }

    public void GoToProfile()
    {
        PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("./ProfileMenu");
    }
 
    /// <summary>
    /// Deactivating this GameObject also hides the child panels.
    /// </summary>
    public void OnAccountStateUpdated(AccountBehaviour account, AccountBehaviour.AccountState stateBefore)
    {
        gameObject.SetActive(account.IsLogged);
    }
}
