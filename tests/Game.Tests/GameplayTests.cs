/*
 * Each test drives the client through the host: it logs a user in, waits for the lobby, and then
 * sends game-server commands with Server while it records every extension request the client sends
 * in requests. EnterLobby, EnterGame and StartRound build on each other in that order, so a test
 * picks the deepest setup it needs and then plays moves, turns and round ends with Move and
 * Server. The fields me and nick are shared by the setup chain. Assertions read the scene by path
 * through GameObject.Find, so the prefab names in the paths must match.
 */
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

/// <summary>
/// The domino jobs: the lobby's room list and price filter, entering a room, the waiting room, a round, the
/// seats, scores and hint, the end of a round and of the game. The test plays the game server's part as a
/// person at the host does (`server CMD JSON`), and reads the extension requests the client sends.
/// </summary>
public class GameplayTests : GameTest
{
    /// <summary>
    /// Prefix of every gameplay path; the trailing slash lets child paths be appended, and TrimEnd
    /// strips it again to find the screen itself.
    /// </summary>
    private const string GAMEPLAY = "PerpetuousObject/Screens/GamePlay(Clone)/";
    /// <summary>
    /// Player id of the bot opponent; StartRound uses the same id 2 in playersList and as the key
    /// of its hand in startRound.
    /// </summary>
    private const int LUCIA = 2;
    /// <summary>
    /// Filled by the extension handler set in EnterLobby, in the order the client sent the
    /// requests, so Sent(...).Last() is the newest request of a command.
    /// </summary>
    private readonly List<(string cmd, ISFSObject data)> requests = new List<(string, ISFSObject)>();
    /// <summary>
    /// Zero makes EnterLobby create a fresh user; a test that sets it first logs in as that user
    /// instead.
    /// </summary>
    private int me;
    /// <summary>
    /// Used both to create the user and as the player's name in playersList, so the seat labels
    /// show it.
    /// </summary>
    private string nick = "nico";
    /// <summary>
    /// Set while EnterLobby polls; one test points it at a second room grid so that Rooms reads
    /// that one.
    /// </summary>
    private GameObject lobby;

    /// <summary>
    /// Looked up on each use, so it always reads the component of the current persistent object.
    /// </summary>
    private static SFS Sfs { get { return PerpetuousObjectBehaviour.Instance.GetComponent<SFS>(); } }

    /// <summary>
    /// Throws when the path finds nothing, so a missing label fails the test at once.
    /// </summary>
    private static string Text(string path) { return GameObject.Find(path).GetComponent<UILabel>().text; }

    /// <summary>
    /// Relies on Find giving null for an object that is missing or inactive, so "not shown" covers
    /// a hidden child too.
    /// </summary>
    private static bool Shown(string path) { return GameObject.Find(path) != null; }

    /// <summary>
    /// Only active room items are counted, so the price filter and a lost connection show up as a
    /// smaller count.
    /// </summary>
    private List<RoomItemBehaviour> Rooms() { return lobby.GetComponentsInChildren<RoomItemBehaviour>().ToList(); }

    /// <summary>
    /// Single fails on zero or several matches, so each room name must appear exactly once in the
    /// list.
    /// </summary>
    private RoomItemBehaviour Room(string name) { return Rooms().Single(r => r.Name == name); }

    private List<ISFSObject> Sent(string cmd) { return requests.Where(r => r.cmd == cmd).Select(r => r.data).ToList(); }

    private static void Server(string cmd, string json)
    {
        // A null reply means the host accepted the command; otherwise the reply is the error text,
        // as the bad-JSON assertion shows.
        Assert.Null(Host.ServerSend(cmd, json));
        // Lets the client handle the message before the caller asserts on its effects.
        FrameLoop.RunFor(Host.SECONDS_AFTER_ACTION);
    }

    /// <summary>The host's tap on one of same-named siblings (a path can't tell them apart).</summary>
    private static bool Tap(Component target)
    {
        // The result is asserted false when the client refuses to enter a room, so callers check
        // it instead of ignoring it.
        bool tapped = Host.Tap(target.gameObject);
        // Runs the frames the tap's handlers need before the caller looks at the scene.
        FrameLoop.RunFor(Host.SECONDS_AFTER_ACTION);
        return tapped;
    }

    /// <summary>Logged in (a kept login; a new user unless a test set me), in the SmartFox lobby, with the room list the main menu holds.</summary>
    private void EnterLobby()
    {
        // Only a new user is created here, and its id is kept so the later player lists and
        // backend queries use it.
        if (me == 0) me = CreateUser(nick, "secret");
        // The kept login must exist in PlayerPrefs before StartGame, which then starts already
        // logged in.
        KeepLoggedIn(me);
        // Installed before the game starts so that requests sent while joining are recorded too.
        Host.SmartFox.ExtensionHandler = (user, cmd, data, room) => requests.Add((cmd, data));
        PerpetuousObjectBehaviour game = StartGame();
        // The assignment inside the condition stores the grid as soon as it exists.
        Assert.True(FrameLoop.RunUntil(() => (lobby = GameObject.Find("PerpetuousObject/Screens/MainMenu(Clone)/Rooms")) != null, 10f), "no MainMenu");
        // Five rooms is the full, unfiltered list; the wait also needs the account and the remote
        // game info loaded, so later assertions on credits and levels see final values.
        Assert.True(FrameLoop.RunUntil(() => Sfs.State == SFS.SFSState.JOINED && Sfs.room.Name == "Lobby" && Rooms().Count == 5
            && game.Account.State == AccountBehaviour.AccountState.Loaded && game.GameInfo.State >= GameInfoBehaviour.GameInfoState.LoadedRemote, 30f), "no room list");
        // An extra second lets avatars and labels settle after the list first fills.
        FrameLoop.RunFor(1f);
    }

    /// <summary>In the waiting room of the classic table, seated at box 0.</summary>
    private void EnterGame()
    {
        // Entering goes through the room list, so the join requests are recorded as they are in a
        // real match.
        EnterLobby();
        Assert.True(Tap(Room("room_classic")));
        Assert.True(FrameLoop.RunUntil(() => Screen() == "GamePlay", 10f), "no GamePlay");
        // The server seats the client's own SmartFox user at box 0, as it would after the seat
        // check.
        Server("boxWaitingInfoById", "{\"idBoxWaiting\": 0, \"isBot\": false, \"id\": " + Sfs.mySelf.Id + "}");
    }

    /// <summary>A match against Lucia (a bot) under way: players, start, and a round; by default nico holds 6:6, 0:0, 0:1, 1:1, 1:2, 2:2, 0:2 and opens.</summary>
    private void StartRound(string mine = "27, 0, 1, 7, 8, 13, 2", string lucias = "26, 25, 24, 23, 22, 21, 20", int first = 27, int opener = 0)
    {
        // The round runs against a bot at the classic table joined by EnterGame.
        EnterGame();
        // A default parameter can't be the runtime id, so 0 stands for "the player opens": with
        // the defaults, firstPlayer and turn are both me.
        opener = opener == 0 ? me : opener;
        // Two players, the user and id 2, with matching names, avatars and countries by index.
        Server("playersList", "{\"playersList\": [" + me + ", 2], \"gamersUsername\": [\"" + nick + "\", \"Lucia\"], \"gamersAvatar\": [\"\", \"\"], \"gamersCountries\": [\"ES\", \"GB\"]}");
        Server("startGame", "{}");
        // The deal popup shows only after startGame, so startRound is sent once the popup is up.
        Assert.True(FrameLoop.RunUntil(() => Shown(GAMEPLAY + "DealingPopup"), 10f), "no dealing");
        // Hands are keyed by player id; value1 and value2 are 0 for first piece 0 and 6 for any
        // other, so only 0 and 27 are used as first pieces.
        Server("startRound", "{\"" + me + "\": [" + mine + "], \"2\": [" + lucias + "], \"firstPiece\": " + first + ", \"value1\": " + (first == 0 ? 0 : 6)
            + ", \"value2\": " + (first == 0 ? 0 : 6) + ", \"firstPlayer\": " + opener + ", \"turn\": " + opener + "}");
    }

    /// <summary>
    /// The player argument is the seat's object name, either "UserPlayer" or
    /// "TopOpponentPlayer(Clone)".
    /// </summary>
    private static List<Piece> Hand(string player)
    {
        return GameObject.Find(GAMEPLAY + "PlayMenu/Players/" + player + "/PiecesContainer/Pieces").GetComponentsInChildren<Piece>().ToList();
    }

    /// <summary>The server's "move" of a piece by a player, the round's total moves so far.</summary>
    private static string Move(int player, string action, int piece, string side, int total)
    {
        // totalMoves counts the round's moves including this one; a number past the moves the
        // client has seen makes it ask for the lost ones.
        return "{\"playerId\": " + player + ", \"action\": \"" + action + "\", \"pieceId\": " + piece + ", \"wayPosition\": \"" + side + "\", \"totalMoves\": " + total + "}";
    }

    /// <summary>
    /// Pieces come in hierarchy order, which the replay test expects to be the order they were
    /// played.
    /// </summary>
    private static List<Piece> Board() { return GameObject.Find(GAMEPLAY + "PlayMenu/Way/WayContainer/Pieces").GetComponentsInChildren<Piece>().ToList(); }

    [Fact]
    public void RoomListShowsTheGameRoomsAndGoesWhenTheConnectionIsLost()
    {
        EnterLobby();
        RoomItemBehaviour classic = Room("room_classic"), office = Room("room_office");
        // The classic room's localized name, price label and table skin as the list item shows
        // them.
        Assert.Equal(new[] { "Mesa clásica", "100≠", "skin1" }, new[] { classic.nameLocalize.GetComponent<UILabel>().text, classic.price.text, classic.skin.spriteName });
        Assert.All(classic.players, p => Assert.Equal("Libre", p.name.text));
        Assert.Equal(new[] { "ROBOT", "Lucia", "Marcos", "Carmen" }, office.players.Select(p => p.name.text));
        // A float in the pieces array is rejected by the host before it reaches the client, and
        // the reply begins with that message.
        Assert.StartsWith("bad JSON object: ", Host.ServerSend("move", "{\"pieces\": [1.5, 2]}"));
        // A seat's avatar shows the upper half of the picture (an image that can't be had: the 8x8 placeholder), sized to it
        UITexture lucia = office.players[1].avatar;
        // The avatar is enabled only after its picture has loaded.
        Assert.True(FrameLoop.RunUntil(() => lucia.enabled, 5f), "no avatar");
        // The 8x8 picture cut to its upper half gives 8 wide and 4 high.
        Assert.Equal((8, 4), (lucia.mainTexture.width, lucia.mainTexture.height));
        Assert.Equal(new Vector3(8, 4, 0), lucia.transform.localScale);

        // A room list made while the player is already in the lobby (a main menu shown after the join) fills too
        lobby = (GameObject)Object.Instantiate(Resources.Load("MainMenu/RoomsGrid"));
        Assert.True(FrameLoop.RunUntil(() => Rooms().Count == 5, 5f));

        // The user is looked up by its id as name; kicking it drops the connection.
        Host.SmartFox.Kick(Host.SmartFox.GetUserByName(AlbeRixConfig.SfsZone, me.ToString()));
        FrameLoop.RunFor(0.2f);
        // With the connection gone, the room items are removed from the list.
        Assert.Empty(Rooms());
    }

    [Fact]
    public void PriceFilterListsOnlyTheRoomsOfThatPrice()
    {
        EnterLobby();
        // Each option carries its price; 0 is the option that shows every table.
        List<FilterOptionBehaviour> options = lobby.GetComponentsInChildren<FilterOptionBehaviour>().ToList();
        Assert.Equal(new[] { 0, 100, 500, 1000, 5000 }, options.Select(o => o.Price));
        Assert.Equal(new[] { "Todas las mesas", "Mesas de 100", "Mesas de 500" }, options.Take(3).Select(o => o.nameLocalize.GetComponent<UILabel>().text));

        Assert.True(Tap(options[1]));
        // Only the two 100-price tables are left after choosing 100.
        Assert.True(FrameLoop.RunUntil(() => Rooms().Count == 2, 5f));
        Assert.Equal(new[] { "room_classic", "room_office" }, Rooms().Select(r => r.Name));
        // The chosen option shows both its checkbox and its "on" background.
        Assert.True(options[1].checkbox.isChecked && options[1].backgroundOn.activeSelf);

        Assert.True(Tap(options[0]));
        Assert.True(FrameLoop.RunUntil(() => Rooms().Count == 5, 5f));
        // Choosing another option unchecks the previous one, and the full list of five comes back.
        Assert.False(options[1].checkbox.isChecked);
    }

    [Fact]
    public void EnteringARoomJoinsItUnlessItIsFullOrTooDear()
    {
        EnterLobby();
        // The office table has four players seated, so the tap is refused and the item's label
        // says why.
        Assert.False(Tap(Room("room_office")));
        Assert.Equal("Mesa completa", Room("room_office").label.text);
        // The golden table costs more than the account holds, which is refused the same way.
        Assert.False(Tap(Room("room_golden")));
        Assert.Equal("No tienes monedas para esta mesa", Room("room_golden").label.text);

        Assert.True(Tap(Room("room_classic")));
        Assert.True(FrameLoop.RunUntil(() => Screen() == "GamePlay", 10f));
        Assert.Equal("room_classic", Sfs.room.Name);
        // On joining, the client checks each of the four seats once, in order 0 to 3.
        Assert.Equal(new[] { 0, 1, 2, 3 }, Sent("checkBoxWaiting").Select(d => d.GetInt("boxWaitingId")));
        // Exactly one ready request, and its value is true.
        Assert.True(Sent("readyRequest").Single().GetBool("value"));
    }

    [Fact]
    public void WaitingRoomSeatsUsersAndBotsAndStartsTheMatch()
    {
        EnterGame();
        Click(GAMEPLAY + "WaitMenu/ForegroundPanel/StartButton");
        Assert.Empty(Sent("startGameRequest")); // alone at the table
        // A second client joins the same room, which makes the first check the seats again.
        var other = Host.SmartFox.LogIn(AlbeRixConfig.SfsZone, "77", "room_classic", new Dictionary<string, object> { { "username", "Pepe" }, { "avatar", "" } });
        // Four more seat checks on top of the four sent when joining give eight.
        Assert.True(FrameLoop.RunUntil(() => Sent("checkBoxWaiting").Count == 8, 5f), "seats not checked when a user enters");
        Server("boxWaitingInfoById", "{\"idBoxWaiting\": 1, \"isBot\": false, \"id\": " + other.MySelf.Id + "}");
        List<WaitMenuUserBehaviour> seats = GameObject.Find(GAMEPLAY + "WaitMenu").GetComponentsInChildren<WaitMenuUserBehaviour>().ToList();
        // A free seat has no name, so the placeholder stands in for null.
        Assert.Equal(new[] { "nico", "Pepe", "????????????", "????????????" }, seats.Select(u => u.Name ?? "????????????"));

        // Tapping a free seat asks the server for a bot in it; the bot's name comes from the
        // request.
        Assert.True(Tap(seats[2]));
        Assert.True(FrameLoop.RunUntil(() => Sent("sendBot").Count == 1, 10f), "no bot sent");
        ISFSObject bot = Sent("sendBot")[0];
        Assert.Equal(2, bot.GetInt("idBoxWaiting"));
        Server("botReceived", "{\"idBoxWaiting\": 2, \"userName\": \"" + bot.GetUtfString("userName") + "\", \"avatar\": \"\"}");
        // The seat becomes a bot seat only when the server answers.
        Assert.True(seats[2].IsBot && seats[2].Name == bot.GetUtfString("userName"));
        // Tapping a bot's seat asks to remove that bot by name, and the server's answer frees the
        // seat.
        Assert.True(Tap(seats[2]));
        Assert.Equal(bot.GetUtfString("userName"), Sent("removeBotRequest").Single().GetUtfString("nameBot"));
        Server("botRemoved", "{\"idBoxWaiting\": 2, \"nameBot\": \"" + bot.GetUtfString("userName") + "\"}");
        Assert.True(seats[2].IsFree);

        Click(GAMEPLAY + "WaitMenu/ForegroundPanel/StartButton");
        // With two users seated, the start button sends one request.
        Assert.Single(Sent("startGameRequest"));
        Server("playersList", "{\"playersList\": [" + me + ", 77], \"gamersUsername\": [\"nico\", \"Pepe\"], \"gamersAvatar\": [\"\", \"\"], \"gamersCountries\": [\"ES\", \"ES\"]}");
        Server("startGame", "{}");
        // The wait menu must be gone and the deal popup up before the match counts as started.
        Assert.True(FrameLoop.RunUntil(() => Shown(GAMEPLAY + "DealingPopup") && !Shown(GAMEPLAY + "WaitMenu"), 10f), "match not started");
        Assert.Equal(900, PerpetuousObjectBehaviour.Instance.Account.Credits);
    }

    [Fact]
    public void TheWaitMenuCountsEachSeatOnceWhenAUserEntersAndWhenShownAgain()
    {
        EnterGame();
        var other = Host.SmartFox.LogIn(AlbeRixConfig.SfsZone, "77", "room_classic", new Dictionary<string, object> { { "username", "Pepe" }, { "avatar", "" } });
        Assert.True(FrameLoop.RunUntil(() => Sent("checkBoxWaiting").Count == 8, 5f), "seats not checked when a user enters");
        // Seat info sent again for the same users must not raise the count above two.
        Server("boxWaitingInfoById", "{\"idBoxWaiting\": 0, \"isBot\": false, \"id\": " + Sfs.mySelf.Id + "}");
        Server("boxWaitingInfoById", "{\"idBoxWaiting\": 1, \"isBot\": false, \"id\": " + other.MySelf.Id + "}");
        Assert.Equal(2, GameplayOnlineBehaviour.instance.UsersCount);
        // Once the other user leaves, the count drops to one and the start button sends nothing.
        other.Disconnect();
        FrameLoop.RunFor(0.5f);
        Click(GAMEPLAY + "WaitMenu/ForegroundPanel/StartButton");
        Assert.Empty(Sent("startGameRequest")); // alone at the table again
        Assert.Equal(1, GameplayOnlineBehaviour.instance.UsersCount);

        // Shown again, it hears the server and counts its seats afresh
        GameObject waitMenu = GameObject.Find(GAMEPLAY + "WaitMenu");
        // Disabling and enabling the menu makes it listen again and count its seats from zero.
        waitMenu.SetActive(false);
        waitMenu.SetActive(true);
        Server("boxWaitingInfoById", "{\"idBoxWaiting\": 0, \"isBot\": false, \"id\": " + Sfs.mySelf.Id + "}");
        // The seat is filled again from the server's message after the menu is shown again.
        Assert.Equal("nico", waitMenu.GetComponentsInChildren<WaitMenuUserBehaviour>()[0].Name);
        Click(GAMEPLAY + "WaitMenu/ForegroundPanel/StartButton");
        Assert.Empty(Sent("startGameRequest")); // still alone at the table
        // The count stays at one after the repeated seat message.
        Assert.Equal(1, GameplayOnlineBehaviour.instance.UsersCount);
    }

    [Fact]
    public void DisconnectedPlayersAreKeptInTheRoomsVariable()
    {
        EnterGame();
        // Names are added one at a time to the room variable.
        GameplayOnlineBehaviour.instance.AddDisconnectedUser("Pepe");
        GameplayOnlineBehaviour.instance.AddDisconnectedUser("Lucia");
        FrameLoop.RunFor(0.5f);
        Sfs2X.Entities.Room room = Host.SmartFox.GetRoomByName(AlbeRixConfig.SfsZone, "room_classic");
        // The variable holds each name followed by a semicolon, in the order they were added.
        Assert.Equal("Pepe;Lucia;", room.GetVariable("disconnectedPlayers").GetStringValue());
        GameplayOnlineBehaviour.instance.RemoveDisconnectedUser("Pepe");
        FrameLoop.RunFor(0.5f);
        // Removing one name keeps the others and their semicolons.
        Assert.Equal("Lucia;", room.GetVariable("disconnectedPlayers").GetStringValue());
    }

    [Fact]
    public void OnOwnTurnOnlyLegalDropsSendAMoveAndTheServersMovePlacesIt()
    {
        StartRound();
        List<Piece> hand = Hand("UserPlayer");
        // The hand keeps the order the server dealt the pieces in.
        Assert.Equal(new[] { 27, 0, 1, 7, 8, 13, 2 }, hand.Select(p => p.Id));
        GameObject left = GameObject.Find(GAMEPLAY + "PlayMenu/Way/WayContainer/NextPieceLeft"), right = GameObject.Find(GAMEPLAY + "PlayMenu/Way/WayContainer/NextPieceRight");

        // The round must open with its first piece, 27, so dragging piece 0 sends no move.
        Assert.True(Host.Drag(hand[1].gameObject, right));
        FrameLoop.RunFor(0.2f);
        Assert.Empty(Sent("moveRequest"));
        // Compared by id, since a rejected drop may put the piece back in another place.
        Assert.Equal(hand.OrderBy(p => p.Id), Hand("UserPlayer").OrderBy(p => p.Id));

        Assert.True(Tap(hand[0]));
        // Selecting the opening piece enables only the right-hand target.
        Assert.True(right.collider.enabled);
        Assert.False(left.collider.enabled);
        Click(GAMEPLAY + "PlayMenu/Way/WayContainer/NextPieceRight");
        ISFSObject move = Sent("moveRequest").Single();
        // The click sends a move; the piece stays in the hand until the server confirms it.
        Assert.Equal(("MOVE", 27, "RIGHT"), (move.GetUtfString("action"), move.GetInt("pieceId"), move.GetUtfString("wayPosition")));

        Server("move", Move(me, "MOVE", 27, "RIGHT", 1));
        // The server's move puts the piece on the line and takes it from the hand, leaving six.
        Assert.Equal(new[] { 27 }, Board().Select(p => p.Id));
        Assert.Equal(6, Hand("UserPlayer").Count);
    }

    [Fact]
    public void WithNoPieceThatFitsTheBoxOpensToStealAndTimeRunningOutForcesAMove()
    {
        StartRound();
        Server("move", Move(me, "MOVE", 27, "RIGHT", 1));
        // After the 6:6 on the right and the opponent's piece 26 on the left, none of the player's
        // pieces fits, so the box opens on the player's turn.
        Server("newTurn", "{\"turn\": 2}");
        Server("move", Move(LUCIA, "MOVE", 26, "LEFT", 2));
        Server("newTurn", "{\"turn\": " + me + "}");
        Assert.True(FrameLoop.RunUntil(() => BoxDeckBehaviour.instance.Opened, 5f), "box not opened");
        Piece oneSix = BoxDeckBehaviour.instance.PiecesList.Single(p => p.Id == 12);
        Assert.True(Tap(oneSix));
        // A tap on a box piece sends a STEAL request with that piece.
        Assert.Equal(("STEAL", 12), (Sent("moveRequest").Last().GetUtfString("action"), Sent("moveRequest").Last().GetInt("pieceId")));
        Server("move", Move(me, "STEAL", 12, "NONE", 3));
        Assert.Contains(oneSix, Hand("UserPlayer"));
        // The box starts with 28 - 14 = 14 pieces, and one steal leaves 13.
        Assert.Equal("13", Text(GAMEPLAY + "PlayMenu/BoxDeck/Cover/Counter/Label"));

        // A countdown of 0 makes the client play for the player: the stolen 1:6 goes to the right.
        Server("countdownTurn", "{\"countdown\": 0}");
        ISFSObject forced = Sent("moveRequest").Last();
        Assert.Equal(("MOVE", 12, "RIGHT"), (forced.GetUtfString("action"), forced.GetInt("pieceId"), forced.GetUtfString("wayPosition")));
    }

    [Fact]
    public void TimeRunningOutWithNothingToStealThatFitsStealsTheWholeBoxThenPasses()
    {
        // The player holds 7 to 13 and the opponent 0 to 6; the opponent opens with piece 0.
        StartRound("7, 8, 9, 10, 11, 12, 13", "0, 1, 2, 3, 4, 5, 6", 0, LUCIA);
        Server("move", Move(LUCIA, "MOVE", 0, "RIGHT", 1));
        Server("newTurn", "{\"turn\": " + me + "}");
        Server("countdownTurn", "{\"countdown\": 0}");
        List<ISFSObject> moves = Sent("moveRequest");
        // Range(14, 14) gives ids 14 to 27: every piece in the box is stolen, in any order.
        Assert.Equal(Enumerable.Range(14, 14), moves.Take(14).Select(m => m.GetInt("pieceId")).OrderBy(id => id));
        // Each of these forced steals is flagged with forceMove.
        Assert.All(moves.Take(14), m => Assert.True(m.GetUtfString("action") == "STEAL" && m.GetBool("forceMove")));
        // After the last steal, one CHECK request passes the turn.
        Assert.Equal("CHECK", moves.Skip(14).Single().GetUtfString("action"));
    }

    [Fact]
    public void SeatsShowNamesLevelsPiecesAndWhoseTurnItIs()
    {
        StartRound();
        const string USER = GAMEPLAY + "PlayMenu/Players/UserPlayer/", LUCIA_SEAT = GAMEPLAY + "PlayMenu/Players/TopOpponentPlayer(Clone)/";
        Assert.Equal(new[] { "nico", "0", "Lucia", "0" }, new[] { Text(USER + "Name"), Text(USER + "MiniProfileGame/Level/Level_number/Level_low"),
            Text(LUCIA_SEAT + "Name"), Text(LUCIA_SEAT + "MiniProfileGame/Level/Level_number/Level_low") });
        // Seven pieces in each hand and 14 left in the box.
        Assert.Equal((7, 7, "14"), (Hand("UserPlayer").Count, Hand("TopOpponentPlayer(Clone)").Count, Text(GAMEPLAY + "PlayMenu/BoxDeck/Cover/Counter/Label")));
        // The player opens, so only the player's timer shows, starting at 15.
        Assert.Equal("15", Text(USER + "MiniProfileGame/Timer/Label"));
        Assert.False(Shown(LUCIA_SEAT + "MiniProfileGame/Timer"));

        // A newTurn with a countdown moves the timer to the opponent's seat with that value.
        Server("newTurn", "{\"turn\": 2, \"countdown\": 10}");
        Assert.False(Shown(USER + "MiniProfileGame/Timer"));
        Assert.Equal("10", Text(LUCIA_SEAT + "MiniProfileGame/Timer/Label"));
        // Off turn, none of the player's pieces can be touched.
        Assert.All(Hand("UserPlayer"), p => Assert.False(p.collider.enabled));
    }

    [Fact]
    public void ScoresSlideInAndOutAndTheHintHidesOnATapOrAfterItsTime()
    {
        StartRound();
        Transform scores = GameObject.Find(GAMEPLAY + "PlayMenu/Scores").transform;
        float y = scores.localPosition.y;
        Click(GAMEPLAY + "PlayMenu/Scores");
        FrameLoop.RunFor(1f);
        // The scores panel slides down by 200 when it is opened; the tolerance allows for float
        // error.
        Assert.Equal(y - 200f, scores.localPosition.y, 1);
        Click(GAMEPLAY + "PlayMenu/Scores");
        FrameLoop.RunFor(1f);
        Assert.Equal(y, scores.localPosition.y, 1);

        // The turn hint shows at the start because the player opens.
        Assert.Equal("¡Es tu turno!", Text(GAMEPLAY + "HelpMessage/Message/Label"));
        Click(GAMEPLAY + "HelpMessage");
        // A tap on the hint hides its message.
        Assert.False(Shown(GAMEPLAY + "HelpMessage/Message"));

        // A new turn for the player shows the hint again.
        Server("newTurn", "{\"turn\": " + me + "}");
        Click(GAMEPLAY + "PlayMenu/Scores");
        Assert.True(Shown(GAMEPLAY + "HelpMessage/Message"));
        System.Threading.Thread.Sleep(3100); // both time out on a real clock
        FrameLoop.RunFor(1.5f);
        // After the wait, the hint has hidden itself and the open scores have slid back.
        Assert.False(Shown(GAMEPLAY + "HelpMessage/Message"));
        Assert.Equal(y, scores.localPosition.y, 1);
    }

    [Fact]
    public void EndOfRoundShowsRoundAndTotalPointsPerPlayer()
    {
        StartRound();
        // For each player id, the last two numbers are the round and total points, as the labels
        // below show.
        Server("endRound", "{\"" + me + "\": [0, 12, 12], \"2\": [1, 0, 0]}");
        Assert.True(FrameLoop.RunUntil(() => Shown(GAMEPLAY + "EndRound"), 5f), "no end of round");
        const string INFO = GAMEPLAY + "EndRound/Foreground/Score/InfoPlayers/InfoPlayer";
        // The round number is shown with two digits.
        Assert.Equal("RONDA 01", Text(GAMEPLAY + "EndRound/Foreground/Round"));
        Assert.Equal(new[] { "nico", "12", "12", "Lucia", "0", "0" }, new[] { Text(INFO + "0/Name"), Text(INFO + "0/RoundPoints"), Text(INFO + "0/TotalPoints"),
            Text(INFO + "1/Name"), Text(INFO + "1/RoundPoints"), Text(INFO + "1/TotalPoints") });
        // With two players, the third info row stays hidden.
        Assert.False(Shown(INFO + "2"));

        Click(GAMEPLAY + "EndRound/Foreground/CloseButton");
        // Closing the round screen goes on to the next deal.
        Assert.True(Shown(GAMEPLAY + "DealingPopup"));
        // The scores panel shows the total of 12 with three digits.
        Assert.Equal("012", Text(GAMEPLAY + "PlayMenu/Scores/Grid/InfoPlayer0/Points"));
    }

    [Fact]
    public void EndOfGameShowsTheRankingTakesTheRewardsAndGoesBackToTheLobby()
    {
        StartRound();
        Server("endRound", "{\"" + me + "\": [0, 105, 105], \"2\": [1, 20, 20]}");
        Server("endGame", "{}");
        Click(GAMEPLAY + "EndRound/Foreground/CloseButton");
        const string PANEL = GAMEPLAY + "EndGame/ForegroundPanel/";
        // The marker sits on the first row, which holds the player who won.
        Assert.True(Shown(PANEL + "Score/InfoPlayers/InfoPlayer0/marker"));
        Assert.Equal(new[] { "1", "¡Felicidades! Has ganado la partida.", "nico", "105", "Lucia", "20" }, new[] { Text(PANEL + "Position"), Text(PANEL + "Result"),
            Text(PANEL + "Score/InfoPlayers/InfoPlayer0/Name"), Text(PANEL + "Score/InfoPlayers/InfoPlayer0/TotalPoints"),
            Text(PANEL + "Score/InfoPlayers/InfoPlayer1/Name"), Text(PANEL + "Score/InfoPlayers/InfoPlayer1/TotalPoints") });
        // GetRewards: the winner's jackpot (one player in the room x the price 100) and the number-one achievement
        System.Func<string, int> owned = id => (int)((Dictionary<string, object>)((Dictionary<string, object>)MiniJSON.JsonDecode(Host.Backend.Handle(
            new Dictionary<string, string> { { "action", "GetUserInfo" }, { "userId", me.ToString() }, { "objectIds", id } })))["message"])[id + "/amount"];
        // Rewards reach the backend asynchronously, so the test waits for them.
        Assert.True(FrameLoop.RunUntil(() => owned("20") == 1, 5f), "no rewards");
        // The amount of object "1" read after the rewards.
        Assert.Equal(1000, owned("1"));

        Click(PANEL + "LobbyButton");
        // The lobby button rejoins the SmartFox lobby room.
        Assert.True(FrameLoop.RunUntil(() => Sfs.room.Name == "Lobby" && Sfs.State == SFS.SFSState.JOINED, 5f), "not back in the lobby");
        // The gameplay screen itself is destroyed on leaving.
        Assert.Null(GameObject.Find(GAMEPLAY.TrimEnd('/')));
    }

    [Fact]
    public void AWonMatchAddsItsExperienceToThePointsAndCrossingALevelShowsTheLevelUpRewards()
    {
        // Rosa of the seed data: 1.995 points, level 1; the 6:6 she plays is worth 10
        var login = (Dictionary<string, object>)MiniJSON.JsonDecode(Host.Backend.Handle(new Dictionary<string, string> { { "action", "DoLogin" }, { "user_or_mail", "Rosa" }, { "password", "rosa1234" } }));
        // With me set, EnterLobby logs in as this seed-data user instead of creating one.
        me = (int)((Dictionary<string, object>)login["message"])["userId"];
        // The name must match that user for the seat and ranking labels.
        nick = "Rosa";
        StartRound();
        // This piece's 10 points are the match's experience.
        Server("move", Move(me, "MOVE", 27, "RIGHT", 1));
        Server("endRound", "{\"" + me + "\": [0, 110, 110], \"2\": [1, 20, 20]}");
        Server("endGame", "{}");
        Click(GAMEPLAY + "EndRound/Foreground/CloseButton");
        const string POPUP = "PerpetuousObject/Screens/RewardsPopup(Clone)/Popup/";
        Assert.True(FrameLoop.RunUntil(() => Shown(POPUP + "Rewards/Grid/01_Tickets") && Text(POPUP + "Rewards/Grid/01_Tickets/Amount") != "", 10f), "no level-up rewards");
        // Level 2 is reached, its rewards are listed, and the HUD level shows 2.
        Assert.Equal(new[] { "2", "+200", "+1", "2" }, new[] { Text(POPUP + "LevelUp/Level/LevelLabel"), Text(POPUP + "Rewards/Grid/00_Toros/Amount"),
            Text(POPUP + "Rewards/Grid/01_Tickets/Amount"), Text("HUD/SocialButtons/MiniProfile/XP/Label") });
        var info = (Dictionary<string, object>)MiniJSON.JsonDecode(Host.Backend.Handle(new Dictionary<string, string> { { "action", "GetUserInfo" }, { "userId", me.ToString() }, { "objectIds", "2" } }));
        // 1995 + 10 = 2005, which crosses into level 2.
        Assert.Equal(2005, ((Dictionary<string, object>)info["message"])["2/amount"]); // the ranking's experience
        Transform rewards = GameObject.Find(GAMEPLAY + "EndGame/ForegroundPanel/Rewards/Rewards").transform;
        Assert.Equal("+10", rewards.GetChild(0).Find("Amount").GetComponent<UILabel>().text); // the experience earned
        // The achievement stat is set once the end-of-game checks have run.
        Assert.True(FrameLoop.RunUntil(() => GameStats.Instance.Get("number_one") == 1f, 5f), "achievements not checked");

        // The next match at the table starts with no experience and no rewards of the last one
        GameplayOnlineBehaviour.instance.GoToWait();
        // A new start at the same table must clear the previous match's state.
        Server("startGame", "{}");
        Assert.True(FrameLoop.RunUntil(() => Shown(GAMEPLAY + "DealingPopup"), 10f), "no dealing");
        // Experience is back at 0 and the old reward items are gone.
        Assert.Equal((0, 0), (GameplayOnlineBehaviour.instance.Exp, rewards.childCount));
    }

    [Fact]
    public void AMissedMoveIsAskedForAndTheLostMovesAreReplayed()
    {
        StartRound();
        // A move numbered 2 when the client has seen none reveals a gap.
        Server("move", Move(LUCIA, "MOVE", 26, "LEFT", 2));
        // The client asks for the moves after the last one it received, here 0, and doesn't place
        // the out-of-order piece.
        Assert.Equal(0, Sent("lostMovesRequest").Single().GetInt("lastMoveReceived"));
        Assert.Empty(Board());
        Server("lostMoves", "{\"moves\": [" + Move(me, "MOVE", 27, "RIGHT", 1) + ", " + Move(LUCIA, "MOVE", 26, "LEFT", 2) + "]}");
        // The replayed moves are placed in the order they are listed.
        Assert.Equal(new[] { 27, 26 }, Board().Select(p => p.Id));
        // Each hand has lost the piece it played: 7 - 1 = 6.
        Assert.Equal((6, 6), (Hand("UserPlayer").Count, Hand("TopOpponentPlayer(Clone)").Count));
    }

    [Fact]
    public void TheLineTurnsUpwardsAtTheRightEdgeOfTheTable()
    {
        StartRound();
        NextPosition right = GameObject.Find(GAMEPLAY + "PlayMenu/Way/WayContainer/NextPieceRight").GetComponent<NextPosition>();
        int total = 0;
        // Five pieces are laid to the right, numbered 1 to 5.
        foreach (var (player, piece) in new[] { (me, 27), (LUCIA, 26), (LUCIA, 25), (LUCIA, 23), (LUCIA, 22) })
            Server("move", Move(player, "MOVE", piece, "RIGHT", ++total));
        // After five pieces the right end still runs to the right, with value 4.
        Assert.Equal((NextPosition.direction_t.RIGHT, 4), (right.Direction, right.Value));
        float y = right.transform.localPosition.y;
        Server("move", Move(LUCIA, "MOVE", 24, "RIGHT", ++total));
        // The sixth piece turns the line upward, with value 6.
        Assert.Equal((NextPosition.direction_t.UP, 6), (right.Direction, right.Value));
        // The next right-hand target moves up with the turn.
        Assert.True(right.transform.localPosition.y > y);
    }
}
