using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// A test that starts the program as the host does: stand-ins on this machine, the start scene, the frame loop.
/// Each test has its own PlayerPrefs folder.
/// </summary>
[Collection("Engine")]
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// Each test instance gets its own folder, so PlayerPrefs written by one test never reach
    /// another.
    /// </summary>
    private readonly string prefsFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        // The path is set before PlayerPrefs.Reload so that the reload reads this test's empty
        // folder and not the previous test's.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", prefsFolder);
        PlayerPrefs.Reload();
        FrameLoop.Reset();
        Host.StartStandIns();
    }

    public virtual void Dispose()
    {
        FrameLoop.Reset();
        Host.StopStandIns();
        // Only an IOException is swallowed. A folder still in use stays behind rather than failing
        // the test.
        try { Directory.Delete(prefsFolder, true); } catch (IOException) { }
    }

    protected static MenuControllerBehaviour Menus { get { return PerpetuousObjectBehaviour.Instance.MenuController; } }

    /// <summary>Builds the start scene and runs until the first screen shows.</summary>
    protected static PerpetuousObjectBehaviour StartGame()
    {
        PerpetuousObjectBehaviour game = Host.BuildScene();
        Assert.True(FrameLoop.RunUntil(() => Screen() != null, 30f), "no screen shown");
        return game;
    }

    /// <summary>The screen or popup shown last, by its prefab name.</summary>
    protected static string Screen()
    {
        Transform screens = PerpetuousObjectBehaviour.Instance.transform.Find(PerpetuousObjectBehaviour.Instance.ConfigMenus.ScreensRoot);
        string shown = null;
        // The lowest local z is taken as the front one. Because of `<=`, among equal z the later
        // sibling wins.
        float z = float.MaxValue;
        foreach (Transform menu in screens)
            if (menu.gameObject.activeSelf && menu.localPosition.z <= z) { z = menu.localPosition.z; shown = menu.name.Replace("(Clone)", ""); }
        return shown;
    }

    /// <summary>A user the backend stand-in knows, as a create-account request makes it; its id.</summary>
    protected static int CreateUser(string name, string password)
    {
        string reply = Host.Backend.Handle(new Dictionary<string, string>
        {
            { "action", "CreateUser" }, { "register", "inn" }, { "username", name }, { "password", password },
            { "email", name + "@example.com" }, { "community", AlbeRixConfig.Community }, { "gameName", AlbeRixConfig.GameName }
        });
        var message = (Dictionary<string, object>)((Dictionary<string, object>)MiniJSON.JsonDecode(reply))["message"];
        return (int)message["userId"];
    }

    /// <summary>A former session that logged the user in (its first login of the day noted): what it kept in PlayerPrefs stays for the next start.</summary>
    protected static void KeepLoggedIn(int userId)
    {
        bool statsAsked = false;
        // The flag is ORed in, so it stays true once stats were asked. The handler is set before
        // the scene is built, so the first request is seen.
        Host.Backend.Received = p => statsAsked |= p.ContainsKey("action") && p["action"] == "GetUserStats";
        PerpetuousObjectBehaviour game = Host.BuildScene();
        game.LogIn(userId);
        Assert.True(FrameLoop.RunUntil(() => game.Account.State == AccountBehaviour.AccountState.Loaded && statsAsked, 30f), "not logged in");
        Host.Backend.Received = null;
        // The extra second lets the session finish writing what it keeps. The reset and reload
        // then make the next StartGame a fresh start over the same PlayerPrefs.
        FrameLoop.RunFor(1f);
        FrameLoop.Reset();
        PlayerPrefs.Reload();
    }

    /// <summary>Counts the requests of an action that reach the backend stand-in; the first ones fail as a server error.</summary>
    protected static Func<int> Requests(string action, int failing = 0)
    {
        int count = 0;
        // Any handler already set is kept and called first, so counters for several actions stack.
        Action<IDictionary<string, string>> before = Host.Backend.Received;
        Host.Backend.Received = p =>
        {
            if (before != null) before(p);
            if (p["action"] != action) return;
            // Failed requests are counted too. For example, with failing 2, requests 1 and 2
            // throw, request 3 passes, and the count reads 3.
            if (System.Threading.Interlocked.Increment(ref count) <= failing) throw new InvalidOperationException("server error");
        };
        return () => count;
    }

    protected static string Click(string path) { return Host.Execute("click " + path); }

    /// <summary>What the action prints to the console (OpenURL, ExternalCall).</summary>
    protected static string Printed(Action action)
    {
        TextWriter before = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        // Console.Out is restored even when the action throws.
        try { action(); } finally { Console.SetOut(before); }
        return output.ToString();
    }
}
