/*
 * Drives the game's account screens as a user would. Each test starts the scene through the
 * GameTest helpers, clicks and types into objects found by their hierarchy paths, and runs the
 * frame loop until a screen or account state appears. It then checks both what the screen shows
 * and what the backend stores. The private helpers build on each other: Start brings up the first
 * screen, ToPrelogin confirms the language, and LogIn and PlayAsGuest continue from ToPrelogin.
 * Backend and UserInfo send requests straight to the host's backend handler, without the UI, to
 * read stored user data.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The account jobs, from the start as a user at the host.</summary>
public class AccountTests : GameTest
{
    /// <summary>
    /// Root of every screen path. POPUP extends it to the message popup's front panel, whose
    /// Warning Label and buttons many tests read and click.
    /// </summary>
    private const string S = "PerpetuousObject/Screens/";
    private const string POPUP = S + "MessagePopup(Clone)/Popup/FrontPanel/";

    public override void Dispose()
    {
        FB.Logout();
        base.Dispose();
    }

    /// <summary>
    /// Builds the scene and runs 0.2 s of frames so that the first screen is up before any click.
    /// On a first run that screen is the language menu.
    /// </summary>
    private static PerpetuousObjectBehaviour Start()
    {
        PerpetuousObjectBehaviour game = StartGame();
        FrameLoop.RunFor(0.2f);
        return game;
    }

    /// <summary>First run: the language confirmed as it is, on to MenuPrelogin.</summary>
    private static PerpetuousObjectBehaviour ToPrelogin()
    {
        PerpetuousObjectBehaviour game = Start();
        // Confirms without picking a language, so the default one stays. The Spanish texts
        // asserted in later tests rest on this.
        Click(S + "LanguageSelectionMenu(Clone)/FrontPanel/ConfirmButton");
        Assert.Equal("MenuPrelogin", Screen());
        return game;
    }

    /// <summary>
    /// Sends a type command to the host for a path under Screens. An empty reply is the only result
    /// the test accepts.
    /// </summary>
    private static void Type(string path, string text) { Assert.Equal("", Host.Execute("type " + S + path + " " + text)); }

    /// <summary>
    /// GameObject.Find returns null for an absent object, so this throws a NullReferenceException
    /// instead of returning a text.
    /// </summary>
    private static string Text(string path) { return GameObject.Find(path).GetComponent<UILabel>().text; }

    /// <summary>
    /// GameObject.Find only finds active objects, so this is false for a deactivated object as well
    /// as for a missing one.
    /// </summary>
    private static bool Shown(string path) { return GameObject.Find(path) != null; }

    /// <summary>A popup root (wait popup, progress HUD) on screen: active, not pushed behind the camera.</summary>
    private static bool Shown(Component popup) { return popup.gameObject.activeInHierarchy && popup.transform.localPosition.z < PerpetuousObjectBehaviour.Instance.ConfigMenus.ZHidden; }

    /// <summary>Runs until the screen shows; the daily prize popup of a first login of the day is closed on the way, as a player does.</summary>
    private static void WaitFor(string screen)
    {
        // Each frame first closes a daily prize popup and then compares the screen. After 15 s the
        // failure message names the screen that was reached instead.
        Assert.True(FrameLoop.RunUntil(() =>
        {
            CloseDailyPrize(screen);
            return Screen() == screen;
        }, 15f), "no " + screen + " but " + Screen());
        // The predicate is never true, so this runs to its one-second limit. A daily prize that
        // opens just after the screen arrives is closed as well.
        FrameLoop.RunUntil(() => { CloseDailyPrize(screen); return false; }, 1f);
    }

    private static void CloseDailyPrize(string unless)
    {
        // Skipped when the caller is waiting for PopupSlotMachine itself, as the login test does
        // before MainMenu.
        if (unless != "PopupSlotMachine" && Screen() == "PopupSlotMachine") Click(S + "PopupSlotMachine(Clone)/Popup/Close");
    }

    private static Dictionary<string, object> Backend(params string[] keysAndValues)
    {
        var request = new Dictionary<string, string>();
        // Arguments come as key, value pairs. For example, ("action", "GetUserInfo", "userId",
        // "5") becomes {action: GetUserInfo, userId: 5}. An odd count throws at keysAndValues[i +
        // 1].
        for (int i = 0; i < keysAndValues.Length; i += 2) request[keysAndValues[i]] = keysAndValues[i + 1];
        // The reply is JSON decoded into a dictionary. Its request goes to Host.Backend.Handle
        // directly, not through the game.
        return (Dictionary<string, object>)MiniJSON.JsonDecode(Host.Backend.Handle(request));
    }

    private static Dictionary<string, object> UserInfo(int userId)
    {
        // Passes the game name from AlbeRixConfig with the id and returns only the dictionary
        // under the reply's message key. A reply without that key throws.
        return (Dictionary<string, object>)Backend("action", "GetUserInfo", "userId", userId.ToString(), "gameName", AlbeRixConfig.GameName)["message"];
    }

    private static PerpetuousObjectBehaviour LogIn(string user, string password)
    {
        // Submits the login form but waits for nothing. Callers choose what to wait for: an error
        // label, the daily prize or MainMenu.
        PerpetuousObjectBehaviour game = ToPrelogin();
        Click(S + "MenuPrelogin(Clone)/bLogin");
        Type("MenuLogin(Clone)/Username", user);
        Type("MenuLogin(Clone)/Password", password);
        Click(S + "MenuLogin(Clone)/bLogin");
        return game;
    }

    private static PerpetuousObjectBehaviour PlayAsGuest()
    {
        PerpetuousObjectBehaviour game = ToPrelogin();
        // Ticks the female box, so a guest is stored with gender f, as the guest test checks.
        Click(S + "MenuPrelogin(Clone)/Gender/CheckFemale");
        Click(S + "MenuPrelogin(Clone)/bPlay");
        WaitFor("MainMenu");
        // Reaching MainMenu is not taken to mean the account is loaded, so the Loaded state is
        // awaited on its own, for up to 10 s.
        Assert.True(FrameLoop.RunUntil(() => game.Account.State == AccountBehaviour.AccountState.Loaded, 10f));
        return game;
    }

    [Fact]
    public void ChooseLanguage_FirstRun_TextsSwitchAndPreloginFollows()
    {
        Start();
        // Picks the button named #2. Before confirming, its LabelCurrent still reads Inglés, in
        // the old language.
        Click(S + "LanguageSelectionMenu(Clone)/FrontPanel/LanguagePanel/Grid/LanguageButton(Clone)#2");
        Assert.Equal("Inglés", Host.Find(S + "LanguageSelectionMenu(Clone)/FrontPanel/LanguagePanel/Grid/LanguageButton(Clone)#2/LabelCurrent").GetComponent<UILabel>().text);
        Click(S + "LanguageSelectionMenu(Clone)/FrontPanel/ConfirmButton");
        Assert.Equal("MenuPrelogin", Screen());
        // Once confirmed, the language manager and the prelogin button text have both switched to
        // English.
        Assert.Equal("en", LanguageManager.instance.CurrentLanguage);
        Assert.Equal("Log in", Text(S + "MenuPrelogin(Clone)/bLogin/Label"));
    }

    [Fact]
    public void ChooseLanguage_LoggedIn_KeptInBackendAndGoesBack()
    {
        int id = CreateUser("Paco", "paco123");
        KeepLoggedIn(id);
        PerpetuousObjectBehaviour game = StartGame();
        // With the user kept logged in, the test reaches the Loaded state without passing through
        // any login screen.
        Assert.True(FrameLoop.RunUntil(() => game.Account.State == AccountBehaviour.AccountState.Loaded, 10f));
        // Opened as a popup over MainMenu, so confirming returns to MainMenu instead of going on
        // to prelogin.
        Menus.GoToPopup("LanguageSelectionMenu");
        FrameLoop.RunFor(0.2f);
        Click(S + "LanguageSelectionMenu(Clone)/FrontPanel/LanguagePanel/Grid/LanguageButton(Clone)#2");
        Click(S + "LanguageSelectionMenu(Clone)/FrontPanel/ConfirmButton");
        Assert.Equal("MainMenu", Screen());
        Assert.Equal("Play", Text(S + "MainMenu(Clone)/PlayButton/Label"));
        // Checks the choice in the backend's stored user data, not only on screen.
        Assert.Equal("en", UserInfo(id)["language"]);
    }

    [Fact]
    public void PlayAsGuest_CreatesAnonymousUserAndShowsMainMenu()
    {
        PerpetuousObjectBehaviour game = PlayAsGuest();
        Assert.True(game.Backend.IsAnonymous());
        Dictionary<string, object> user = UserInfo(game.Account.UserId);
        // A guest gets a generated username that starts with GuestUser.
        Assert.StartsWith("GuestUser", (string)user["username"]);
        Assert.Equal("f", user["gender"]);
    }

    [Fact]
    public void PlayAsGuest_BackendDown_ShowsNeedConnection()
    {
        PerpetuousObjectBehaviour game = ToPrelogin();
        // Stopped after prelogin is up, so the failure hits the guest creation itself.
        Host.Backend.Stop();
        Click(S + "MenuPrelogin(Clone)/bPlay");
        WaitFor("MessagePopup");
        // The text is Spanish because the language was only confirmed, never changed.
        Assert.Equal("Necesitas conexión a Internet para continuar.\n", Text(POPUP + "Warning Label"));
        Assert.False(game.Account.IsLogged);
    }

    [Fact]
    public void CreateAccount_TypedFields_CreatesUserAndShowsMainMenu()
    {
        PerpetuousObjectBehaviour game = ToPrelogin();
        Click(S + "MenuPrelogin(Clone)/bCreateAccount");
        Click(S + "MenuCreateAccount(Clone)/AreaInternal/bLegal");
        Assert.Equal("LegalMenu", Screen());
        Assert.StartsWith("CONDICIONES DE USO", Text(S + "LegalMenu(Clone)/PanelLegal/ClippingLegal/Label"));
        // Leaving the legal text with escape must return to the form that opened it.
        Host.Execute("key escape");
        Assert.Equal("MenuCreateAccount", Screen());
        Type("MenuCreateAccount(Clone)/AreaInternal/Username", "Nuria77");
        Type("MenuCreateAccount(Clone)/AreaInternal/Email", "nuria@example.com");
        Type("MenuCreateAccount(Clone)/AreaInternal/Password", "clave99");
        Click(S + "MenuCreateAccount(Clone)/AreaInternal/bCreate");
        WaitFor("MainMenu");
        Assert.True(FrameLoop.RunUntil(() => game.Account.State == AccountBehaviour.AccountState.Loaded, 10f));
        Assert.Equal("Nuria77", game.Account.GetValue("username"));
        Assert.True(game.Backend.IsRegisterBy(RegisterType.inn));
        // A backend login with the email and password returns the same user id, which shows the
        // account was stored with those credentials.
        Assert.Equal(game.Account.UserId, (int)((Dictionary<string, object>)Backend("action", "DoLogin", "register", "inn",
            "user_or_mail", "nuria@example.com", "password", "clave99")["message"])["userId"]);
    }

    [Fact]
    public void CreateAccount_TheBackendFails_HidesTheWaitAndShowsTheRetryPopup()
    {
        PerpetuousObjectBehaviour game = ToPrelogin();
        Click(S + "MenuPrelogin(Clone)/bCreateAccount");
        Type("MenuCreateAccount(Clone)/AreaInternal/Username", "Nuria77");
        Type("MenuCreateAccount(Clone)/AreaInternal/Email", "nuria@example.com");
        Type("MenuCreateAccount(Clone)/AreaInternal/Password", "clave99");
        // Requests is given CreateUser and int.MaxValue. The create request must then end in the
        // retry popup instead of MainMenu.
        Requests("CreateUser", int.MaxValue);
        Click(S + "MenuCreateAccount(Clone)/AreaInternal/bCreate");
        WaitFor("MessagePopup");
        Assert.Equal("Intentando reconectar...\n", Text(POPUP + "Warning Label"));
        // Runs one more second so that a wait popup or progress HUD shown late is caught as well.
        FrameLoop.RunFor(1f);
        Assert.False(Shown(game.WaitPopup) || Shown(game.progressHUD));
        // Cancelling the retry leaves the form on screen with nobody logged in.
        Click(POPUP + "Cancel Button");
        Assert.Equal("MenuCreateAccount", Screen());
        Assert.False(game.Account.IsLogged);
    }

    [Fact]
    public void CreateAccount_ReachedFromTheLoginForm_TakesThePreloginGender()
    {
        PerpetuousObjectBehaviour game = ToPrelogin();
        Click(S + "MenuPrelogin(Clone)/bLogin");
        Click(S + "MenuLogin(Clone)/bCreateAccount");
        Type("MenuCreateAccount(Clone)/AreaInternal/Username", "Nina22");
        Type("MenuCreateAccount(Clone)/AreaInternal/Email", "nina22@example.com");
        Type("MenuCreateAccount(Clone)/AreaInternal/Password", "nina2222");
        Click(S + "MenuCreateAccount(Clone)/AreaInternal/bCreate");
        WaitFor("MainMenu");
        Assert.True(FrameLoop.RunUntil(() => game.Account.State == AccountBehaviour.AccountState.Loaded, 10f));
        Assert.Equal("Nina22", Text("HUD/SocialButtons/MiniProfile/Username"));
        // No gender box is touched on prelogin, and the user is stored as m.
        Assert.Equal("m", UserInfo(game.Account.UserId)["gender"]);
    }

    [Fact]
    public void CreateAccount_BadOrTakenFields_ShowErrorsAndCreateNothing()
    {
        const string AREA = S + "MenuCreateAccount(Clone)/AreaInternal/";
        PerpetuousObjectBehaviour game = ToPrelogin();
        Click(S + "MenuPrelogin(Clone)/bCreateAccount");
        // Submitting the empty form shows one error under each of the three fields.
        Click(AREA + "bCreate");
        Assert.Equal("Usuario no válido: de 4 a 12 letras o números", Text(AREA + "Username/dataIncorrect/lPassword"));
        Assert.Equal("Email no válido", Text(AREA + "Email/dataIncorrect/lPassword"));
        Assert.Equal("Mínimo 4 caracteres (letras o números)", Text(AREA + "Password/dataIncorrect/lPassword"));

        // Even with a name of valid length, the username gets its error. The three-letter password
        // fails the four-character minimum, while the valid email shows no error.
        Type("MenuCreateAccount(Clone)/AreaInternal/Username", "Joder12");
        Type("MenuCreateAccount(Clone)/AreaInternal/Email", "ok@example.com");
        Type("MenuCreateAccount(Clone)/AreaInternal/Password", "abc");
        Click(AREA + "bCreate");
        Assert.True(Shown(AREA + "Username/dataIncorrect") && Shown(AREA + "Password/dataIncorrect"));
        Assert.False(Shown(AREA + "Email/dataIncorrect"));

        // Taken1 is created and then taken1 is typed, and the backend reports the user as
        // existing. So the check ignores letter case.
        CreateUser("Taken1", "taken1");
        Type("MenuCreateAccount(Clone)/AreaInternal/Username", "taken1");
        Type("MenuCreateAccount(Clone)/AreaInternal/Password", "abcd");
        Click(AREA + "bCreate");
        // Only the backend knows the name is taken, so a second runs for its reply before the
        // label is read.
        FrameLoop.RunFor(1f);
        Assert.Equal("Ese usuario ya existe", Text(AREA + "Username/dataIncorrect/lPassword"));
        Assert.Equal("MenuCreateAccount", Screen());
        Assert.False(game.Account.IsLogged);
    }

    [Fact]
    public void CreateAccount_AsGuestFromSettings_ConvertsTheGuest()
    {
        PerpetuousObjectBehaviour game = PlayAsGuest();
        int guest = game.Account.UserId;
        var register = (GameObject)Object.Instantiate(Resources.Load("Settings/RegisterButton"));
        // One frame step lets the newly instantiated button pick its sprite. For a guest that is
        // SpriteRegister.
        FrameLoop.Step();
        Assert.True(register.transform.Find("SpriteRegister").gameObject.activeSelf);
        register.SendMessage("OnClick", null);
        FrameLoop.RunFor(0.5f);
        Assert.Equal("MenuCreateAccount", Screen());
        Type("MenuCreateAccount(Clone)/AreaInternal/Username", "Marta88");
        Type("MenuCreateAccount(Clone)/AreaInternal/Email", "marta@example.com");
        Type("MenuCreateAccount(Clone)/AreaInternal/Password", "marta88");
        Click(S + "MenuCreateAccount(Clone)/AreaInternal/bCreate");
        WaitFor("MainMenu");
        Assert.True(FrameLoop.RunUntil(() => game.Backend.IsRegisterBy(RegisterType.inn), 10f));
        // The guest is converted in place: the same user id now holds the new username.
        Assert.Equal(guest, game.Account.UserId);
        Assert.Equal("Marta88", UserInfo(guest)["username"]);
    }

    [Fact]
    public void CreateAccount_AsGuest_TheConversionFails_ShowsTheRetryPopup()
    {
        PerpetuousObjectBehaviour game = PlayAsGuest();
        Menus.GoToScreen("./MenuCreateAccount");
        Type("MenuCreateAccount(Clone)/AreaInternal/Username", "Marta88");
        Type("MenuCreateAccount(Clone)/AreaInternal/Email", "marta@example.com");
        Type("MenuCreateAccount(Clone)/AreaInternal/Password", "marta88");
        Requests("ConvertUser", int.MaxValue);
        Click(S + "MenuCreateAccount(Clone)/AreaInternal/bCreate");
        WaitFor("MessagePopup");
        Assert.Equal("Intentando reconectar...\n", Text(POPUP + "Warning Label"));
        Assert.False(Shown(game.WaitPopup) || Shown(game.progressHUD));
        // After the failure the session is still anonymous.
        Assert.True(game.Backend.IsAnonymous());
    }

    [Fact]
    public void LogIn_UserAndPassword_LoadsAccountAndKeepsLastUser_WrongPasswordFails()
    {
        // With the wrong password, the form shows the error one second later and nobody is logged
        // in.
        PerpetuousObjectBehaviour game = LogIn("Ana", "wrong");
        FrameLoop.RunFor(1f);
        Assert.Equal("Usuario o contraseña incorrectos", Text(S + "MenuLogin(Clone)/Username/dataIncorrect/Label"));
        Assert.False(game.Account.IsLogged);

        // Only the password is retyped, and the username typed before stays in its field.
        Type("MenuLogin(Clone)/Password", "ana1234");
        Click(S + "MenuLogin(Clone)/bLogin");
        // The first login of the day brings the daily prize, which is awaited here itself; the
        // next WaitFor then closes it on the way to MainMenu.
        WaitFor("PopupSlotMachine");
        WaitFor("MainMenu");
        Assert.True(FrameLoop.RunUntil(() => game.Account.State == AccountBehaviour.AccountState.Loaded, 10f));
        Assert.Equal("Ana", game.Account.GetValue("username"));
        Assert.Equal("Ana", PlayerPrefs.GetString("last_user"));

        Click("HUD/SocialButtons/MiniProfile/Coins");
        // The coin shop opened from the HUD must list three packs within 5 s.
        Assert.True(FrameLoop.RunUntil(() => GameObject.Find(S + "ShopCoinsMenu(Clone)/FrontPanel/OptionsGrid").transform.childCount == 3, 5f), "no packs");
    }

    [Fact]
    public void LogInAgain_AfterACancelledLogOut_ScreensStackAsBefore()
    {
        PerpetuousObjectBehaviour game = LogIn("Ana", "ana1234");
        WaitFor("MainMenu");
        const string LOGOUT = "HUD/SelteZoRoot/SelteZo/General/0_Settings/ClippedPanel/Root/Options/Logout";
        Click(LOGOUT);
        // The first logout is cancelled and the second confirmed. This checks that the cancelled
        // popup leaves the screen stack as it was.
        Click(POPUP + "Cancel Button");
        Click(LOGOUT);
        Click(POPUP + "Action Button");
        WaitFor("MenuPrelogin");
        Click(S + "MenuPrelogin(Clone)/bLogin");
        // Only the password is typed, so the username must already be filled in after the logout.
        Type("MenuLogin(Clone)/Password", "ana1234");
        Click(S + "MenuLogin(Clone)/bLogin");
        WaitFor("MainMenu");
        Click("HUD/ProfileButton");
        Assert.Equal("ProfileMenu", Screen());
        // Escape from the profile must come back to MainMenu in one step.
        Assert.Equal("", Host.Execute("key escape"));
        Assert.Equal("MainMenu", Screen());
    }

    [Fact]
    public void ResetPassword_KnownUserGetsSuccessPopup_UnknownUserAnError()
    {
        ToPrelogin();
        Click(S + "MenuPrelogin(Clone)/bLogin");
        Type("MenuLogin(Clone)/Username", "Nobody");
        Click(S + "MenuLogin(Clone)/bResetPassword");
        FrameLoop.RunFor(1f);
        // An unknown name shows the field's error and the login screen stays.
        Assert.True(Shown(S + "MenuLogin(Clone)/Username/dataIncorrect"));
        Assert.Equal("MenuLogin", Screen());

        // The reset also accepts an email in place of a username.
        Type("MenuLogin(Clone)/Username", "ana@example.com");
        Click(S + "MenuLogin(Clone)/bResetPassword");
        WaitFor("MessagePopup");
        Assert.Equal("Te hemos enviado un email para cambiar tu contraseña\n", Text(POPUP + "Warning Label"));
        Click(POPUP + "Action Button");
        Assert.Equal("MenuLogin", Screen());
    }

    [Fact]
    public void LogOut_Registered_ConfirmGoesToPrelogin_GuestIsWarnedFirst()
    {
        PerpetuousObjectBehaviour game = LogIn("Ana", "ana1234");
        WaitFor("MainMenu");
        Click("HUD/SelteZoRoot/SelteZo/General/0_Settings/ClippedPanel/Root/Options/Logout");
        Assert.Equal("¿Seguro que quieres cerrar la sesión?\n", Text(POPUP + "Warning Label"));
        Click(POPUP + "Action Button");
        WaitFor("MenuPrelogin");
        Assert.False(game.Account.IsLogged);

        // Play after logout starts a guest session. The guest's logout warns of lost progress, and
        // its action button opens account creation while staying logged in.
        Click(S + "MenuPrelogin(Clone)/bPlay");
        WaitFor("MainMenu");
        Assert.True(FrameLoop.RunUntil(() => game.Account.State == AccountBehaviour.AccountState.Loaded, 10f));
        game.LogOut();
        Assert.Equal("Si sales sin registrarte perderás tu progreso.\n", Text(POPUP + "Warning Label"));
        Click(POPUP + "Action Button");
        Assert.Equal("MenuCreateAccount", Screen());
        Assert.True(game.Account.IsLogged);
    }

    [Fact]
    public void WebPlayer_ThePageLogsTheUserInAndOut()
    {
        // Web player mode is switched on through an environment variable. Console output is
        // captured because the page calls show up there as ExternalCall lines, and finally
        // restores both.
        System.Environment.SetEnvironmentVariable("UNITY_WEB_PLAYER", "1");
        System.IO.TextWriter console = System.Console.Out;
        var output = new System.IO.StringWriter();
        System.Console.SetOut(output);
        try
        {
            PerpetuousObjectBehaviour game = Host.BuildScene();
            Assert.True(FrameLoop.RunUntil(() => output.ToString().Contains("ExternalCall ConnectedToUnity"), 10f), "page not called");
            // In this mode no screen shows until the page sends the user data.
            Assert.Null(Screen());
            Assert.Equal("", Host.Execute("page PerpetuousObject GetWebUserData 5"));
            WaitFor("MainMenu");
            Assert.Equal("Ana", game.Account.GetValue("username"));
            // WebLogout from the page asks for confirmation. Confirming makes the game call
            // returnLoginPage on the page.
            Assert.Equal("", Host.Execute("page PerpetuousObject WebLogout"));
            Click(POPUP + "Action Button");
            Assert.Contains("ExternalCall returnLoginPage", output.ToString());
        }
        finally
        {
            System.Console.SetOut(console);
            System.Environment.SetEnvironmentVariable("UNITY_WEB_PLAYER", null);
        }
    }

    [Fact]
    public void RegisterFromSettings_RegisteredNotVip_AsksForTheVipPopup()
    {
        LogIn("Ana", "ana1234");
        WaitFor("MainMenu");
        FrameLoop.RunFor(1f);
        var register = (GameObject)Object.Instantiate(Resources.Load("Settings/RegisterButton"));
        FrameLoop.Step();
        // For a registered user who is not VIP, the button shows SpriteVIP, and its click opens
        // VipPopup.
        Assert.True(register.transform.Find("SpriteVIP").gameObject.activeSelf);
        Assert.False(register.transform.Find("SpriteRegister").gameObject.activeSelf);
        register.SendMessage("OnClick", null);
        Assert.Equal("VipPopup", Screen());
    }

    [Fact]
    public void Facebook_NobodySignedIn_LoginCancelledAndScreenStays()
    {
        PerpetuousObjectBehaviour game = ToPrelogin();
        Click(S + "MenuPrelogin(Clone)/bLogin");
        Click(S + "MenuLogin(Clone)/bFacebook");
        // With no FB login given, the Facebook button ends in the retry popup, both here and on
        // the create account screen.
        Assert.Equal("Intentando reconectar...\n", Text(POPUP + "Warning Label"));
        Click(POPUP + "Cancel Button");
        Assert.Equal("MenuLogin", Screen());
        Click(S + "MenuLogin(Clone)/bCreateAccount");
        Click(S + "MenuCreateAccount(Clone)/bFacebook");
        Assert.Equal("Intentando reconectar...\n", Text(POPUP + "Warning Label"));
        Click(POPUP + "Cancel Button");
        Assert.Equal("MenuCreateAccount", Screen());
        Assert.False(game.Account.IsLogged);
    }

    [Fact]
    public void Facebook_LoginOfAnUnknownUser_ShowsItsErrorAndHidesTheWait()
    {
        PerpetuousObjectBehaviour game = ToPrelogin();
        Click(S + "MenuPrelogin(Clone)/bLogin");
        // The FB login is for a Facebook id the backend does not know. Logging in shows fbError
        // under the button and hides the wait popup.
        FB.GiveNextLogin("3000789", "Pepe Nadie", "pepe@example.com");
        Click(S + "MenuLogin(Clone)/bFacebook");
        FrameLoop.RunFor(1f);
        Assert.True(Shown(S + "MenuLogin(Clone)/bFacebook/fbError"));
        Assert.False(Shown(game.WaitPopup));
        Assert.Equal("MenuLogin", Screen());
        Assert.False(game.Account.IsLogged);
    }

    [Fact]
    public void Facebook_GivenUser_CreatesAccountThenLogsIn()
    {
        PerpetuousObjectBehaviour game = ToPrelogin();
        FB.GiveNextLogin("1000123", "Lola Flores", "lola@example.com");
        Click(S + "MenuPrelogin(Clone)/bCreateAccount");
        Click(S + "MenuCreateAccount(Clone)/bFacebook");
        WaitFor("MainMenu");
        Assert.True(FrameLoop.RunUntil(() => game.Account.State == AccountBehaviour.AccountState.Loaded, 10f));
        Assert.True(game.Backend.IsRegisterBy(RegisterType.fb));
        // The username is the given display name with its space removed.
        Assert.Equal("LolaFlores", game.Account.GetValue("username"));
        int id = game.Account.UserId;

        game.LogOut();
        Click(POPUP + "Action Button");
        WaitFor("MenuPrelogin");
        Click(S + "MenuPrelogin(Clone)/bLogin");
        // A second Facebook login, with no new login given, reaches the same user id.
        Click(S + "MenuLogin(Clone)/bFacebook");
        WaitFor("MainMenu");
        Assert.True(FrameLoop.RunUntil(() => game.Account.State == AccountBehaviour.AccountState.Loaded, 10f));
        Assert.Equal(id, game.Account.UserId);

        // An account of its own for the Facebook user, the backend failing it
        Menus.GoToScreen("./MenuCreateAccount");
        Type("MenuCreateAccount(Clone)/AreaInternal/Username", "Lola55");
        Type("MenuCreateAccount(Clone)/AreaInternal/Email", "lola@example.com");
        Type("MenuCreateAccount(Clone)/AreaInternal/Password", "lola5555");
        Requests("ConvertUser", int.MaxValue);
        Click(S + "MenuCreateAccount(Clone)/AreaInternal/bCreate");
        WaitFor("MessagePopup");
        Assert.Equal("Intentando reconectar...\n", Text(POPUP + "Warning Label"));
        // The progress HUD must not stay up under the retry popup.
        Assert.False(Shown(game.progressHUD));
    }

    [Fact]
    public void FacebookFromSettings_LinksRegisteredUser()
    {
        PerpetuousObjectBehaviour game = LogIn("Ana", "ana1234");
        WaitFor("MainMenu");
        FrameLoop.RunFor(1f);
        FB.GiveNextLogin("2000456", "Ana", "ana@example.com");
        // A Facebook button is built in the scene and clicked while a registered user is logged
        // in. The link runs under the progress HUD, ends in the success popup and stores the
        // Facebook id.
        new GameObject("Facebook").AddComponent<FbButtonBehaviour>().SendMessage("OnClick");
        Assert.True(FrameLoop.RunUntil(() => Shown(game.progressHUD), 5f), "no merge progress");
        WaitFor("MessagePopup");
        Assert.Equal("¡Tu cuenta está enlazada con Facebook!\n", Text(POPUP + "Warning Label"));
        Assert.False(Shown(game.progressHUD));
        Assert.Equal("2000456", UserInfo(game.Account.UserId)["fbId"]);
    }

    [Fact]
    public void MainMenu_Play_GoesToGamePlay()
    {
        PlayAsGuest();
        var menu = GameObject.Find(S + "MainMenu(Clone)").GetComponent<MainMenuBehaviour>();
        bool ready = false;
        menu.RegisterOnReady((sender, args) => ready = true);
        // The callback is registered before OnMenuReady is called by hand, and it has run by the
        // time the call returns.
        menu.OnMenuReady();
        Assert.True(ready);
        Click(S + "MainMenu(Clone)/PlayButton");
        Assert.Equal("GamePlay", Screen());
    }
}
