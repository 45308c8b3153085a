/*
 * Tests the top bar, the settings panel, audio muting, credits, the more-games list, the scene
 * loader, the asset bundle manager, the animated GIF texture and the analytics calls, mostly by
 * clicking objects by hierarchy path and stepping frames with FrameLoop. The constructor copies
 * every file under Resources.Root into a temporary folder and points Resources.Root at it, so
 * files a test writes there (the asset bundle test writes a zip) land in the copy. Dispose resets
 * the root and the UNITY_HOST_MAP variable and deletes the copy. Most tests begin with LoggedIn,
 * which starts the game for a newly created user and waits until its game info has loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using CyteTec.Localization;
using StandIns;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Top bar, settings, sound, credits, more games, scene loader, asset bundles, animated GIF, analytics.</summary>
public class MediaTests : GameTest
{
    /// <summary>
    /// Path prefix of the top bar. The other constants extend it, and Options ends in '/' so that a
    /// button name can be appended directly.
    /// </summary>
    const string Bar = "HUD/SelteZoRoot/SelteZo/General/";
    const string Gear = Bar + "0_Settings/Gear", Options = Bar + "0_Settings/ClippedPanel/Root/Options/";
    const string Back = Bar + "1_GoBack", MoreGames = Bar + "2_MoreGames";
    const string Popup = "PerpetuousObject/Screens/MessagePopup(Clone)", Accept = Popup + "/Popup/FrontPanel/Action Button";

    /// <summary>
    /// The Guid gives each test instance its own folder. xUnit builds a new instance for every
    /// test, so no two tests share a copy.
    /// </summary>
    readonly string resources = Path.Combine(Path.GetTempPath(), "media-resources-" + Guid.NewGuid().ToString("N"));

    public MediaTests()
    {
        string real = Resources.Root;
        // Copies the whole tree, keeping each file's path relative to the real root so lookups in
        // the copy resolve the same way.
        foreach (string file in Directory.GetFiles(real, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(resources, Path.GetRelativePath(real, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        // The root is switched only after the copy is complete, because the loop still reads from
        // the real root.
        Resources.Root = resources;
    }

    public override void Dispose()
    {
        base.Dispose();
        // Leaves no root set for later tests. The temporary folder is deleted just below.
        Resources.Root = null;
        // Undoes the host mapping set by the analytics test, so later sends go to their usual
        // hosts again.
        Environment.SetEnvironmentVariable("UNITY_HOST_MAP", null);
        // An IOException, for example from a file that is still open, is swallowed so that cleanup
        // never fails a test that has already passed.
        try { Directory.Delete(resources, true); } catch (IOException) { }
    }

    static PerpetuousObjectBehaviour LoggedIn()
    {
        KeepLoggedIn(CreateUser("media", "secret"));
        PerpetuousObjectBehaviour game = StartGame();
        Assert.Equal("MainMenu", Screen());
        // Waits up to 30 s of frames for the game info to reach Loaded. A test that reads game
        // info or lists before this point could see it empty.
        Assert.True(FrameLoop.RunUntil(() => game.GameInfo.State == GameInfoBehaviour.GameInfoState.Loaded, 30f));
        return game;
    }

    static GameObject Find(string path) { return GameObject.Find(path); }
    /// <summary>
    /// Shown requires activeInHierarchy, so an object under an inactive parent counts as hidden.
    /// </summary>
    static bool Shown(string path) { GameObject go = GameObject.Find(path); return go != null && go.activeInHierarchy; }
    // A click on an object whose path holds spaces (the host's click takes a path without them).
    static void Press(string path) { Find(path).SendMessage("OnClick", SendMessageOptions.DontRequireReceiver); FrameLoop.RunFor(Host.SECONDS_AFTER_ACTION); }
    /// <summary>
    /// Local y of the settings panel root. The tests expect 0 when the panel is deployed and about
    /// 809.41 when it is folded away.
    /// </summary>
    static float RootY() { return Find(Bar + "0_Settings/ClippedPanel/Root").transform.localPosition.y; }

    [Fact]
    public void TopBarBackGoesBackOnAChildScreenAsksToQuitAGameAndLogsOutOnMainMenu()
    {
        // On the main menu the back button shows its Logout variant.
        PerpetuousObjectBehaviour game = LoggedIn();
        Assert.True(Shown(Back + "/Logout"));
        Click(MoreGames);
        Assert.Equal("MoreGamesMenu", Screen());
        // On a child screen the Back variant replaces Logout.
        Assert.True(Shown(Back + "/Back") && !Shown(Back + "/Logout"));
        Click(Back);
        Assert.Equal("MainMenu", Screen());

        // Goes straight to GamePlay. Half a second of frames lets the bar switch to its Exit
        // variant.
        Menus.GoToScreen("GamePlay");
        FrameLoop.RunFor(0.5f);
        Assert.True(Shown(Back + "/Exit"));
        Click(Back);
        // In a game, back asks before quitting. The label only has to start with the localized
        // text.
        Assert.StartsWith(Localization.Localize("quit_game"), Find(Popup + "/Popup/FrontPanel/Warning Label").GetComponent<UILabel>().text);
        // Press is used here because the button path contains spaces.
        Press(Accept);
        Assert.Equal("MainMenu", Screen());

        // Back on the main menu asks for confirmation of logout, and accepting it ends the session
        // and removes the HUD.
        Click(Back);
        Assert.StartsWith(Localization.Localize("logout_confirmation_text"), Find(Popup + "/Popup/FrontPanel/Warning Label").GetComponent<UILabel>().text);
        Press(Accept);
        Assert.False(game.Account.IsLogged);
        Assert.False(Shown("HUD"));
    }

    [Fact]
    public void SettingsGearOpensAndClosesThePanelAndButtonsRunTheirActionHidingWhenSetTo()
    {
        LoggedIn();
        var toggle = Find(Gear).GetComponent<SelteZoButtonSettingsBehaviour>();
        // Fixes the order of the option buttons, which later paths and clicks depend on.
        Assert.Equal(new[] { "Music", "Fx", "Credits", "Facebook", "Logout" },
            Find(Options.TrimEnd('/')).transform.Cast<Transform>().Select(t => t.name).ToArray());
        Click(Gear);
        FrameLoop.RunFor(1f);
        // A first gear click deploys the panel to y 0, and a second click folds it back. The
        // comparison allows two decimal places.
        Assert.Equal(0f, RootY());
        Assert.Equal(SelteZoSettingsDeployment.deployed, toggle.State);
        Click(Gear);
        FrameLoop.RunFor(1f);
        Assert.Equal(809.41f, RootY(), 2);
        Assert.Equal(SelteZoSettingsDeployment.undeployed, toggle.State);

        Click(Gear);
        FrameLoop.RunFor(1f);
        // A checkbox such as Music leaves the panel open (y stays 0), whereas Credits changes
        // screen and folds the panel.
        Click(Options + "Music");
        FrameLoop.RunFor(1f);
        Assert.Equal(0f, RootY());
        Assert.NotNull(Find(Options + "Credits").GetComponent<SettingCreditsBehaviour>());
        Click(Options + "Credits");
        FrameLoop.RunFor(1f);
        Assert.Equal("CreditsMenu", Screen());
        Assert.Equal(809.41f, RootY(), 2);
    }

    [Fact]
    public void SettingsGearWorksAfterALoggedOutStartAndLogoutLogsTheGuestOut()
    {
        PerpetuousObjectBehaviour game = StartGame();
        // A logged-out start passes through language selection and the prelogin menu before the
        // top bar appears.
        Click("PerpetuousObject/Screens/LanguageSelectionMenu(Clone)/FrontPanel/ConfirmButton");
        Click("PerpetuousObject/Screens/MenuPrelogin(Clone)/bPlay");
        Assert.True(FrameLoop.RunUntil(() => Shown(Gear), 10f));
        Click(Gear);
        FrameLoop.RunFor(1f);
        Assert.Equal(0f, RootY());
        Click(Gear);
        FrameLoop.RunFor(1f);
        Assert.Equal(809.41f, RootY(), 2);

        Click(Gear);
        Click(Options + "Logout");
        // Logout first raises a MessagePopup. After the popup button press, the test expects the
        // session closed and the prelogin menu shown.
        Assert.Equal("MessagePopup", Screen());
        Press(Popup + "/Popup/FrontPanel/Cancel Button");
        Assert.False(game.Account.IsLogged);
        Assert.Equal("MenuPrelogin", Screen());
    }

    [Fact]
    public void SoundAndMusicCheckboxesMuteAudioManagerAndAreKeptAcrossStarts()
    {
        LoggedIn();
        AudioManager audio = AudioManager.instance;
        // The first AudioSource carries the menu music. Click sounds play on one of the others.
        AudioSource music = audio.GetComponents<AudioSource>()[0];
        Assert.True(music.isPlaying && music.clip.name == "MenuMusic" && !music.mute);
        Click(MoreGames);
        // Single requires exactly one other source to be playing, which is the click sound of the
        // navigation.
        AudioSource click = audio.GetComponents<AudioSource>().Skip(1).Single(s => s.isPlaying);
        Assert.Equal("Click", click.clip.name);
        Assert.False(click.mute);

        Click(Gear);
        Click(Options + "Music");
        Click(Options + "Fx");
        // A checked Music or Fx box means muted: both the sources and the manager flags are
        // switched off.
        Assert.True(music.mute && click.mute);
        Assert.False(audio.MusicOn || audio.FxOn);

        // Resets frames and reloads PlayerPrefs before a new start, so the checked boxes and the
        // mute must come back from saved preferences.
        FrameLoop.Reset();
        PlayerPrefs.Reload();
        StartGame();
        FrameLoop.RunFor(0.5f);
        Assert.True(Find(Options + "Music").GetComponent<UICheckbox>().isChecked && Find(Options + "Fx").GetComponent<UICheckbox>().isChecked);
        Assert.True(AudioManager.instance.GetComponents<AudioSource>()[0].mute);
        // Unchecking Fx again turns effects back on.
        Click(Options + "Fx");
        Assert.True(AudioManager.instance.FxOn);
    }

    [Fact]
    public void BackendSpinnerSpinsWhileTheBackendIsNotConnected()
    {
        LoggedIn();
        // transform.Find is used because GameObject.Find does not return inactive objects, and the
        // spinner starts inactive.
        Transform spinner = GameObject.Find("HUD").transform.Find("SelteZoRoot/SelteZo/General/4_BackendState/Rotative");
        Assert.False(spinner.gameObject.activeSelf);
        // The port is kept so that the backend can be restarted on the same address below.
        int port = Host.Backend.Port;
        Host.Backend.Stop();
        Click(MoreGames);
        Assert.True(FrameLoop.RunUntil(() => spinner.gameObject.activeSelf, 10f));
        float angle = spinner.localEulerAngles.z;
        FrameLoop.RunFor(0.1f);
        // A change in z rotation over 0.1 s shows that the spinner turns, not just that it is
        // visible.
        Assert.NotEqual(angle, spinner.localEulerAngles.z);
        BackendStandIn again = BackendStandIn.Start(port);
        // The restarted backend is stopped in finally so a failed wait does not leave it running
        // for other tests.
        try { Assert.True(FrameLoop.RunUntil(() => !spinner.gameObject.activeSelf, 30f)); }
        finally { again.Stop(); }
        Assert.Equal(Backend.BackendState.CONNECTED, Backend.instance.State);
    }

    [Fact]
    public void CreditsShowTheVersionAndTheCreditsLinesFromGameInfo()
    {
        LoggedIn();
        Click(Gear);
        Click(Options + "Credits");
        Assert.Equal("CreditsMenu", Screen());
        string menu = "PerpetuousObject/Screens/CreditsMenu(Clone)/";
        // The version label reads "v." followed by the configured version name, a dot and the
        // version number.
        Assert.Equal("v." + ConfigAsset.Instance.VersionName + "." + ConfigAsset.Instance.VersionNumber, Find(menu + "Version").GetComponent<UILabel>().text);
        Assert.Equal(new[] { "Domino Fun", "Programming", "The client team" },
            Find(menu + "ClippingCredits/Label").GetComponentsInChildren<UILabel>().Select(l => l.text).ToArray());
        float y = Find(menu + "ClippingCredits/Label").transform.localPosition.y;
        FrameLoop.RunFor(0.5f);
        // The credits label moves upward (y grows) as frames pass, which shows the credits scroll.
        Assert.True(Find(menu + "ClippingCredits/Label").transform.localPosition.y > y);
    }

    [Fact]
    public void MoreGamesListsTheOtherGamesAndOpensTheStoreUrlOfOne()
    {
        LoggedIn();
        Click(MoreGames);
        Transform grid = Find("PerpetuousObject/Screens/MoreGamesMenu(Clone)/ClippedPanel/Grid").transform;
        // The list fills asynchronously, so the test waits for both entries.
        Assert.True(FrameLoop.RunUntil(() => grid.childCount == 2, 10f));
        Transform parchis = grid.GetChild(0), chess = grid.GetChild(1);
        Assert.Equal("ParchisFun", parchis.Find("Name").GetComponent<UILabel>().text);
        Assert.Equal(Localization.Localize("game_description_chess"), chess.Find("Description").GetComponent<UILabel>().text);
        // Checks that the description was actually localized rather than left as its key.
        Assert.NotEqual("game_description_chess", chess.Find("Description").GetComponent<UILabel>().text);
        Assert.False(parchis.Find("Soon").gameObject.activeSelf);
        Assert.True(chess.Find("Soon").gameObject.activeSelf);
        // Printed captures console output while the first game item is clicked. The store URL
        // opening is asserted from that log line.
        string printed = Printed(() => Click("PerpetuousObject/Screens/MoreGamesMenu(Clone)/ClippedPanel/Grid/GameItem(Clone)"));
        Assert.Contains("[Application] OpenURL market://details?id=", printed);
    }

    [Fact]
    public void SceneLoaderShowsTheProgressHudAndLoadsTheMenusScene()
    {
        PerpetuousObjectBehaviour game = LoggedIn();
        SceneLoader loader = new GameObject("SceneLoader").AddComponent<SceneLoader>();
        // The HUD is assigned before any frame runs, so the loader has it when it first updates.
        loader.ProgressHUD = game.progressHUD;
        FrameLoop.RunFor(0.2f);
        Assert.Equal("MenusScene", Application.loadedLevelName);
        Assert.Equal(1f, game.progressHUD.progressBar.Progress);
        Assert.True(game.progressHUD.gameObject.activeSelf);
        // The HUD must be at a z below ConfigMenus.ZHidden.
        Assert.True(game.progressHUD.transform.localPosition.z < game.ConfigMenus.ZHidden);
    }

    [Fact]
    public void AssetBundleManagerGivesAnAssetFromALoadedBundleOrFromResources()
    {
        // The bundle is written inside the per-test copy of the resources, so Dispose removes it.
        string zip = Path.Combine(resources, "ui.bundle");
        using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        using (var w = new StreamWriter(archive.CreateEntry("Labels/Hello.prefab").Open()))
            w.Write("{ \"name\": \"Hello\", \"components\": [ { \"type\": \"UILabel\", \"fields\": { \"text\": \"from the bundle\" } } ] }");
        AssetBundleManager manager = AssetBundleManager.Instance;
        manager.AddAssetBundle("ui", new Uri(zip).AbsoluteUri, 1);
        // A registered bundle whose file does not exist. Its request is expected to answer null.
        manager.AddAssetBundle("broken", new Uri(zip + ".missing").AbsoluteUri, 1);
        manager.AddAssetBundle("local", "http://cdn.example/local.bundle", 0);
        var got = new Dictionary<string, Object>();
        // The callbacks store each result under its bundle name. "none" is not registered, so its
        // asset is expected to come from Resources, as is the asset for "local".
        foreach (var ask in new[] { ("Hello", "ui"), ("Credits/LabelLevel1", "none"), ("Credits/LabelLevel2", "local"), ("Hello", "broken") })
            manager.StartCoroutine(manager.GetAsset(ask.Item1, ask.Item2, o => got[ask.Item2] = o));
        manager.StartCoroutine(manager.GetAsset("Hello", "ui", o => got["ui again"] = o)); // while the first one loads the bundle
        // Five requests are outstanding, so five stored results mean every callback has answered,
        // including the null one for "broken".
        Assert.True(FrameLoop.RunUntil(() => got.Count == 5, 10f));
        Assert.Equal("from the bundle", ((GameObject)got["ui"]).GetComponent<UILabel>().text);
        Assert.Equal("from the bundle", ((GameObject)got["ui again"]).GetComponent<UILabel>().text);
        Assert.Equal("LabelLevel1", got["none"].name);
        Assert.Equal("LabelLevel2", got["local"].name);
        Assert.Null(got["broken"]);
    }

    // A 1x1 GIF: colours black, red, green, blue; frames of colour 1, 2 and 3 shown 0.1 s, 0.2 s and 0.3 s; looping.
    static byte[] Gif()
    {
        var b = new List<byte>(Encoding.ASCII.GetBytes("GIF89a")) { 1, 0, 1, 0, 0x81, 0, 0, 0, 0, 0, 255, 0, 0, 0, 255, 0, 0, 0, 255, 0x21, 0xFF, 11 };
        b.AddRange(Encoding.ASCII.GetBytes("NETSCAPE2.0"));
        b.AddRange(new byte[] { 3, 1, 0, 0, 0 });
        foreach (var (code, delay) in new[] { ((byte)0x4C, 10), ((byte)0x54, 20), ((byte)0x5C, 30) })
            b.AddRange(new byte[] { 0x21, 0xF9, 4, 0, (byte)delay, 0, 0, 0, 0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0, 2, 2, code, 1, 0 });
        b.Add(0x3B);
        return b.ToArray();
    }

    [Fact]
    public void AnimatedGifShowsItsFramesInOrderAtTheirDelaysOrReportsItsError()
    {
        var target = new GameObject("Gif");
        UITexture texture = target.AddComponent<UITexture>();
        // The texture stays disabled until the first frame has been decoded and shown.
        DallaBexGifTexture gif = DallaBexGifTexture.Initialize(Gif(), target, loopType: DallaBexGifTexture.LoopType.Loop);
        Assert.False(texture.enabled);
        var shown = new List<(Color, float)>();
        // Steps frames for 2 s of game time, calling Update by hand on each step.
        for (float start = Time.time; Time.time - start < 2f; FrameLoop.Step())
        {
            gif.Update();
            Texture2D t = texture.mainTexture as Texture2D;
            // A colour is recorded, with its time, only when the pixel differs from the last
            // recorded one, so each entry marks a frame change.
            if (t != null && (shown.Count == 0 || shown[shown.Count - 1].Item1 != t.GetPixel(0, 0))) shown.Add((t.GetPixel(0, 0), Time.time));
        }
        Assert.True(texture.enabled);
        Color[] colours = shown.Select(s => s.Item1).ToArray();
        // Expected playback starts on blue and then cycles red, green, blue.
        Assert.Equal(new[] { Color.blue, Color.red, Color.green, Color.blue, Color.red }, colours.Take(5));
        for (int i = 1; i < 4; i++)
            Assert.InRange(shown[i + 1].Item2 - shown[i].Item2, 0.1f * i - 0.001f, 0.1f * i + 2 * FrameLoop.FrameSeconds);

        // Once: the first pass loads the clip unseen, then it stays on the last frame.
        DallaBexGifTexture once = DallaBexGifTexture.Initialize(Gif(), target, loopType: DallaBexGifTexture.LoopType.Once);
        // Sixty steps go past one full pass of the clip, after which a Once clip has stopped.
        for (int i = 0; i < 60; i++, FrameLoop.Step()) once.Update();
        Assert.False(once.IsPlaying);
        Assert.Equal(Color.blue, ((Texture2D)texture.mainTexture).GetPixel(0, 0));

        // No loop type is passed here. Bytes that are not a GIF leave an error message instead of
        // frames.
        DallaBexGifTexture notGif = DallaBexGifTexture.Initialize(Encoding.ASCII.GetBytes("<html>not found</html>"), target);
        Assert.Contains("not a GIF", notGif.GetError());
    }

    [Fact]
    public void GoogleAnalyticsSendsTheHitAndReportsTheResponse()
    {
        var listener = new HttpListener();
        int port = 0;
        // Tries ports 18700 to 18799 and stops at the first one the listener can start on. A
        // failed start is followed by a fresh listener for the next try.
        for (port = 18700; port < 18800; port++)
            try { listener.Prefixes.Add("http://127.0.0.1:" + port + "/"); listener.Start(); break; }
            catch (HttpListenerException) { listener = new HttpListener(); }
        var hits = new List<string>();
        int status = 200;
        // Starts the receive chain. Answer handles one request and then arms the next.
        listener.BeginGetContext(Answer, null);
        void Answer(IAsyncResult r)
        {
            HttpListenerContext c;
            // EndGetContext throws once the listener is closed in finally, and returning here ends
            // the chain.
            try { c = listener.EndGetContext(r); } catch (Exception) { return; }
            lock (hits) hits.Add(c.Request.Url.PathAndQuery);
            // Answers with the current value of status, so the test can change the reply between
            // sends.
            c.Response.StatusCode = status;
            c.Response.Close();
            listener.BeginGetContext(Answer, null);
        }
        // A component on a new GameObject serves only to run the analytics coroutines.
        var runner = new GameObject("Analytics").AddComponent<UIWidget>();
        var common = new Dictionary<GoogleAnalyticsParameters, string>
        {
            { GoogleAnalyticsParameters.AppName, "DominoFun" }, { GoogleAnalyticsParameters.BundleID, "com.example.domino" },
            { GoogleAnalyticsParameters.PropertyId, "UA-1-1" }, { GoogleAnalyticsParameters.ClientID, "42" }, { GoogleAnalyticsParameters.AppVersion, "1.0" },
        };
        GoogleAnalyticsResponse Send(bool screen)
        {
            GoogleAnalyticsResponse response = null;
            // Each send copies the common parameters, so the screen or event entries never leak
            // into common. A removal from common itself does affect every later send.
            var p = new Dictionary<GoogleAnalyticsParameters, string>(common);
            if (screen)
            {
                var request = new GoogleAnalyticsRequestLogScreen();
                p[GoogleAnalyticsParameters.Screen] = "Credits Menu";
                request.Init(p);
                runner.StartCoroutine(GoogleAnalytics.LogScreen(request, r => response = r.Response));
            }
            else
            {
                var request = new GoogelAnalyticsRequestLogEvent();
                p[GoogleAnalyticsParameters.EventCategory] = "menu";
                p[GoogleAnalyticsParameters.EventAction] = "open";
                request.Init(p);
                runner.StartCoroutine(GoogleAnalytics.LogEvent(request, r => response = r.Response));
            }
            // Waits up to 10 s for the coroutine to report, and returns the response.
            Assert.True(FrameLoop.RunUntil(() => response != null, 10f));
            return response;
        }
        try
        {
            // Before the host mapping is set, the send cannot reach the local listener and reports
            // NoConnection.
            Assert.Equal(GoogleAnalyticsResponseStatus.NoConnection, Send(true).Status);
            // Maps the analytics host to the local listener. The sends after this line reach it
            // and are recorded in hits.
            Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "www.google-analytics.com=127.0.0.1:" + port);
            Assert.Equal(GoogleAnalyticsResponseStatus.Ok, Send(true).Status);
            Assert.Equal(GoogleAnalyticsResponseStatus.Ok, Send(false).Status);
            // hits keeps arrival order: the screen hit first, then the event hit.
            Assert.StartsWith("/collect?t=appview&", hits[0]);
            Assert.Contains("&cd=Credits+Menu&", hits[0]);
            Assert.Contains("&tid=UA-1-1&", hits[0]);
            Assert.Contains("&v=1&", hits[0]);
            Assert.StartsWith("/collect?t=event&", hits[1]);
            // An '&' is appended so the check also matches when ea is the last parameter of the
            // query.
            Assert.Contains("&ec=menu&ea=open&", hits[1] + "&");
            status = 204;
            GoogleAnalyticsResponse noContent = Send(false);
            // A 204 reply is treated as an error, with the HTTP status line as the message.
            Assert.Equal(GoogleAnalyticsResponseStatus.Error, noContent.Status);
            Assert.Equal("HTTP/1.1 204 No Content", noContent.Message);
            status = 500;
            // A 500 reply is reported as NoConnection rather than Error.
            Assert.Equal(GoogleAnalyticsResponseStatus.NoConnection, Send(true).Status);
            common.Remove(GoogleAnalyticsParameters.ClientID);
            // Without a client id, building or sending the hit throws ArgumentException.
            Assert.Throws<ArgumentException>(() => Send(true));
        }
        finally { listener.Close(); }
    }
}
