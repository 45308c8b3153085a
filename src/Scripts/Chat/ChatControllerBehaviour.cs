using System.Linq;
using UnityEngine;

/// <summary>
/// The chat of the HUD ("Chat Root/ChatController"): tabs (UICheckbox radio buttons, such as "TabPrivate",
/// whose UIChecboxControlledAction shows their page), the private chats, whether the chat is deployed
/// (its content shown) and its full-screen layout when the online users panel above it is folded.
/// </summary>
public class ChatControllerBehaviour : MonoBehaviour
{
    public static ChatControllerBehaviour Instance { get; private set; }

    public PrivateChatRootBehaviour privateChatRootBehaviour;
    public GameObject content;

    private float mNormalY;

    public Vector3 UsersOnlinePosition { get; set; }

    public bool IsDeployed
    {
        get { return content.activeInHierarchy; }
    }

    void Awake()
    {
        Instance = this;
        if (privateChatRootBehaviour == null)
        {
            privateChatRootBehaviour = GetComponentsInChildren<PrivateChatRootBehaviour>(true).FirstOrDefault();
        }
        if (content == null)
        {
            content = gameObject;
        }
        mNormalY = transform.localPosition.y;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void ActiveTab(string tabName)
    {
        foreach (UICheckbox tab in GetComponentsInChildren<UICheckbox>(true))
        {
            if (tab.name == tabName)
            {
                tab.isChecked = true;
            }
        }
    }

    public void ShowChatOnPrivateMessageReceived()
    {
        content.SetActive(true);
    }

    /// <summary>
    /// Full screen: the chat rises to where the online users panel is shown; each chat refits its list.
    /// </summary>
    public void SetFullScreen(bool fullScreen)
    {
        Vector3 position = transform.localPosition;
        position.y = fullScreen ? UsersOnlinePosition.y : mNormalY;
        transform.localPosition = position;
        BroadcastMessage("ResizeChat", SendMessageOptions.DontRequireReceiver);
    }
}
