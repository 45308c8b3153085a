using System.Linq;
using UnityEngine;

/// <summary>
/// The private chats page of the chat, holding the buddies list.
/// </summary>
public class PrivateChatRootBehaviour : MonoBehaviour
{
    public BuddiesBehaviour buddiesBehaviour;

    void Awake()
    {
        if (buddiesBehaviour == null)
        {
            buddiesBehaviour = GetComponentsInChildren<BuddiesBehaviour>(true).FirstOrDefault();
        }
    }

    /// <summary>
    /// Opens the private chat with the buddy: the page shows and the buddy's messages count as read.
    /// </summary>
    public void GoToPrivateChat(BuddyBehaviour buddy)
    {
        gameObject.SetActive(true);
        if (buddy != null)
        {
            buddy.NumNotRead = 0;
        }
    }
}
