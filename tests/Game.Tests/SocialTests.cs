/*
 * Drives the game's social features end to end. Most tests log a user in through a kept session,
 * start the game and run frames until the SmartFox client has joined. They then tap UI objects
 * found by hierarchy path and check their labels. Other users act through Host commands, extra
 * SmartFox clients and direct backend calls. Backend turns name/value pairs into a request for the
 * backend handler and returns the decoded "message" object, which MakeFriends, FriendsOf and the
 * notification checks reuse.
 */
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Server;
using UnityEngine;
using Xunit;

/// <summary>The social jobs from the start: a kept login, then the HUD's chat, online users, friends and notifications.</summary>
public class SocialTests : GameTest
{
    /// <summary>
    /// Each path below extends CHAT or another constant, so moving the chat in the hierarchy means
    /// changing only this root.
    /// </summary>
    const string CHAT = "HUD/Chat Root/ChatController/";
    const string PUBLIC = CHAT + "PublicChat/";
    const string CONVERSATION = CHAT + "PrivateChat/Conversation/";
    const string ROWS = PUBLIC + "PanelAnchor/ChatGridPanel/ChatTable/";
    const string PRIVATE_ROWS = CONVERSATION + "ChatGridPanel/ChatTable/";
    const string BUDDIES = CHAT + "PrivateChat/Buddies/";
    const string BUDDY = BUDDIES + "BuddiesGridPanel/Table/BuddyItem(Clone)/";
    const string USERS = "HUD/OnlineUsers/UsersClippedPanel/UsersGrid/";
    const string MORE_INFO = "HUD/OnlineUsers/MoreInfoPanel/Root/MoreInfo/";
    const string SCREENS = "PerpetuousObject/Screens/";

    /// <summary>
    /// User id of the signed-in user, set by Begin or by a test's own CreateUser, and passed as the
    /// backend userId in friend and recommendation calls.
    /// </summary>
    private int me;

    /// <summary>Alba logged in a former session; the game starts and joins the lobby's chat.</summary>
    private PerpetuousObjectBehaviour Begin()
    {
        me = CreateUser("Alba", "secret12");
        KeepLoggedIn(me);
        PerpetuousObjectBehaviour game = StartGame();
        // Allows 30 seconds of frames; if the client never reaches JOINED, the test fails with
        // "not in the chat".
        Assert.True(FrameLoop.RunUntil(() => game.SFSClient.SfsClient.State == SFS.SFSState.JOINED, 30f), "not in the chat");
        return game;
    }

    private static GameObject Find(string path) { return GameObject.Find(path); }
    private static string Text(string path) { return Find(path).GetComponent<UILabel>().text; }
    /// <summary>
    /// GameObject.Find skips inactive objects, so Shown is false both for a missing object and for
    /// one hidden with SetActive(false).
    /// </summary>
    private static bool Shown(string path) { return Find(path) != null; }
    private static void Tap(string path)
    {
        // Asserting first makes a failure report the path, rather than a NullReferenceException on
        // the next line.
        Assert.True(Shown(path), path);
        // SendMessage with DontRequireReceiver raises OnClick as a tap would, without failing when
        // nothing on the object handles it. The frames run afterwards let the UI settle before the
        // next lookup.
        Find(path).SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        FrameLoop.RunFor(Host.SECONDS_AFTER_ACTION);
    }
    private static void Type(string path, string text) { Find(path).GetComponent<UIInput>().text = text; }
    /// <summary>
    /// Allows 40 seconds of frames and names the awaited state in the failure message.
    /// </summary>
    private static void Until(System.Func<bool> condition, string what) { Assert.True(FrameLoop.RunUntil(condition, 40f), what); }
    private static string Do(string action) { return Host.Execute(action); }

    private static Dictionary<string, object> Backend(params string[] pairs)
    {
        var p = new Dictionary<string, string>();
        // pairs must hold an even number of strings: ("action", "GetUserInfo", "userId", "5")
        // becomes the two entries action and userId.
        for (int i = 0; i < pairs.Length; i += 2) p[pairs[i]] = pairs[i + 1];
        // The handler returns JSON text, and only its "message" object is kept, so callers index
        // fields such as friends, interactionId or status directly.
        return (Dictionary<string, object>)((Dictionary<string, object>)MiniJSON.JsonDecode(Host.Backend.Handle(p)))["message"];
    }
    private static List<object> FriendsOf(int user) { return (List<object>)Backend("action", "GetUserInfo", "userId", user.ToString())["friends"]; }
    private static void MakeFriends(int a, int b)
    {
        // A friendship request from a to b yields an interaction id, and accepting it through
        // InteractionUpdate completes the friendship without touching the UI.
        object id = Backend("action", "InteractionRequest", "interactionType", "friendship", "userId", a.ToString(), "user2Id", b.ToString())["interactionId"];
        Backend("action", "InteractionUpdate", "interactionId", id.ToString(), "interactionResponse", "accepted");
    }
    /// <summary>
    /// Returns null while no message popup exists, which lets tests wait on Popup() != null and
    /// then read the warning text.
    /// </summary>
    private static string Popup() { return Find(SCREENS + "MessagePopup(Clone)/Popup/FrontPanel/Warning Label")?.GetComponent<UILabel>().text; }

    [Fact]
    public void PublicChatSendsMaskedTextAndShowsTheirRowsWithNameAndLevel()
    {
        Begin();
        var heard = new List<string>();
        SmartFox bob = Host.OtherClient("Bob");
        // Records every public message the second client hears, including the ones this game
        // sends.
        bob.AddEventListener(SFSEvent.PUBLIC_MESSAGE, e => heard.Add((string)e.Params["message"]));
        Do("say Bob hola a todos");
        // Chat rows are named by a zero-padded counter, so the first message shown is
        // 00000_ChatItem and the next is 00001_ChatItem.
        Until(() => Shown(ROWS + "00000_ChatItem"), "their row");
        Assert.Equal(("Bob", "Nivel " + (int)FenroRel.GetLevel(0), "hola a todos"), (Text(ROWS + "00000_ChatItem/Name"),
            Text(ROWS + "00000_ChatItem/Level"), Text(ROWS + "00000_ChatItem/Message")));

        // The input panel stays hidden until WriteButton is tapped.
        Assert.False(Shown(PUBLIC + "UpperPanel"));
        Tap(PUBLIC + "WriteButton");
        Type(PUBLIC + "UpperPanel/chatInput", "vaya mierda de partida");
        Tap(PUBLIC + "UpperPanel/SendButton");
        Until(() => Shown(ROWS + "00001_ChatItem"), "own row");
        // In the sender's own row the offensive word appears as five asterisks, and the input is
        // cleared after sending.
        Assert.Equal("vaya ***** de partida", Text(ROWS + "00001_ChatItem/Message"));
        Assert.Equal("", Find(PUBLIC + "UpperPanel/chatInput").GetComponent<UIInput>().text);
        // ProcessEvents runs the second client's queued events, so its listener only sees both
        // messages after this call. The list shows that the masked text is what went over the
        // network.
        bob.ProcessEvents();
        Assert.Equal(new[] { "hola a todos", "vaya ***** de partida" }, heard);

        // Bob leaves: his row shows him gone
        Do("bye Bob");
        // Once the sender disconnects, the row drops its Connected child and shows Disconnected.
        Until(() => !Shown(ROWS + "00000_ChatItem/Connected"), "Bob shown as gone");
        Assert.True(Shown(ROWS + "00000_ChatItem/Disconnected"));
    }

    [Fact]
    public void PublicMessagesWhileThePrivateTabIsOpenCountAsUnreadWithTheLastOneShown()
    {
        Begin();
        PublicChatBehaviour chat = Find(PUBLIC).GetComponent<PublicChatBehaviour>();
        // With the private tab selected the public panel is inactive, so the messages sent next
        // must count toward NumNotRead.
        Tap(CHAT + "Tabs/TabPrivate");
        Assert.False(Shown(CHAT + "PublicChat"));
        Do("say Bob uno");
        Do("say Bob dos");
        Until(() => chat.NumNotRead == 2, "two unread");
        // The preview shows the latest message as sender, colon and text, with no space.
        Assert.Equal("Bob:dos", Text(CHAT + "LastMessage/textLastMessage"));
        Tap(CHAT + "Tabs/TabPublic");
        // Returning to the public tab resets the unread count, and the row for the second message
        // exists.
        Assert.Equal(0, chat.NumNotRead);
        Assert.True(Shown(ROWS + "00001_ChatItem"));
    }

    [Fact]
    public void ChatOverlayShowsConnectingThenRetryAndRetrySwapsThem()
    {
        me = CreateUser("Alba", "secret12");
        KeepLoggedIn(me);
        // Stopping Host.SmartFox before StartGame makes the first connection attempt fail, which
        // brings up the retry overlay.
        Host.SmartFox.Stop();
        StartGame();
        Until(() => Shown(CHAT + "Blockers/BlockerRetry"), "retry overlay");
        Assert.False(Shown(CHAT + "Blockers/BlockerConnecting"));
        Tap(CHAT + "Blockers/BlockerRetry/RetryButton");
        Assert.True(Shown(CHAT + "Blockers/BlockerConnecting"));
        Assert.False(Shown(CHAT + "Blockers/BlockerRetry"));

        // A fresh server on the configured port and zone lets the retry succeed. It is stopped in
        // finally so later tests can bind the port.
        SmartFoxServerStandIn server = SmartFoxServerStandIn.Start(AlbeRixConfig.SfsPort, AlbeRixConfig.SfsZone);
        try
        {
            Until(() => !Shown(CHAT + "Blockers/BlockerConnecting") && !Shown(CHAT + "Blockers/BlockerRetry"), "overlays gone once connected");
        }
        finally { server.Stop(); }
    }

    [Fact]
    public void PrivateChatWithAnOnlineUserAndUserSearch()
    {
        Begin();
        int bob = Host.OtherUser("Bob");
        var heard = new List<string>();
        Host.OtherClient("Bob").AddEventListener(SFSEvent.PRIVATE_MESSAGE, e => heard.Add((string)e.Params["message"]));
        // Online rows are named User_ plus the id returned by Host.OtherUser.
        Until(() => Shown(USERS + "User_" + bob), "Bob online");
        Tap(USERS + "User_" + bob);
        Tap(MORE_INFO + "PrivateMessageButton");
        // A private message started from the info panel selects the private tab and titles the
        // conversation with the other user's name.
        Assert.True(Find(CHAT + "Tabs/TabPrivate").GetComponent<UICheckbox>().isChecked);
        Assert.Equal("Bob", Text(CONVERSATION + "UpperPanel/Title"));

        Type(CONVERSATION + "UpperPanel/chatInput", "hola Bob");
        Tap(CONVERSATION + "UpperPanel/SendButton");
        Until(() => Shown(PRIVATE_ROWS + "00000_ChatItem"), "own private row");
        Assert.Equal("hola Bob", Text(PRIVATE_ROWS + "00000_ChatItem/Message"));
        Host.OtherClient("Bob").ProcessEvents();
        // The private message reaches the other client once its events are processed.
        Assert.Equal(new[] { "hola Bob" }, heard);
        Do("tell Bob hola Alba");
        Until(() => Shown(PRIVATE_ROWS + "00001_ChatItem/Name"), "their private row");
        Assert.Equal(("Bob", "hola Alba"), (Text(PRIVATE_ROWS + "00001_ChatItem/Name"), Text(PRIVATE_ROWS + "00001_ChatItem/Message")));

        Tap(CONVERSATION + "UpperPanel/BackButton");
        Host.OtherUser("Bea");
        Host.OtherUser("Carl");
        // Searching "B" must return exactly the two users whose names start with B, not Carl.
        // Sorting by name keeps the comparison independent of row order, and the buddies grid must
        // be hidden while results show.
        Type(BUDDIES + "UpperPanel/SearchInput", "B");
        Tap(BUDDIES + "UpperPanel/SearchButton");
        Until(() => Find(BUDDIES + "UsersGridPanel/Table")?.transform.childCount == 2, "two users found");
        Assert.Equal(new[] { "Bea", "Bob" }, Find(BUDDIES + "UsersGridPanel/Table").GetComponentsInChildren<UserItem>()
            .Select(u => u.transform.Find("Name").GetComponent<UILabel>().text).OrderBy(n => n));
        Assert.False(Shown(BUDDIES + "BuddiesGridPanel"));
    }

    [Fact]
    public void APrivateMessageFromANewUserMakesAnUnreadBuddy()
    {
        Begin();
        // "user Bob" brings the user online before "tell" sends, so the message comes from someone
        // with no earlier conversation.
        Do("user Bob");
        Do("tell Bob psst");
        Tap(CHAT + "Tabs/TabPrivate");
        Until(() => Shown(BUDDY + "NotRead"), "unread buddy");
        // The buddy row shows an unread count of 1, the message text, and the sender as its title.
        // The "no private messages" hint is hidden.
        Assert.Equal(("1", "psst", "Bob"), (Text(BUDDY + "NotRead/Label"),
            Text(BUDDY + "Text"), Text(BUDDY + "Title")));
        Assert.False(Shown(BUDDIES + "NoPrivateMessages"));
        // Tapping the buddy opens the conversation with the message in its first row and hides the
        // buddies list.
        Tap(BUDDY + "ChatButton");
        Assert.Equal("psst", Text(PRIVATE_ROWS + "00000_ChatItem/Message"));
        Assert.False(Shown(CHAT + "PrivateChat/Buddies"));
    }

    [Fact]
    public void OnlineUsersComeAndGoAsSmartFoxSaysAndATapShowsMoreInfo()
    {
        Begin();
        int bob = Host.OtherUser("Bob");
        Until(() => Shown(USERS + "User_" + bob + "/Avatar/Name") && Text(USERS + "User_" + bob + "/Avatar/Name") == "Bob", "Bob listed");
        // The online count of 2 includes the signed-in user, and it drops to 1 after the other
        // user leaves.
        Assert.Equal(("Bob", "2"), (Text(USERS + "User_" + bob + "/Avatar/Name"), Text("HUD/OnlineUsers/BackgroundPanel/OnlineInfo/Label")));
        Do("bye Bob");
        Until(() => !Shown(USERS + "User_" + bob), "Bob gone");
        Assert.Equal("1", Text("HUD/OnlineUsers/BackgroundPanel/OnlineInfo/Label"));

        int carl = Host.OtherUser("Carl");
        Until(() => Shown(USERS + "User_" + carl), "Carl listed");
        Tap(USERS + "User_" + carl);
        Assert.Equal("Carl", Text(MORE_INFO + "Name"));
        // For a user who is not a friend, the info panel offers AddFriendButton. Tapping the
        // blocker behind the panel closes it.
        Assert.True(Shown(MORE_INFO + "AddFriendButton"));
        Tap("HUD/OnlineUsers/MoreInfoPanel/Root/Blocker");
        Assert.False(Shown(MORE_INFO));

        // DeployButton toggles the panel: the first tap shows SpriteOff and the second shows
        // SpriteOn.
        Tap("HUD/OnlineUsers/BackgroundPanel/DeployButton");
        Assert.True(Shown("HUD/OnlineUsers/BackgroundPanel/DeployButton/SpriteOff"));
        Tap("HUD/OnlineUsers/BackgroundPanel/DeployButton");
        Assert.True(Shown("HUD/OnlineUsers/BackgroundPanel/DeployButton/SpriteOn"));
    }

    [Fact]
    public void TheOnlineUsersPanelHiddenAndShownAgainListsAUserWhoCameBack()
    {
        Begin();
        int bob = Host.OtherUser("Bob");
        Until(() => Shown(USERS + "User_" + bob), "Bob listed");
        FrameLoop.RunFor(5f); // the start's loads are over: nothing lists the users again
        GameObject panel = Find("HUD/OnlineUsers");
        // The user leaves while the panel is inactive and comes back after it is shown again. The
        // reply checked below confirms the same id returns, so the same User_ row path must
        // reappear.
        panel.SetActive(false);
        Do("bye Bob");
        panel.SetActive(true);
        Assert.Equal("user Bob is " + bob + "\n", Do("user Bob"));
        Until(() => Shown(USERS + "User_" + bob), "Bob listed again");
    }

    [Fact]
    public void ASecondOnlineUsersPanelGoesAndTheHudsOneKeepsWorking()
    {
        Begin();
        var exceptions = new List<string>();
        // The callback collects only exceptions. It is cleared before asserting so that later
        // logging no longer writes into this list.
        Application.RegisterLogCallback((text, trace, type) => { if (type == LogType.Exception) exceptions.Add(text); });
        // Loads a second copy of the panel prefab. Unity's null comparison below expects that copy
        // destroyed, and no exception may be logged while the HUD's own panel lists the new user.
        GameObject second = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Scene/HUD/OnlineUsers"));
        int bob = Host.OtherUser("Bob");
        Until(() => Shown(USERS + "User_" + bob), "Bob listed by the HUD's panel");
        Application.RegisterLogCallback(null);
        Assert.True(second == null);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void FoldingTheOnlineUsersPanelRaisesTheChatToItsPlace()
    {
        Begin();
        Transform chat = Find(CHAT).transform;
        // The chat's and the users panel's y positions must differ, or the comparison at the end
        // would prove nothing.
        float normalY = chat.localPosition.y, usersY = Find("HUD/OnlineUsers").transform.localPosition.y;
        Assert.NotEqual(normalY, usersY);
        var exceptions = new List<string>();
        Application.RegisterLogCallback((text, trace, type) => { if (type == LogType.Exception) exceptions.Add(text); });
        Tap("HUD/OnlineUsers/BackgroundPanel/DeployButton");
        float foldedY = chat.localPosition.y;
        Tap("HUD/OnlineUsers/BackgroundPanel/DeployButton");
        Application.RegisterLogCallback(null);
        // Folding moves the chat to the users panel's y position, and unfolding returns it to
        // where it was.
        Assert.Equal((usersY, normalY), (foldedY, chat.localPosition.y));
        Assert.Empty(exceptions);
    }

    [Fact]
    public void MoreInfoOpensTheProfileAndAsksForFriendship()
    {
        Begin();
        int bob = Host.OtherUser("Bob");
        Until(() => Shown(USERS + "User_" + bob), "Bob listed");
        Tap(USERS + "User_" + bob);
        Tap(MORE_INFO + "AddFriendButton");
        Until(() => Popup() != null, "request-sent popup");
        Assert.StartsWith("Solicitud de amistad enviada", Popup());
        // Single also asserts that exactly one notification exists for the other user, and its
        // config string must carry the state requested.
        var notes = (List<object>)Backend("action", "NotificationsGet", "userId", bob.ToString())["notifications"];
        Assert.Contains("\"state\":\"requested\"", (string)((Dictionary<string, object>)notes.Single())["config"]);

        Until(() => Shown(USERS + "User_" + bob), "Bob listed again");
        Tap(USERS + "User_" + bob);
        Tap(MORE_INFO + "ProfileButton");
        Until(() => Screen() == "FriendProfile", "friend profile");
        Until(() => Text(SCREENS + "FriendProfile(Clone)/FriendProfileRoot/Name/Label") == "Bob", "Bob's profile");

        // closed, then another user's profile opens again
        Tap(SCREENS + "FriendProfile(Clone)/FriendProfileRoot/QuitButton");
        // After the first profile closes, a second profile for another user must open and show
        // that user's name, not the earlier one.
        int carl = Host.OtherUser("Carl");
        Until(() => Shown(USERS + "User_" + carl), "Carl listed");
        Tap(USERS + "User_" + carl);
        Tap(MORE_INFO + "ProfileButton");
        Until(() => Shown(SCREENS + "FriendProfile(Clone)/FriendProfileRoot/Name/Label")
            && Text(SCREENS + "FriendProfile(Clone)/FriendProfileRoot/Name/Label") == "Carl", "Carl's profile shown");
    }

    [Fact]
    public void AGuestAskingForFriendshipGetsTheJoinPopupAndNoRequest()
    {
        // Creates an anonymous user through the backend. A friendship request from such a guest
        // must show the registration popup and leave the other user with no notification.
        var guest = Backend("action", "CreateUser", "register", "anonymous", "community", AlbeRixConfig.Community, "gameName", AlbeRixConfig.GameName);
        KeepLoggedIn((int)guest["userId"]);
        PerpetuousObjectBehaviour game = StartGame();
        Until(() => game.SFSClient.SfsClient.State == SFS.SFSState.JOINED, "in the chat");
        int bob = Host.OtherUser("Bob");
        Until(() => Shown(USERS + "User_" + bob), "Bob listed");
        Tap(USERS + "User_" + bob);
        Tap(MORE_INFO + "AddFriendButton");
        Until(() => Popup() != null, "join popup");
        Assert.StartsWith("Necesitas registrarte", Popup());
        Assert.Empty((List<object>)Backend("action", "NotificationsGet", "userId", bob.ToString())["notifications"]);
    }

    [Fact]
    public void FriendProfileShowsNameLevelCreditsAchievementsAndPosition()
    {
        Begin();
        // Logs a user with id 2 straight into Host.SmartFox, so its row is User_2. The level is
        // expected from FenroRel.GetLevel(4200), and credits use a dot as thousands separator
        // followed by the ≠ sign.
        Host.SmartFox.LogIn(AlbeRixConfig.SfsZone, "2", "Lobby", new Dictionary<string, object> { { "userId", 2 }, { "username", "Lucia" } });
        Until(() => Shown(USERS + "User_2"), "Lucia listed");
        Tap(USERS + "User_2");
        Tap(MORE_INFO + "ProfileButton");
        const string P = SCREENS + "FriendProfile(Clone)/FriendProfileRoot/";
        Until(() => Screen() == "FriendProfile" && Text(P + "Name/Label") == "Lucia", "Lucia's profile");
        Assert.Equal(("Nivel " + (int)FenroRel.GetLevel(4200), "5.000 ≠", "1", "1"),
            (Text(P + "Profile/Level/Label"), Text(P + "Coins/Label"), Text(P + "Achievements/Logros"), Text(P + "Ranking/Pos")));
    }

    [Fact]
    public void FriendsManagerListsFriendsAndRecommendsByMail()
    {
        Begin();
        int bob = CreateUser("Bob", "secret12");
        // The friendship exists only in the backend, so the list must load it from there. The
        // friend never logs in, so the row shows Offline.
        MakeFriends(me, bob);
        Tap("HUD/SocialButtons/FriendsButton");
        Assert.Equal("FriendManagerPopup", Screen());
        const string M = SCREENS + "FriendManagerPopup(Clone)/Popup/";
        Until(() => Shown(M + "FriendsClippedPanel/FriendsGrid/FriendStatusItem(Clone)"), "friend row");
        Assert.Equal("Bob", Text(M + "FriendsClippedPanel/FriendsGrid/FriendStatusItem(Clone)/Avatar/Name"));
        Assert.True(Shown(M + "FriendsClippedPanel/FriendsGrid/FriendStatusItem(Clone)/Avatar/ConnectedPanel/Status/Offline"));

        // An invalid mail brings up the error popup, and its Action Button closes it before a
        // valid mail is sent.
        Type(M + "FrontPanel/MailInput", "not a mail");
        Tap(M + "FrontPanel/MailSendButton");
        Until(() => Popup() != null, "error popup");
        Assert.StartsWith("El correo no es válido", Popup());

        Tap(SCREENS + "MessagePopup(Clone)/Popup/FrontPanel/Action Button");
        Type(M + "FrontPanel/MailInput", "amigo@example.com");
        Tap(M + "FrontPanel/MailSendButton");
        Until(() => Popup() != null && Popup().StartsWith("Recomendación enviada"), "sent popup");
        // the backend knows the valid one as recommended already (1), the refused one not (0)
        System.Func<string, int> status = mail => (int)Backend("action", "InteractionRequest", "interactionType", "recommendation_email", "userId", me.ToString(), "recommendationKeys", mail)["status"];
        Assert.Equal((1, 0), (status("amigo@example.com"), status("not a mail")));
    }

    [Fact]
    public void FriendRowsVisitMessageAndDelete()
    {
        Begin();
        int bob = Host.OtherUser("Bob");
        MakeFriends(me, bob);
        Until(() => Shown(USERS + "User_" + bob), "Bob online");
        Tap("HUD/SocialButtons/FriendsButton");
        const string ROW = SCREENS + "FriendManagerPopup(Clone)/Popup/FriendsClippedPanel/FriendsGrid/FriendStatusItem(Clone)/";
        Until(() => Shown(ROW + "Avatar/ConnectedPanel/Status/Online"), "Bob's row, online");

        // The row's message button opens the private conversation with the friend, and the visit
        // button opens their profile.
        Tap(ROW + "MessageButton");
        Assert.Equal("Bob", Text(CONVERSATION + "UpperPanel/Title"));
        Tap(ROW + "VisitButton");
        Until(() => Screen() == "FriendProfile", "profile");
        Assert.Equal("Bob", Text(SCREENS + "FriendProfile(Clone)/FriendProfileRoot/Name/Label"));

        Tap("HUD/SocialButtons/FriendsButton");
        Until(() => Shown(ROW + "DeleteButton"), "Bob's row again");
        // Deleting removes the friendship on both sides in the backend, and the row disappears
        // once the list reloads.
        Tap(ROW + "DeleteButton");
        Until(() => !Shown(ROW), "row gone after reload");
        Assert.Empty(FriendsOf(me));
        Assert.Empty(FriendsOf(bob));
    }

    [Fact]
    public void AFriendRequestArrivesAndAcceptMakesFriends()
    {
        int bob = CreateUser("Bob", "secret12");
        PerpetuousObjectBehaviour game = Begin();
        // The checker's loop must pick up the backend request without any tap and raise this
        // pending count by one.
        int pendingBefore = SelteZoNotificationsPending.Instance.Count;
        Backend("action", "InteractionRequest", "interactionType", "friendship", "userId", bob.ToString(), "user2Id", me.ToString());
        Until(() => game.NotificationChecker.NotificationDealer.NotificationList.Count == 1, "request dealt by the checker's loop");
        Assert.Equal(pendingBefore + 1, SelteZoNotificationsPending.Instance.Count);

        Tap("HUD/SocialButtons/NotificationsButton");
        Assert.Equal("NotificationsPopup", Screen());
        const string ROW = SCREENS + "NotificationsPopup(Clone)/Grid/000_Notification/";
        Assert.Equal(("¿Quieres ser amigo de Bob?", "Bob"), (Text(ROW + "Message"), Text(ROW + "User/Name")));
        Tap(ROW + "Buttons/Accept");
        // Accepting adds the friend both in the backend and in game.Account, hides the row's
        // buttons, and brings the pending count back down.
        Until(() => FriendsOf(me).Count == 1 && game.Account.IsFriend(bob), "friends");
        Assert.False(Shown(ROW + "Buttons"));
        Until(() => SelteZoNotificationsPending.Instance.Count == pendingBefore, "read");

        // With nothing pending, the notifications button no longer opens the popup.
        Tap("HUD/SocialButtons/NotificationsButton");
        Assert.NotEqual("NotificationsPopup", Screen());
    }

    [Fact]
    public void AQueuedPopupClosedWithItsXLetsTheNotificationsGoOn()
    {
        int bob = CreateUser("Bob", "secret12");
        PerpetuousObjectBehaviour game = Begin();
        Tap("HUD/SocialButtons/FriendsButton");
        const string M = SCREENS + "FriendManagerPopup(Clone)/Popup/FrontPanel/";
        Type(M + "MailInput", "malo");
        Tap(M + "MailSendButton");
        Until(() => Popup() != null, "error popup");
        // Closing the queued popup with its X (Quit Button) instead of its action button must
        // still let the notification queue go on, so the next request is dealt as usual.
        Tap(SCREENS + "MessagePopup(Clone)/Popup/FrontPanel/Quit Button");
        Assert.Null(Popup());
        Backend("action", "InteractionRequest", "interactionType", "friendship", "userId", bob.ToString(), "user2Id", me.ToString());
        Until(() => game.NotificationChecker.NotificationDealer.NotificationList.Count == 1, "request dealt after the X");
    }

    [Fact]
    public void DecliningAFriendRequestLeavesBothWithoutFriends()
    {
        int bob = CreateUser("Bob", "secret12");
        PerpetuousObjectBehaviour game = Begin();
        Backend("action", "InteractionRequest", "interactionType", "friendship", "userId", bob.ToString(), "user2Id", me.ToString());
        Until(() => game.NotificationChecker.NotificationDealer.NotificationList.Count == 1, "request dealt");
        Tap("HUD/SocialButtons/NotificationsButton");
        Tap(SCREENS + "NotificationsPopup(Clone)/Grid/000_Notification/Buttons/Cancel");
        // Nothing in the UI is awaited after Cancel, so two seconds of frames give the decline
        // time to reach the backend.
        FrameLoop.RunFor(2f);
        Assert.Empty(FriendsOf(me));
        Assert.False(game.Account.IsFriend(bob));
        var notes = (List<object>)Backend("action", "NotificationsGet", "userId", bob.ToString())["notifications"];
        // The requester's notification records the state rejected.
        Assert.Contains("\"state\":\"rejected\"", (string)((Dictionary<string, object>)notes.Single())["config"]);
    }

    [Fact]
    public void MiniProfileShowsNameCreditsLevelAndOpensTheCoinsShop()
    {
        PerpetuousObjectBehaviour game = Begin();
        const string MP = "HUD/SocialButtons/MiniProfile/";
        Until(() => Text(MP + "Username") == "Alba", "name shown");
        // Expected level and progress are computed from the account's own points, so the test does
        // not depend on a fixed value. The slider value is compared to three decimal places.
        int points = game.Account.Points;
        Assert.Equal(("1.000 ≠", FenroRel.GetLevel(points).ToString("0")), (Text(MP + "Coins/Label"), Text(MP + "XP/Label")));
        Assert.Equal(FenroRel.GetProgress(points), Find(MP + "XP/ProgressBar").GetComponent<UISlider>().sliderValue, 3);
        // Tapping the credits opens the coin shop screen.
        Tap(MP + "Coins");
        Assert.Equal("ShopCoinsMenu", Screen());
    }
}
