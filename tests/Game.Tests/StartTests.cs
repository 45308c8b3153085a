/*
 * Starts the whole game in a test scene and checks what happens first: services are created, the
 * backend connects, the first screen is chosen from whether a user was kept, and the account is
 * read back with no server. It also drives the screen and popup stack through screen paths, Escape
 * and GoBack, and checks message popups with their localized texts and callbacks, and switching
 * the language. Each test begins with Start or StartGame and then advances time through FrameLoop,
 * since loading, connecting and screen changes finish over frames.
 */
using CyteTec.Localization;
using UnityEngine;
using Xunit;

/// <summary>The start: services and first screen, the screen and popup stack, message popups, localization.</summary>
public class StartTests : GameTest
{
    /// <summary>
    /// Root path of the object that holds the screen and popup instances. Instances carry Unity's
    /// "(Clone)" suffix, so paths below it use names such as MenuLogin(Clone).
    /// </summary>
    private const string SCREENS = "PerpetuousObject/Screens/";

    /// <summary>
    /// GameObject.Find returns null for a missing path, so reading a label on a screen that is not
    /// shown fails with a NullReferenceException rather than an assert.
    /// </summary>
    private static string Text(string path) { return GameObject.Find(SCREENS + path).GetComponent<UILabel>().text; }

    /// <summary>The start, and the first screen's first frames (its labels localized).</summary>
    private static PerpetuousObjectBehaviour Start()
    {
        PerpetuousObjectBehaviour game = StartGame();
        // The 0.2 s of frames lets the first screen run its first updates, so its labels are
        // already localized when this returns.
        FrameLoop.RunFor(0.2f);
        return game;
    }

    [Fact]
    public void Start_ConnectsLoadsGameInfoAndShowsLanguageSelection()
    {
        PerpetuousObjectBehaviour game = Start();
        Assert.True(game.MenuController && game.Account && game.GameInfo && game.SFSClient && game.Localizator && game.BlackList);
        // Connecting and loading the remote game info take several frames, so the test waits up to
        // 10 s for both before checking anything else.
        Assert.True(FrameLoop.RunUntil(() => game.Backend.State == Backend.BackendState.CONNECTED
            && game.GameInfo.State >= GameInfoBehaviour.GameInfoState.LoadedRemote, 10f));
        Assert.Equal(1f, game.progressHUD.progressBar.Progress);
        // Exactly one try means the first connection attempt worked.
        Assert.Equal(1, game.Backend.connectionTries);
        // The server clock must be within 5 either way of the local one.
        Assert.InRange(game.Backend.timestampDiff, -5, 5);
        // A dictionary that holds only a url is refused with ArgumentNullException, whether the
        // url is a number or a string.
        Assert.Throws<System.ArgumentNullException>(() => new BackendInitData_2_1(new System.Collections.Generic.Dictionary<object, object> { { BackendInitDataSetKey.url, 42 } }));
        Assert.Throws<System.ArgumentNullException>(() => new BackendInitData_2_1(new System.Collections.Generic.Dictionary<object, object> { { BackendInitDataSetKey.url, "127.0.0.1" } }));
        // No user is kept, so the game opens on language selection and stays logged out.
        Assert.Equal("LanguageSelectionMenu", Screen());
        Assert.False(game.Account.IsLogged);
    }

    [Fact]
    public void Start_WithKeptUser_LoadsAccountAndShowsMainMenu()
    {
        KeepLoggedIn(CreateUser("Paco", "paco123"));
        // A kept user skips language selection: the main menu is shown right after the start,
        // before the account has finished loading.
        PerpetuousObjectBehaviour game = StartGame();
        Assert.Equal("MainMenu", Screen());
        Assert.True(FrameLoop.RunUntil(() => game.Account.State == AccountBehaviour.AccountState.Loaded, 10f));
        Assert.Equal("Paco", game.Account.GetValue("username"));

        // The next start with no server reads the account back from what was kept
        FrameLoop.Reset();
        // FrameLoop.Reset leaves PlayerPrefs alone, and the kept account is read from there.
        Host.StopStandIns();
        game = Host.BuildScene();
        Assert.True(FrameLoop.RunUntil(() => game.Account.State == AccountBehaviour.AccountState.LoadedLocal, 10f));
        Assert.Equal(("Paco", 1000), (game.Account.UserName, game.Account.Credits));

        // A reboot after a failed remote load reads it back too
        game.Account.RefreshRemote();
        // With no server, a remote refresh ends in LoadingRemoteFailed, and DoReboot from that
        // state falls back to the local copy.
        Assert.True(FrameLoop.RunUntil(() => game.Account.State == AccountBehaviour.AccountState.LoadingRemoteFailed, 10f));
        game.Account.DoReboot();
        Assert.True(FrameLoop.RunUntil(() => game.Account.State == AccountBehaviour.AccountState.LoadedLocal, 10f));
        Assert.Equal(("Paco", 1000), (game.Account.UserName, game.Account.Credits));

        // And a kept object list with an entry that is no object still ends the local load
        FrameLoop.Reset();
        // The entry carries only an amount and no other field.
        PlayerPrefs.SetString("userObjects", "[{\"amount\":3}]");
        game = Host.BuildScene();
        Assert.True(FrameLoop.RunUntil(() => game.Account.State == AccountBehaviour.AccountState.LoadedLocal, 10f));
        Assert.Equal("Paco", game.Account.UserName);
    }

    [Fact]
    public void Quit_IsNotifiedAtTheNextStartWithItsTime()
    {
        Start();
        Host.Run(new System.IO.StringReader("quit"), System.IO.TextWriter.Null);
        // The quit command stores its time under "lastQuit", and the next start must send exactly
        // that string.
        string quitTime = PlayerPrefs.GetString("lastQuit");
        FrameLoop.Reset();
        // Reload reads back the stored prefs before the next start.
        PlayerPrefs.Reload();
        string sent = null;
        // ContainsKey runs first so packets with no "context" key are skipped before the indexer
        // is used.
        Host.Backend.Received = p => { if (p.ContainsKey("context") && p["action"] == "NotifyEvent" && p["context"] == "quit") sent = p["date"]; };
        StartGame();
        Assert.True(FrameLoop.RunUntil(() => sent != null, 10f), "no quit event sent");
        Assert.Equal(quitTime, sent);
    }

    [Fact]
    public void HostLines_AWaitWithoutSecondsPrintsItsUsageAndTheNextLinesRun()
    {
        Start();
        var output = new System.IO.StringWriter();
        Host.Run(new System.IO.StringReader("wait\nwait soon\nshow\nquit"), output);
        // A "wait" with no number of seconds, or one that is not a number, prints its usage and
        // does not stop the script: the lines after it still run.
        Assert.Contains("> wait\nusage: wait SECONDS\n> wait soon\nusage: wait SECONDS\n> show\n", output.ToString());
        Assert.Contains("LanguageSelectionMenu(Clone)", output.ToString());
    }

    [Fact]
    public void ScreenStack_PathsPopupsAndGoBack()
    {
        Start();
        // GoToScreen returns the new instance at once, but Screen() reports it only after one more
        // frame.
        Assert.Equal("MenuLogin(Clone)", Menus.GoToScreen("MenuPrelogin/MenuLogin").name);
        FrameLoop.Step();
        Assert.Equal("MenuLogin", Screen());
        Menus.GoToPopup("MessagePopup");
        Assert.Equal("MessagePopup", Screen());
        // A popup opens over the screen and does not replace it, so MenuLogin's instance still
        // exists under the popup.
        Assert.NotNull(GameObject.Find(SCREENS + "MenuLogin(Clone)"));
        Menus.GoBack();
        FrameLoop.Step();
        Assert.Equal("MenuLogin", Screen());
        // Going back from MenuLogin opens the parent in its path, "MenuPrelogin", even though that
        // screen was never shown before.
        Menus.GoBack();
        FrameLoop.Step();
        Assert.Equal("MenuPrelogin", Screen());
        // "./" makes the path relative to the shown screen. MenuPrelogin is not kept alive, so
        // leaving it destroys its instance.
        Assert.Equal("MenuCreateAccount(Clone)", Menus.GoToScreen("./MenuCreateAccount").name);
        FrameLoop.Step();
        Assert.Equal("MenuCreateAccount", Screen());
        Assert.Null(GameObject.Find(SCREENS + "MenuPrelogin(Clone)"));

        // A path whose parent is the screen shown
        Menus.GoToScreen("MenuPrelogin");
        Assert.Equal("MenuLogin(Clone)", Menus.GoToScreen("MenuPrelogin/MenuLogin").name);
        FrameLoop.Step();
        Assert.Equal("MenuLogin", Screen());
        Menus.GoBack();
        FrameLoop.Step();
        Assert.Equal("MenuPrelogin", Screen());
    }

    [Fact]
    public void Escape_GoesBackAndQuitsOnMainMenu_KeepAliveScreensHidden()
    {
        PerpetuousObjectBehaviour game = Start();
        // Screens named in KeepAlive are not destroyed when left. They stay active but are moved
        // to ZHidden on z and left out of Host.Show's listing.
        game.ConfigMenus.KeepAlive.Add("MenuPrelogin");
        Menus.GoToScreen("MenuPrelogin");
        GameObject prelogin = GameObject.Find(SCREENS + "MenuPrelogin(Clone)");
        Menus.GoToPopup("MenuLogin");
        // Escape on a popup closes it at once, with no frame step, showing the screen beneath.
        Host.Execute("key escape");
        Assert.Equal("MenuPrelogin", Screen());
        Menus.GoToScreen("MainMenu");
        FrameLoop.Step();
        Assert.True(prelogin != null && prelogin.activeSelf);
        Assert.Equal(game.ConfigMenus.ZHidden, prelogin.transform.localPosition.z);
        Assert.DoesNotContain("MenuPrelogin", Host.Show());
        Assert.False(FrameLoop.QuitRequested);
        // Escape on the main menu has no screen to go back to, so it asks the application to quit.
        Host.Execute("key escape");
        Assert.True(FrameLoop.QuitRequested);
    }

    [Fact]
    public void MessagePopup_ShowsTextAndButtons_AcceptAndCancelCallBack()
    {
        Start();
        MessagePopupActions? got = null;
        Menus.GoToPopup("MessagePopup").GetComponent<MessagePopupBehaviour>()
            .Show("crying", "logout_confirmation_text", a => got = a, "button_accept", "button_cancel");
        Assert.Equal("¿Seguro que quieres cerrar la sesión?\n", Text("MessagePopup(Clone)/Popup/FrontPanel/Warning Label"));
        Assert.Equal("ACEPTAR", Text("MessagePopup(Clone)/Popup/FrontPanel/Action Button/Label"));
        Assert.Equal("Cancelar", Text("MessagePopup(Clone)/Popup/FrontPanel/Cancel Button/Label"));
        // Clicking either button passes its action to the callback and closes the popup, leaving
        // the screen that was under it.
        Click(SCREENS + "MessagePopup(Clone)/Popup/FrontPanel/Cancel Button");
        Assert.Equal(MessagePopupActions.Cancel, got);
        Assert.Equal("LanguageSelectionMenu", Screen());

        // With only one button key given, the cancel button object does not exist at all.
        Menus.GoToPopup("MessagePopup").GetComponent<MessagePopupBehaviour>().Show("worker", "quit_game", a => got = a, "button_accept");
        Assert.Null(GameObject.Find(SCREENS + "MessagePopup(Clone)/Popup/FrontPanel/Cancel Button"));
        Click(SCREENS + "MessagePopup(Clone)/Popup/FrontPanel/Action Button");
        Assert.Equal(MessagePopupActions.Accept, got);
        Assert.Equal("LanguageSelectionMenu", Screen());
    }

    [Fact]
    public void PredefinedPopups_ShowTheirTexts_AcceptGoesToTheirScreen()
    {
        Start();
        MessagePopupPredefined.ShowError();
        // ShowError takes some frames before the popup is shown, so the test waits for it.
        Assert.True(FrameLoop.RunUntil(() => Screen() == "MessagePopup", 5f));
        Assert.Equal("Tenemos problemas técnicos. Inténtalo de nuevo más tarde.\n", Text("MessagePopup(Clone)/Popup/FrontPanel/Warning Label"));
        Click(SCREENS + "MessagePopup(Clone)/Popup/FrontPanel/Action Button");
        Assert.Equal("LanguageSelectionMenu", Screen());

        MessagePopupPredefined.ShowNeedConnection();
        Assert.Equal("Necesitas conexión a Internet para continuar.\n", Text("MessagePopup(Clone)/Popup/FrontPanel/Warning Label"));
        Click(SCREENS + "MessagePopup(Clone)/Popup/FrontPanel/Cancel Button");

        MessagePopupPredefined.ShowJoin();
        Assert.Equal("Regístrate para guardar tu progreso.\n", Text("MessagePopup(Clone)/Popup/FrontPanel/Warning Label"));
        // Accept on the join popup goes on to account creation instead of just closing.
        Click(SCREENS + "MessagePopup(Clone)/Popup/FrontPanel/Action Button");
        Assert.Equal("MenuCreateAccount", Screen());
    }

    [Fact]
    public void Localization_StartingLanguage_SetLanguageSwitchesShownTexts()
    {
        Start();
        Assert.Equal("es", LanguageManager.instance.CurrentLanguage);
        Assert.Equal("Elige tu idioma", Text("LanguageSelectionMenu(Clone)/FrontPanel/Title"));
        // Changing the language updates labels that are already shown, not only texts looked up
        // later.
        LanguageManager.instance.SetLanguage("en");
        Assert.Equal("Choose your language", Text("LanguageSelectionMenu(Clone)/FrontPanel/Title"));
        Assert.Equal("Play", Localization.Localize("button_play"));
        // An unknown language code leaves the current language unchanged.
        LanguageManager.instance.SetLanguage("xx");
        Assert.Equal("en", LanguageManager.instance.CurrentLanguage);
    }
}
