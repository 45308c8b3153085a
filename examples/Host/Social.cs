// The host's part for other players of the game: each a user of the backend's stand-in
// and a SmartFox client logged in to the server's stand-in (as another device would be).
// `user NAME` makes one and logs it in to the lobby, `say NAME TEXT` sends its public message,
// `tell NAME TEXT` its private message to the player, `befriend NAME` its friend request to the player,
// `join NAME ROOM` takes it into that room (e.g. a game room), `bye NAME` logs it out; `smartfox down|up` stops or restarts the SmartFox server's stand-in.
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

public static partial class Host
{
    /// <summary>
    /// Each NAME maps to its backend user id and its logged-in client.
    /// </summary>
    private static readonly Dictionary<string, KeyValuePair<int, SmartFox>> others = new Dictionary<string, KeyValuePair<int, SmartFox>>();
    /// <summary>
    /// This is the server the cached clients were logged in to.
    /// </summary>
    private static object othersServer;

    /// <summary>The other player NAME (made and logged in to the lobby the first time): its backend user id.</summary>
    public static int OtherUser(string name)
    {
        // `smartfox up` puts a new server in SmartFox. The old server's clients are then dropped
        // from the cache, so each NAME logs in again on its next use.
        if (othersServer != SmartFox) { others.Clear(); othersServer = SmartFox; }
        KeyValuePair<int, SmartFox> other;
        if (others.TryGetValue(name, out other)) return other.Key;
        // Password and e-mail follow from NAME, so a NAME made earlier can log in again with the
        // same password.
        string reply = Backend.Handle(new Dictionary<string, string> {
            { "action", "CreateUser" }, { "register", "inn" }, { "username", name }, { "password", name + "-password" },
            { "email", name + "@example.com" }, { "community", AlbeRixConfig.Community }, { "gameName", AlbeRixConfig.GameName } });
        var message = (Dictionary<string, object>)((Dictionary<string, object>)MiniJSON.JsonDecode(reply))["message"];
        int id = (int)message["userId"];
        if (id < 0) // NAME was made before (and left with `bye`): it logs in again
        {
            var login = (Dictionary<string, object>)((Dictionary<string, object>)MiniJSON.JsonDecode(Backend.Handle(new Dictionary<string, string> {
                { "action", "DoLogin" }, { "user_or_mail", name }, { "password", name + "-password" } })))["message"];
            if (login.ContainsKey("userId")) id = (int)login["userId"];
        }
        // The SmartFox user name is the backend id, the same form `tell` uses to find the player.
        SmartFox client = SmartFox.LogIn(AlbeRixConfig.SfsZone, id.ToString(), "Lobby", new Dictionary<string, object> {
            { "userId", id }, { "username", name }, { "avatar", "" }, { "country", "ES" } });
        others[name] = new KeyValuePair<int, SmartFox>(id, client);
        return id;
    }

    /// <summary>The other player's SmartFox client (its events are handled when asked: ProcessEvents).</summary>
    public static SmartFox OtherClient(string name)
    {
        // NAME is made and logged in first if needed, so others[name] exists below.
        OtherUser(name);
        return others[name].Value;
    }

    /// <summary>The social actions (user, say, tell, befriend, join, bye, smartfox); null for any other verb.</summary>
    private static string ExecuteSocial(string verb, string rest)
    {
        string[] args = rest.Split(new[] { ' ' }, 2);
        // TEXT is everything after NAME, spaces included, and empty when absent.
        string text = args.Length > 1 ? args[1] : "";
        switch (verb)
        {
            case "user":
                // This returns before any frames run; the user is made at once.
                return "user " + args[0] + " is " + OtherUser(args[0]) + "\n";
            case "say":
                OtherClient(args[0]).Send(new PublicMessageRequest(text));
                break;
            case "tell":
                User player = SmartFox.GetUserByName(AlbeRixConfig.SfsZone, PerpetuousObjectBehaviour.Instance.Account.UserId.ToString());
                if (player == null) return "the player is not in the chat\n";
                SFSObject data = new SFSObject();
                data.PutInt("receiver", player.Id);
                OtherClient(args[0]).Send(new PrivateMessageRequest(text, player.Id, data));
                break;
            case "befriend":
                int playerId = PerpetuousObjectBehaviour.Instance.Account.UserId;
                // The request comes from NAME (userId) and is addressed to the player (user2Id).
                Backend.Handle(new Dictionary<string, string> {
                    { "action", "InteractionRequest" }, { "interactionType", "friendship" }, { "userId", OtherUser(args[0]).ToString() },
                    { "username", args[0] }, { "user2Id", playerId.ToString() }, { "user2Name", "" + PerpetuousObjectBehaviour.Instance.Account.GetValue("username") },
                    { "community", AlbeRixConfig.Community } });
                break;
            case "join":
                OtherClient(args[0]).Send(new JoinRoomRequest(text));
                break;
            case "smartfox":
                // Any word but "down" starts a new server; the cache is renewed on the next use of
                // a NAME.
                if (args[0] == "down") SmartFox.Stop();
                else SmartFox = Sfs2X.Server.SmartFoxServerStandIn.Start(AlbeRixConfig.SfsPort, AlbeRixConfig.SfsZone);
                break;
            case "bye":
                OtherClient(args[0]).Disconnect();
                // NAME is taken out of the cache so its next use makes a new client. A NAME not
                // yet known is first logged in, then out.
                others.Remove(args[0]);
                break;
            default:
                return null;
        }
        UnityEngine.FrameLoop.RunFor(SECONDS_AFTER_ACTION);
        return "";
    }
}
