/*
 * Runs the private chats page. Awake fills any unset references from fixed child paths and
 * subscribes to SmartFox private messages; OnDestroy unsubscribes. An incoming message is assigned
 * to the other party as buddy. My own echo is delivered at once; a message from someone else first
 * shows the chat and fetches the sender's points. Deliver stores the message through
 * BuddiesBehaviour and adds a row only when that buddy's conversation is open.
 */
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities;
using UnityEngine;

/// <summary>
/// The private chats page of the chat: the buddies list and the conversation with one buddy
/// ("Conversation": its name, its messages as chat rows, an input and Send). Private messages that
/// SmartFox brings (mine echoed back and theirs) go to the sender's buddy, made when it is new.
/// </summary>
public class PrivateChatRootBehaviour : MonoBehaviour
{
    public BuddiesBehaviour buddiesBehaviour;
    public GameObject conversationGO;
    public UILabel titleLabel;
    public UIInput input;
    public UITablePositioned chatTable;

    /// <summary>
    /// The buddy whose conversation is open, or null while the list shows. Deliver compares
    /// incoming messages against it.
    /// </summary>
    private BuddyBehaviour mBuddy;
    private SFS mSfsClient;

    void Awake()
    {
        if (buddiesBehaviour == null)
        {
            buddiesBehaviour = GetComponentsInChildren<BuddiesBehaviour>(true).FirstOrDefault();
        }
        if (conversationGO == null)
        {
            conversationGO = transform.Find("Conversation").gameObject;
        }
        if (titleLabel == null)
        {
            titleLabel = transform.Find("Conversation/UpperPanel/Title").GetComponent<UILabel>();
        }
        if (input == null)
        {
            input = transform.Find("Conversation/UpperPanel/chatInput").GetComponent<UIInput>();
        }
        if (chatTable == null)
        {
            chatTable = transform.Find("Conversation/ChatGridPanel/ChatTable").GetComponent<UITablePositioned>();
        }
        // the page may be hidden by its tab before it starts: private messages are heard from now on
        mSfsClient = PerpetuousObjectBehaviour.Instance.SFSClient.SfsClient;
        mSfsClient.onPrivateMessage += OnPrivateMessage;
    }

    void OnDestroy()
    {
        if (mSfsClient != null)
        {
            mSfsClient.onPrivateMessage -= OnPrivateMessage;
        }
    }

    /// <summary>
    /// Opens the private chat with the buddy: the page shows its messages and they count as read.
    /// </summary>
    public void GoToPrivateChat(BuddyBehaviour buddy)
    {
        // The page is activated even for a null buddy, so that call just shows the page.
        gameObject.SetActive(true);
        if (buddy == null)
        {
            return;
        }
        mBuddy = buddy;
        buddy.NumNotRead = 0;
        buddiesBehaviour.Hide();
        conversationGO.SetActive(true);
        titleLabel.text = buddy.Name ?? NameOf(buddy.User);
        // Each child is detached before Destroy, which only takes effect at the end of the frame.
        // Without detaching, childCount would never drop and the loop would not end. The new rows'
        // names then restart at 00000.
        while (chatTable.transform.childCount > 0)
        {
            Transform child = chatTable.transform.GetChild(0);
            child.parent = null;
            Destroy(child.gameObject);
        }
        foreach (PrivateMessage message in buddy.Messages)
        {
            AddRow(message);
        }
    }

    /// <summary>
    /// Back from a conversation to the buddies list.
    /// </summary>
    public void GoToBuddies()
    {
        mBuddy = null;
        conversationGO.SetActive(false);
        buddiesBehaviour.Show();
    }

    private void Send()
    {
        // Blank text is not sent, but the input is cleared either way.
        string text = NGUITools.StripSymbols(input.text);
        if (mBuddy != null && mBuddy.User != null && text.Trim().Length > 0)
        {
            BlackList blackList = PerpetuousObjectBehaviour.Instance.BlackList.BlackList;
            if (blackList.IsMatch(text))
            {
                // Each black-listed word is replaced by five asterisks before sending.
                text = blackList.ReplaceAll(text, "*****");
            }
            mSfsClient.SendPrivateMessage(text, mBuddy.User.Id);
        }
        input.text = string.Empty;
    }

    private void OnPrivateMessage(object sender, SFSArgs e)
    {
        User from = e.args["sender"] as User;
        User to = e.args["receiver"] as User;
        User buddyUser = from.IsItMe ? to : from;
        string message = e.args["message"] as string;
        if (buddyUser == null)
        {
            return;
        }
        buddiesBehaviour.AddBuddyGameObject(buddyUser);
        int fromId = UserIdOf(from);
        if (from.IsItMe)
        {
            // My own echo takes its level from my account's points, with no backend call.
            Deliver(from, fromId, UserIdOf(to), message, (int)FenroRel.GetLevel(PerpetuousObjectBehaviour.Instance.Account.Points));
            return;
        }
        PerpetuousObjectBehaviour.Instance.ChatController.ShowChatOnPrivateMessageReceived();
        // The id of the points game object is the key under which the backend response carries the
        // sender's points.
        string pointsId = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(AlbeRixConfig.ProgIdPoints).ToString();
        BackendMethods3.GetUserInfo(fromId, 1, pointsId, null, AlbeRixConfig.GameName, (ok, response) =>
        {
            Dictionary<string, object> points = ok ? response.Response[pointsId] as Dictionary<string, object> : null;
            // A failed request delivers with level 0. The receiver is my account's user id.
            Deliver(from, fromId, PerpetuousObjectBehaviour.Instance.Account.UserId, message, points != null ? (int)FenroRel.GetLevel((int)points["amount"]) : 0);
        });
    }

    private void Deliver(User from, int fromId, int toId, string message, int level)
    {
        int buddyId = from.IsItMe ? toId : fromId;
        // True only when a conversation is shown and its buddy's id equals the other party's id.
        bool isChatActive = mBuddy != null && conversationGO.activeInHierarchy && UserIdOf(mBuddy.User) == buddyId;
        buddiesBehaviour.AddBuddyMessage(from, fromId, NameOf(from), message, from.IsItMe, level,
            VariableOf(from, "avatar"), VariableOf(from, "country"), toId, isChatActive);
        if (isChatActive)
        {
            // The row is built from the last of the open buddy's messages.
            AddRow(mBuddy.Messages.Last());
        }
    }

    private void AddRow(PrivateMessage message)
    {
        // Names are the zero-padded row index, so an ordinal sort by name follows arrival order.
        // For example, the eighth row is named 00007_ChatItem.
        string name = chatTable.transform.childCount.ToString().PadLeft(5, '0') + "_ChatItem";
        GameObject row = message.IsItMe
            ? ChatEntryMineBehaviour.InstantiateNew(message.Message, gameObject, chatTable.transform)
            : ChatEntryTheirsBehaviour.InstantiateNew(message.Sender, message.SenderId, message.Name, message.Level, message.Message, message.Avatar, message.Country, gameObject, chatTable.transform);
        row.name = name;
        chatTable.Reposition();
    }

    private static int UserIdOf(User user)
    {
        // Returns -1 for a null user or one without a userId variable.
        return user != null && user.ContainsVariable("userId") ? user.GetVariable("userId").GetIntValue() : -1;
    }

    private static string VariableOf(User user, string name)
    {
        return user.ContainsVariable(name) ? user.GetVariable(name).GetStringValue() : string.Empty;
    }

    private static string NameOf(User user)
    {
        // Falls back to the SmartFox user name.
        return user.ContainsVariable("username") ? user.GetVariable("username").GetStringValue() : user.Name;
    }
}
