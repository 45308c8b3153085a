/*
 * Drives the ranking, profile, achievements, rewards and slot-machine screens through the built
 * scene, using the host's backend handler to seed users and to read back what was stored. The
 * static helpers build on each other. Backend sends a key/value request and unwraps the reply.
 * User and Give create and credit accounts. Start records a backend login, keeps the login and
 * waits for the account to load. StartAtProfile and OpenRanking then click through the HUD.
 * Assertions poll with FrameLoop.RunUntil because screens and backend replies arrive over later
 * frames, and row lists are ordered by child name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The ranking jobs from the start: a kept login, the HUD's profile button, then the screens.</summary>
public class RankingTests : GameTest
{
    /// <summary>
    /// Each path constant ends in '/', so a child name can be appended directly for
    /// GameObject.Find.
    /// </summary>
    private const string SCREENS = "PerpetuousObject/Screens/";
    private const string PROFILE = SCREENS + "ProfileMenu(Clone)/Inner/";
    private const string RANKING = SCREENS + "RankingMenu(Clone)/";
    private const string BUTTONS = RANKING + "Ranking Panel/Center Anchor/";


    /// <summary>
    /// One rewards test registers a log callback, so it is cleared here before base disposal so
    /// that it does not run during later tests.
    /// </summary>
    public override void Dispose() { Application.RegisterLogCallback(null); base.Dispose(); }

    /// <summary>
    /// Reads the arguments as alternating key and value, so an odd count throws on the last key and
    /// a repeated key keeps its last value. The reply is JSON from Host.Backend.Handle, and the
    /// casts assume it holds a "message" object.
    /// </summary>
    private static Dictionary<string, object> Backend(params string[] pairs)
    {
        var p = new Dictionary<string, string>();
        // For example, ("action", "GetUserInfo", "userId", "5") becomes { action: GetUserInfo,
        // userId: 5 }.
        for (int i = 0; i < pairs.Length; i += 2) p[pairs[i]] = pairs[i + 1];
        var reply = (Dictionary<string, object>)MiniJSON.JsonDecode(Host.Backend.Handle(p));
        return (Dictionary<string, object>)reply["message"];
    }

    /// <summary>A registered user with these experience points.</summary>
    private static int User(string name, int points) { return Give(CreateUser(name, "secret"), "experience_DominoFun", points); }

    /// <summary>
    /// Sends objectAction "set", so the amount replaces any earlier value rather than adding to it.
    /// Zero or negative amounts send nothing, leaving the object absent. The user id is returned to
    /// allow chaining, as in Give(User(...), ...).
    /// </summary>
    private static int Give(int userId, string progId, int amount)
    {
        if (amount > 0) Backend("action", "NotifyObjectAction", "entityId", userId.ToString(), "progId", progId, "amount", amount.ToString(), "objectAction", "set");
        return userId;
    }

    /// <summary>
    /// Takes the first object GetEntityObjects returns for this progId. An empty list reads as 0,
    /// so a missing object and a zero amount look the same.
    /// </summary>
    private static int Amount(int userId, string progId)
    {
        var objects = (List<object>)Backend("action", "GetEntityObjects", "entityId", userId.ToString(), "objects", progId)["objects"];
        return objects.Count == 0 ? 0 : (int)((Dictionary<string, object>)objects[0])["amount"];
    }

    /// <summary>Starts the game with the user kept logged in (once the account is loaded), not the first login of the day.</summary>
    private static PerpetuousObjectBehaviour Start(int userId)
    {
        // A backend login is recorded before the scene exists. The slot-machine test skips this
        // step and gets the first-login popup.
        Backend("action", "NotifyLogin", "userId", userId.ToString());
        KeepLoggedIn(userId);
        PerpetuousObjectBehaviour game = Host.BuildScene();
        // Allows up to 30 s for the account to reach Loaded, then runs one more second of frames
        // before any click.
        Assert.True(FrameLoop.RunUntil(() => game.Account.State == AccountBehaviour.AccountState.Loaded, 30f));
        FrameLoop.RunFor(1f);
        return game;
    }

    /// <summary>Starts as the user and opens the profile with the HUD's button.</summary>
    private static AccountBehaviour StartAtProfile(int userId)
    {
        PerpetuousObjectBehaviour game = Start(userId);
        // Click returns an empty string when the click landed. The slot-machine test shows it
        // returns a "disabled: path" line when the button is disabled.
        Assert.Equal("", Click("HUD/ProfileButton"));
        Assert.Equal("ProfileMenu", Screen());
        return game.Account;
    }

    private static void OpenRanking(int userId)
    {
        StartAtProfile(userId);
        // The ranking button sits under the profile's Inner object, so the profile must be open
        // first.
        Click(PROFILE + "buttonRanking");
        Assert.Equal("RankingMenu", Screen());
    }

    /// <summary>The screen or popup asked for is shown.</summary>
    private bool Asked(string name)
    {
        // Compares against whatever Screen() reports, so it serves for popups such as MessagePopup
        // and FriendProfile as well as full screens.
        return Screen() == name;
    }

    private static GameObject Find(string path) { return GameObject.Find(path); }

    private static string Text(string path) { return Find(path).GetComponent<UILabel>().text; }

    private static List<Transform> Children(string path)
    {
        Transform parent = Find(path).transform;
        // Children are sorted by name rather than sibling index, so index 0 is the alphabetically
        // first child.
        return Enumerable.Range(0, parent.childCount).Select(i => parent.GetChild(i)).OrderBy(t => t.name).ToList();
    }

    private static List<string> Rows(string field = "Nick")
    {
        // Reads the UILabel under each grid row at the given child path. "Nick" gives names and
        // "Position/Label" gives rank numbers; a row lacking that child throws.
        return Children(RANKING + "Clipped Panel/Users Grid").Select(t => t.Find(field).GetComponent<UILabel>().text).ToList();
    }

    /// <summary>Waits for the page to hold these rows, each row done loading.</summary>
    private static bool Loaded(params string[] nicks)
    {
        GetRanking grid = Find(RANKING + "Clipped Panel/Users Grid").GetComponent<GetRanking>();
        // Both conditions must hold in the same frame: GetRanking no longer loading and the nick
        // sequence exactly equal, within 10 s.
        return FrameLoop.RunUntil(() => !grid.Loading && Rows().SequenceEqual(nicks), 10f);
    }

    [Fact]
    public void RankingListShowsThePlayersInPointsOrderPageByPage()
    {
        // i = 1..7 gives 99000 down to 93000 points, so R1 ranks first and R7 seventh. "Me" with 0
        // points is given nothing.
        for (int i = 1; i <= 7; i++) User("R" + i, 100000 - i * 1000);
        OpenRanking(User("Me", 0));
        // Pages hold five rows. The failure message lists the rows actually shown.
        Assert.True(Loaded("R1", "R2", "R3", "R4", "R5"), string.Join(",", Rows()));
        Click(BUTTONS + "Next Button");
        // Page two holds R6, R7 and then the three further users the test expects after them, at
        // positions 6 to 10.
        Assert.True(Loaded("R6", "R7", "Lucia", "Sofia", "Marcos"), string.Join(",", Rows()));
        Assert.Equal(new[] { "6", "7", "8", "9", "10" }, Rows("Position/Label"));
        Click(BUTTONS + "Previous Button");
        Assert.True(Loaded("R1", "R2", "R3", "R4", "R5"), string.Join(",", Rows()));

        // Without points there is no own position
        Click(BUTTONS + "My Position Button");
        // Find returns null until the WithoutScore object is created, so it is polled for up to 5
        // s.
        Assert.True(FrameLoop.RunUntil(() => Find(RANKING + "WithoutScore") != null, 5f));
    }

    [Fact]
    public void SearchAddsTheMatchingUsersAndAnUnknownNickAsksForTheNoUserFoundPopup()
    {
        // Both nicks start with "Zorr" while the typed search is lowercase "zorr". Both must be
        // listed, Zorro (3000) before Zorrito (200).
        User("Zorro", 3000);
        User("Zorrito", 200);
        OpenRanking(User("Me", 10));
        // The host command types the text after the field path into the Look For field.
        Host.Execute("type " + BUTTONS + "Look For zorr");
        Click(BUTTONS + "Search Button");
        Assert.True(Loaded("Zorro", "Zorrito"), string.Join(",", Rows()));

        Host.Execute("type " + BUTTONS + "Look For nobody");
        Click(BUTTONS + "Search Button");
        // A nick matching no user must bring up MessagePopup rather than an empty page.
        Assert.True(FrameLoop.RunUntil(() => Asked("MessagePopup"), 5f));
    }

    [Fact]
    public void MyPositionLoadsThePageHoldingTheOwnRow()
    {
        // P1..P6 get 99000..94000, and Me at 50000 ranks 7th: the second row of page two, which
        // holds positions 6 to 10.
        for (int i = 1; i <= 6; i++) User("P" + i, 100000 - i * 1000);
        OpenRanking(User("Me", 50000));
        Assert.True(Loaded("P1", "P2", "P3", "P4", "P5"), string.Join(",", Rows()));
        Click(BUTTONS + "My Position Button");
        Assert.True(Loaded("P6", "Me", "Lucia", "Sofia", "Marcos"), string.Join(",", Rows()));
        // Index 1 of the position labels is Me's row, so it must read "7".
        Assert.Equal("7", Rows("Position/Label")[1]);
    }

    [Fact]
    public void MyPositionAsksAGuestToJoin()
    {
        // An anonymous registration makes a guest, and its id is read from the reply's message.
        var guest = Backend("action", "CreateUser", "register", "anonymous", "username", "Guest");
        OpenRanking((int)guest["userId"]);
        Click(BUTTONS + "My Position Button");
        // Checked right after the click with no frame loop, so the popup must be open by the time
        // Click returns.
        Assert.True(Asked("MessagePopup"));
    }

    [Fact]
    public void RankingRowShowsThatUsersDataAndOpensTheirProfile()
    {
        // 99999 points places Top first. The country GB is for the flag, and one friends
        // achievement gives the achievements count.
        int top = User("Top", 99999);
        Backend("action", "SetUserInfo", "userId", top.ToString(), "country", "GB");
        Give(top, "achievement_friends_DominoFun", 1);
        OpenRanking(User("Me", 10));
        // Only the first row is inspected, so this waits on it alone instead of using Loaded.
        Assert.True(FrameLoop.RunUntil(() => Rows().FirstOrDefault() == "Top", 10f));
        Transform row = Children(RANKING + "Clipped Panel/Users Grid")[0];
        Assert.Equal("1", row.Find("Position/Label").GetComponent<UILabel>().text);
        // Only the start and the localized ending are checked, leaving open how the number is
        // formatted in between.
        Assert.StartsWith("99", row.Find("Points").GetComponent<UILabel>().text);
        Assert.EndsWith(CyteTec.Localization.Localization.Localize("PUNTOS"), row.Find("Points").GetComponent<UILabel>().text);
        // With 1000 points per level (GetLevel(2500) is 2.5), 99999 gives 99.999, shown as "99".
        Assert.Equal("99", row.Find("Avatar/Level/Label").GetComponent<UILabel>().text);
        Assert.Equal("1", row.Find("Achivements/Label").GetComponent<UILabel>().text);
        // The flag texture arrives later than the row text, so it is polled for up to 5 s.
        Assert.True(FrameLoop.RunUntil(() => row.Find("Avatar/Bandera").GetComponent<UITexture>().mainTexture != null, 5f), "no flag");

        // The row is clicked through its own name under the grid.
        Click(RANKING + "Clipped Panel/Users Grid/" + row.name);
        Assert.True(FrameLoop.RunUntil(() => Asked("FriendProfile"), 5f));
    }

    [Fact]
    public void ProfileShowsTheUserAndAPickedFlagIsSaved()
    {
        // 2500 points is level 2.5, shown as "2", and one first-game achievement makes the count
        // "1".
        int me = Give(User("Me", 2500), "achievement_firstgame_DominoFun", 1);
        AccountBehaviour account = StartAtProfile(me);
        Assert.Equal("Me", Text(PROFILE + "Profile/Name/Label"));
        Assert.Equal("2", Text(PROFILE + "Profile/Level/Label"));
        // 1000 is the credit amount a new user starts with, as the service test also reads. It is
        // formatted by AlbeRixConsts.ToStringInt and followed by a fixed suffix.
        Assert.Equal(AlbeRixConsts.ToStringInt(1000) + " \u2260", Text(PROFILE + "Coins/Label"));
        Assert.Equal("1", Text(PROFILE + "Achievements/lblNumLogros"));

        // The flag picker exists only after the flag is clicked and is removed again once a flag
        // is picked.
        Assert.Null(Find(PROFILE + "BanderaRoot"));
        Click(PROFILE + "Profile/Bandera");
        Assert.Equal(4, Children(PROFILE + "BanderaRoot/BanderaPanel/BanderaGrid").Count);
        Click(PROFILE + "BanderaRoot/BanderaPanel/BanderaGrid/Bandera3");
        // Picking Bandera3 must store "GB" on the backend, and the account's cached "country" must
        // then agree.
        Assert.True(FrameLoop.RunUntil(() => (string)Backend("action", "GetUserInfo", "userId", me.ToString())["country"] == "GB", 5f));
        Assert.Equal("GB", account.GetValue("country"));
        Assert.Null(Find(PROFILE + "BanderaRoot"));
    }

    [Fact]
    public void ProfileShortcutsOpenAchievementsCoinsShopAndLanguageSelection()
    {
        StartAtProfile(User("Me", 10));
        Click(PROFILE + "Achievements");
        Assert.Equal("AchievementsMenu", Screen());
        // Each shortcut left the profile, so the HUD button reopens it before the next one is
        // tried.
        Click("HUD/ProfileButton");
        Click(PROFILE + "Coins");
        Assert.True(Asked("ShopCoinsMenu"));
        Click("HUD/ProfileButton");
        Click(PROFILE + "buttonLanguage");
        Assert.True(Asked("LanguageSelectionMenu"));
    }

    [Fact]
    public void AchievementsLightTheOwnOnesAndListFriendsWithTheirs()
    {
        int me = Give(User("Me", 10), "achievement_firstgame_DominoFun", 1);
        // Me owns the first-game achievement and the friend owns number-one. The friendship is
        // requested and then accepted through the returned interactionId.
        int friend = Give(User("Amigo", 1500), "achievement_numberone_nombre_DominoFun", 1);
        var request = Backend("action", "InteractionRequest", "userId", me.ToString(), "interactionType", "friendship", "user2Id", friend.ToString());
        Backend("action", "InteractionUpdate", "interactionId", request["interactionId"].ToString(), "interactionResponse", "accepted");
        StartAtProfile(me);
        Click(PROFILE + "Achievements");
        const string MENU = SCREENS + "AchievementsMenu(Clone)/";
        var own = Children(MENU + "Own Root/OwnClippingPanel/Grid");
        // Three own items are listed. Only FIRST MATCH is owned, so its icon has alpha 1 while the
        // others use the dimmed value, compared to 3 decimals.
        Assert.Equal(3, own.Count);
        foreach (Transform item in own)
        {
            bool owned = item.Find("Info/Title").GetComponent<UILabel>().text == "FIRST MATCH";
            Assert.Equal(owned ? 1f : 0.4941176f, item.Find("Icon").GetComponent<UISprite>().alpha, 3);
        }

        // The friends list loads remotely, so the friend's nick label is awaited and the "No
        // Friends" object must be absent.
        Click(MENU + "FramePanel/Left Options/Friends Achivements");
        Assert.True(FrameLoop.RunUntil(() => Find(MENU + "FriendsRoot/FriendsClippingPanel/Grid/FriendRoot(Clone)/Friend/Nick/Label") != null, 10f));
        Assert.Null(Find(MENU + "FriendsRoot/No Friends"));
        Assert.Equal("Amigo", Text(MENU + "FriendsRoot/FriendsClippingPanel/Grid/FriendRoot(Clone)/Friend/Nick/Label"));
        // The friend's 1500 points is level 1.5, shown as "1".
        Assert.Equal("1", Text(MENU + "FriendsRoot/FriendsClippingPanel/Grid/FriendRoot(Clone)/Friend/Level/Label"));
        var theirs = Children(MENU + "FriendsRoot/FriendsClippingPanel/Grid/FriendRoot(Clone)/Friend Achivements/Achivements Clipping Panel/Achivements Grid");
        // Only the friend's own achievement is listed, not the viewer's.
        Assert.Equal(new[] { "Number one" }, theirs.Select(t => t.Find("Title/Label").GetComponent<UILabel>().text));
        Click(MENU + "FriendsRoot/FriendsClippingPanel/Grid/FriendRoot(Clone)/Friend");
        Assert.True(FrameLoop.RunUntil(() => Asked("FriendProfile"), 5f));
    }

    [Fact]
    public void PointsReachingNewLevelsShowEachLevelsRewardsAndNoteTheLevel()
    {
        // 900 points is level 0.9. Adding 1200 reaches 2100, crossing levels 1 and 2, and each
        // shows in turn.
        int me = User("Me", 900);
        PerpetuousObjectBehaviour game = Start(me);
        game.Account.AddXP(1200);
        const string POPUP = SCREENS + "RewardsPopup(Clone)/Popup/";
        // Reward amounts fill in after the popup appears, so this waits for the tickets amount to
        // be non-empty.
        Assert.True(FrameLoop.RunUntil(() => Find(POPUP + "Rewards/Grid/01_Tickets") != null && Text(POPUP + "Rewards/Grid/01_Tickets/Amount") != "", 10f));
        Assert.Equal("1", Text(POPUP + "LevelUp/Level/LevelLabel"));
        Assert.Equal("+" + AlbeRixConsts.ToStringInt(200), Text(POPUP + "Rewards/Grid/00_Toros/Amount"));
        Assert.Equal(CyteTec.Localization.Localization.Localize("reward_coins"), Text(POPUP + "Rewards/Grid/00_Toros/Text"));
        // Each shown level adds its 200-coin reward and records lastlevel: credits go 1000 → 1200
        // with level 1, then → 1400 with level 2.
        Assert.True(FrameLoop.RunUntil(() => Amount(me, "lastlevel_DominoFun") == 1, 5f));
        Assert.Equal(1200, Amount(me, "credits"));

        // Accept moves on to the next crossed level. After the last one, Accept closes the popup.
        Click(POPUP + "Accept Button");
        Assert.True(FrameLoop.RunUntil(() => Text(POPUP + "LevelUp/Level/LevelLabel") == "2", 10f));
        Assert.True(FrameLoop.RunUntil(() => Amount(me, "lastlevel_DominoFun") == 2 && Amount(me, "credits") == 1400, 5f));
        Click(POPUP + "Accept Button");
        Assert.True(FrameLoop.RunUntil(() => Find(POPUP) == null, 5f));
    }

    [Fact]
    public void RewardsLaunchedAtALevelShowItAndGoOnFromTheNextOne()
    {
        int me = User("Me", 10);
        Start(me);
        // Launch with { 2, 3 } shows level 2 first with the launch state at Show. Accept then
        // moves to level 3.
        var rewards = Menus.GoToPopup("RewardsPopup").GetComponent<RewardsBehaviour>();
        ((CyteTec.Concurrent.ILaunchable)rewards).Launch(new object[] { 2, 3 });
        Transform label = rewards.transform.Find("Popup/LevelUp/Level/LevelLabel");
        Assert.True(FrameLoop.RunUntil(() => label.GetComponent<UILabel>().text == "2", 10f));
        Assert.Equal(CyteTec.Concurrent.LaunchState.Show, ((CyteTec.Concurrent.ILaunchObserver)rewards).GetState());

        Click(SCREENS + "RewardsPopup(Clone)/Popup/Accept Button");
        Assert.True(FrameLoop.RunUntil(() => label.GetComponent<UILabel>().text != "2", 10f));
        Assert.Equal("3", label.GetComponent<UILabel>().text);
    }

    [Fact]
    public void RewardsRequestsThatFailEndTheLaunchAndTheLevelUpPopupQuietly()
    {
        int me = User("Me", 900);
        Start(me);
        var exceptions = new List<string>();
        // Collects only Exception-type log entries. Dispose removes this callback.
        Application.RegisterLogCallback((text, trace, type) => { if (type == LogType.Exception) exceptions.Add(text); });
        // With the backend stopped, every rewards request fails, yet the launch must still reach
        // Finished within 20 s.
        Host.Backend.Stop();
        var rewards = Menus.GoToPopup("RewardsPopup").GetComponent<RewardsBehaviour>();
        ((CyteTec.Concurrent.ILaunchable)rewards).Launch(new object[] { 0, 0 });
        Assert.True(FrameLoop.RunUntil(() => ((CyteTec.Concurrent.ILaunchObserver)rewards).GetState() == CyteTec.Concurrent.LaunchState.Finished, 20f));

        // A direct level-awards request against the stopped backend must log no exception over 5
        // s.
        rewards.GetAwardsByLevel(0, 1);
        FrameLoop.RunFor(5f);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void AStickerRewardThatCompletesItsCollectionGivesTheCollection()
    {
        int me = User("Me", 10);
        Start(me);
        GameObject popup = Menus.GoToPopup("RewardsPopup");
        // SendMessage invokes GetAwardsByVIP by name. The Vip section appearing marks that the
        // awards were handled.
        popup.SendMessage("GetAwardsByVIP");
        Assert.True(FrameLoop.RunUntil(() => Find(SCREENS + "RewardsPopup(Clone)/Popup/Vip") != null, 10f));
        Assert.Equal(1, Amount(me, "sticker_domino_1"));
        // The sticker must be stored first, and the collection object follows it.
        Assert.True(FrameLoop.RunUntil(() => Amount(me, "collection_domino") == 1, 10f));
    }

    [Fact]
    public void FenroRelGivesLevelProgressAndFlagUrl()
    {
        PerpetuousObjectBehaviour game = Host.BuildScene();
        // The FenroRel lookups are called only after remote game info has loaded.
        Assert.True(FrameLoop.RunUntil(() => game.GameInfo.State == GameInfoBehaviour.GameInfoState.LoadedRemote, 30f));
        Assert.Equal(2.5f, FenroRel.GetLevel(2500));
        // 2500 points is level 2.5, and progress is its fractional part, 0.5.
        Assert.Equal(0.5f, FenroRel.GetProgress(2500), 3);
        Assert.Equal("http://assets.example/assets/upload/ES_109x77.png", FenroRel.GetFlagUrl("es"));
        // The country code is uppercased ("es" → ES), while an unknown code or null falls back to
        // the same default flag file.
        Assert.Equal("http://assets.example/assets/upload/XX_109x77.png", FenroRel.GetFlagUrl("ZZ"));
        Assert.Equal("http://assets.example/assets/upload/XX_109x77.png", FenroRel.GetFlagUrl(null));
    }

    [Fact]
    public void FirstLoginOfTheDayOpensTheSlotMachineWhosePrizeIsGiven()
    {
        // With no backend login recorded and no kept login, logging in through the scene opens the
        // daily slot machine.
        int me = CreateUser("Me", "secret");
        PerpetuousObjectBehaviour game = Host.BuildScene();
        game.LogIn(me);
        const string POPUP = SCREENS + "PopupSlotMachine(Clone)/Popup/";
        Assert.True(FrameLoop.RunUntil(() => Find(POPUP + "Spin") != null, 30f));
        var prizes = Find(SCREENS + "PopupSlotMachine(Clone)").GetComponent<PopupSlotMachineBehaviour>().prizes;
        // Records each distinct prize progId's amount before the spin, so the gain can be checked
        // whichever prize comes up.
        var before = prizes.Select(p => p.progId).Distinct().ToDictionary(p => p, p => Amount(me, p));

        Click(POPUP + "Spin");
        // A second click while spinning reports the button as disabled, so a spin cannot start
        // twice.
        Assert.Equal("disabled: " + POPUP + "Spin\n", Click(POPUP + "Spin"));
        Assert.True(FrameLoop.RunUntil(() => Find(POPUP + "Prize/Reward(Clone)") != null, 15f));
        // The reel's selected index picks the prize. Both the backend and the account cache must
        // show the earlier amount plus prize.amount.
        var prize = prizes[Find(POPUP + "Reel").GetComponent<Slot>().GetItemSelected()];
        Assert.Equal(before[prize.progId] + prize.amount, Amount(me, prize.progId));
        Assert.Equal(Amount(me, prize.progId), game.Account.GetUserObjectAmount(prize.progId));
        Click(POPUP + "Close");
        Assert.True(FrameLoop.RunUntil(() => Find(POPUP) == null, 5f));
    }

    [Fact]
    public void SlotMachineReelAtTheLeastSpeedRollsItsTimeBeforeItStops()
    {
        Slot reel = new GameObject("Reel").AddComponent<Slot>();
        reel.SlotItemsCount = 5;
        reel.SlotItemsHeight = 100;
        reel.ConfigSpeed = 100;                                     // the least speed: no slowing down to do
        // stoppedAfter stays -1 until the static onFinish event fires, and it then holds the
        // seconds since StartRolling.
        float start = Time.time, stoppedAfter = -1;
        System.EventHandler<System.EventArgs> stopped = (sender, args) => stoppedAfter = Time.time - start;
        // onFinish is static, so the handler is removed in finally to keep it out of later tests.
        Slot.onFinish += stopped;
        try
        {
            reel.StartRolling();
            Assert.True(FrameLoop.RunUntil(() => stoppedAfter >= 0, 15f), "never stopped");
            // Even with no slowing down to do, the reel must roll for at least ConfigRollingTime.
            Assert.True(stoppedAfter >= reel.ConfigRollingTime, "stopped after " + stoppedAfter + " s");
        }
        finally { Slot.onFinish -= stopped; }
    }
}
