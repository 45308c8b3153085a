/*
 * Exercises the backend client, game info, account and SmartFox client, mostly by building the
 * start scene and polling frames until a state or callback arrives. The constructor subscribes to
 * the static Backend.onBackendStateChange and appends each new state to `states`, and Dispose
 * nulls that event. Await turns a callback-style backend call into a blocking wait, and Connected
 * waits for CONNECTED. Some tests stop and restart the host's servers to drive failure and retry
 * paths. One runs its own HttpListener that returns non-backend bodies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The core services as the start scene joins them: backend client, game info, account, SmartFox client.</summary>
public class ServiceTests : GameTest
{
    /// <summary>
    /// Filled in order of change by the handler added in the constructor. Tests clear it to look
    /// only at later changes.
    /// </summary>
    private readonly List<Backend.BackendState> states = new List<Backend.BackendState>();

    public ServiceTests() { Backend.onBackendStateChange += (backend, before) => states.Add(backend.State); }

    public override void Dispose()
    {
        // Assigning null drops every handler on this static event, not just the one this instance
        // added.
        Backend.onBackendStateChange = null;
        base.Dispose();
    }

    private static PerpetuousObjectBehaviour Connected()
    {
        PerpetuousObjectBehaviour game = Host.BuildScene();
        Assert.True(FrameLoop.RunUntil(() => game.Backend.State == Backend.BackendState.CONNECTED, 10f), "not connected");
        return game;
    }

    /// <summary>Runs the frames until the callback of a backend call comes; gives what it got.</summary>
    private static (bool ok, BackendResponse response) Await(Action<Action<bool, BackendResponse>> call)
    {
        (bool, BackendResponse)? got = null;
        // A nullable tuple tells "no answer yet" apart from an answer with ok false. The wait ends
        // at the first callback or fails after 10 s.
        call((ok, response) => got = (ok, response));
        Assert.True(FrameLoop.RunUntil(() => got != null, 10f), "no answer");
        return got.Value;
    }

    [Fact]
    public void WithNoServerTheBackendFailsAndRetriesUntilOneListens()
    {
        // With the servers stopped before the scene is built, connectionTries reaching 2 shows a
        // retry after failure. Once the servers restart, a later try must connect.
        Host.StopStandIns();
        PerpetuousObjectBehaviour game = Host.BuildScene();
        Assert.True(FrameLoop.RunUntil(() => game.Backend.connectionTries >= 2, 10f));
        Assert.Contains(Backend.BackendState.CONNECTION_FAILED, states);
        Assert.DoesNotContain(Backend.BackendState.CONNECTED, states);
        Host.StartStandIns();
        Assert.True(FrameLoop.RunUntil(() => game.Backend.State == Backend.BackendState.CONNECTED, 10f));
    }

    [Fact]
    public void BackendCallsAreSignedAndAnswerWhatTheServerComputed()
    {
        Connected();
        var seen = new List<IDictionary<string, string>>();
        // Requests are added to `seen` under a lock and read back under the same lock at the end.
        Host.Backend.Received = p => { lock (seen) seen.Add(p); };
        var created = Await(done => BackendMethods.CreateUserInn("coreuser", "coreuser@example.com", 0, "ES", "secret", onDone: done));
        Assert.True(created.ok);
        // The new user's id comes from the CreateUser response and is used for every later call.
        int userId = (int)created.response.Response["userId"];

        var info = Await(done => BackendMethods.GetUserInfo(userId, AlbeRixConfig.GameName, "0", done));
        Assert.Equal("coreuser", info.response.Response["username"]);
        List<BackendEntityObject> objects = null;
        bool objectsOk = false;
        BackendMethods3.GetEntityObjects(userId, (ok, response, list) => { objectsOk = ok; objects = list; });
        Assert.True(FrameLoop.RunUntil(() => objects != null, 10f));
        Assert.True(objectsOk);
        // A new user starts with 1000 credits.
        Assert.Equal(1000, objects.Single(o => o.ProgId == "credits").Amount);

        Await(done => BackendMethods3.NotifyObjectConsecution3(AlbeRixConfig.ProgIdPoints, AlbeRixConfig.Community, ConsecutionMotiveV3.got,
            userId, AlbeRixConfig.GameName, AlbeRixConfig.GameName, 30, "100", done));
        objects = null;
        BackendMethods3.GetEntityObjects(userId, (ok, response, list) => objects = list);
        Assert.True(FrameLoop.RunUntil(() => objects != null, 10f));
        // After the consecution call, credits read 900, 100 less than at creation.
        Assert.Equal(900, objects.Single(o => o.ProgId == "credits").Amount);
        var week = Await(done => BackendMethods3.GetRanking(AlbeRixConfig.ProgIdPoints, AlbeRixConfig.Community, AlbeRixConfig.GameName,
            ((int)BackendRankingPeriodType.WEEK).ToString(), userId, done));
        Assert.True(week.response.Response.ContainsKey("WEEK"));

        IDictionary<string, string> request;
        lock (seen) request = seen.First(p => p["action"] == "CreateUser");
        // The CreateUser request carried timestamp, key and value, and value must equal the
        // evaluation of the first two. The next line checks that different keys give different
        // values for one timestamp.
        Assert.Equal(new SecretAlgorithm().evaluate(long.Parse(request["timestamp"]), long.Parse(request["key"])), request["value"]);
        Assert.NotEqual(new SecretAlgorithm().evaluate(1400000000L, 3L), new SecretAlgorithm().evaluate(1400000000L, 4L));
    }

    [Fact]
    public void AnErrorReplyReachesOnBackendErrorAndTheCallbackWithOkFalse()
    {
        Connected();
        var errors = new List<BackendResponse>();
        // The listener is added to a static event and removed in finally so that it does not reach
        // later tests.
        BackendMethods.OnBackendError listener = errors.Add;
        BackendMethods.onBackendError += listener;
        try
        {
            var answer = Await(done => BackendMethods.GetUserInfo(999, AlbeRixConfig.GameName, "0", done));
            Assert.False(answer.ok);
            // User 999 does not exist, so the callback gets ok false, and the same response object
            // reaches the error listener exactly once.
            Assert.Same(answer.response, Assert.Single(errors));
            Assert.Equal("BackendUnknownElement", answer.response.Error.type);
        }
        finally { BackendMethods.onBackendError -= listener; }
    }

    [Fact]
    public void GameInfoLoadsTheCatalogueAndAnswersLookups()
    {
        PerpetuousObjectBehaviour game = Host.BuildScene();
        // >= accepts LoadedRemote and any later state.
        Assert.True(FrameLoop.RunUntil(() => game.GameInfo.State >= GameInfoBehaviour.GameInfoState.LoadedRemote, 10f));
        Assert.Equal(1, GameInfoBehaviour.GetId("credits"));
        Assert.Equal("Toros", game.GameInfo.GetValue("credits", "name"));
        Assert.Equal(7, game.GameInfo.GameObjects.GetIdsByType("skin").Count());
        Assert.Contains("achievement_firstgame_DominoFun", game.GameInfo.GameObjects.GetProgIdsByType("achievement"));
        // An unknown progId gives BackendGameObjects.UNKNOWN_ID instead of throwing, and the
        // extra-data lookups take a default for absent keys.
        Assert.Equal(BackendGameObjects.UNKNOWN_ID, game.GameInfo.GameObjects.GetId("nothing"));
        Assert.Equal(150L, game.GameInfo.GameObjects["hair_punk"].GetExtraData<long>(AlbeRixGameObjectTypeInfo.avatarcomplement_price, 0));
        Assert.Equal("hair", GameObjectInfoAccessor.GetExtraData<string>(game.GameInfo.GameObjects["hair_punk"], AlbeRixGameObjectTypeInfo.avatarcomplement_tab, null));
    }

    [Fact]
    public void SmartFoxClientOfALoadedAccountLogsInAndJoinsTheLobby()
    {
        int userId = CreateUser("carla", "secret");
        KeepLoggedIn(userId);
        PerpetuousObjectBehaviour game = Host.BuildScene();
        // The HUD's chat and online-users lists are left out.
        UnityEngine.Object.DestroyImmediate(GameObject.Find("HUD"));
        SFS sfs = game.SFSClient.SfsClient;
        // Joining goes through the kept login and the SmartFox login, so it gets up to 20 s. The
        // failure message shows the state reached.
        Assert.True(FrameLoop.RunUntil(() => sfs.State == SFS.SFSState.JOINED, 20f), "state " + sfs.State);
        Assert.Equal("Lobby", sfs.room.Name);
        // The server must know the user under the user id as name in the configured zone.
        Assert.NotNull(Host.SmartFox.GetUserByName(AlbeRixConfig.SfsZone, userId.ToString()));
    }

    [Fact]
    public void SmartFoxClientOutOfARoomAnswersAJoinAndNoGameAndKeepsTheExtensionClass()
    {
        PerpetuousObjectBehaviour game = Host.BuildScene();
        SFS sfs = game.SFSClient.SfsClient;
        FrameLoop.RunFor(0.5f);
        bool? joined = null;
        // With no login and no room, the callback runs inside JoinLobby with false, which is why
        // it is asserted at once.
        sfs.JoinLobby(ok => joined = ok);
        Assert.False(joined);
        Assert.False(sfs.isGameStarted);
        sfs.SFSInit(AlbeRixConfig.SfsServer, AlbeRixConfig.SfsPort, SFSProtocol.direct);
        // SFSInit must leave the extension ids taken from GamePrivateConfig in place.
        Assert.Equal((game.GamePrivateConfig.SFSExtensionName, game.GamePrivateConfig.SFSExtensionClassName), (sfs.ExtensionId, sfs.ExtensionClassName));
    }

    [Fact]
    public void AnIdleBackendPingsAndReconnectsWhenThePingFails()
    {
        PerpetuousObjectBehaviour game = Connected();
        // Requests returns a counter of the named action's requests from here on. 61 idle seconds
        // must bring exactly one GetTimestampDiff ping.
        Func<int> pings = Requests("GetTimestampDiff");
        FrameLoop.RunFor(61f);
        Assert.Equal(1, pings());
        Assert.Equal(Backend.BackendState.CONNECTED, game.Backend.State);

        Host.StopStandIns();
        states.Clear();
        // After the servers stop, the first recorded change is back to INITED, and
        // CONNECTION_FAILED must follow within 65 s.
        Assert.True(FrameLoop.RunUntil(() => states.Contains(Backend.BackendState.CONNECTION_FAILED), 65f));
        Assert.Equal(Backend.BackendState.INITED, states[0]);
        Host.StartStandIns();
        Assert.True(FrameLoop.RunUntil(() => game.Backend.State == Backend.BackendState.CONNECTED, 10f));
    }

    [Fact]
    public void RemoteLoadsThatFailAreRetriedOnceEachUntilTheyLoad()
    {
        int userId = CreateUser("dora", "secret");
        KeepLoggedIn(userId);
        Func<int> catalogues = Requests("GetGameObjects", 2), objects = Requests("GetEntityObjects", 2), logins = Requests("NotifyLogin");
        PerpetuousObjectBehaviour game = Host.BuildScene();
        Assert.True(FrameLoop.RunUntil(() => game.GameInfo.State >= GameInfoBehaviour.GameInfoState.LoadedRemote
            && game.Account.State == AccountBehaviour.AccountState.Loaded, 20f), game.GameInfo.State + " " + game.Account.State);
        FrameLoop.RunFor(2f);
        // Catalogue and objects loads are each requested three times, while NotifyLogin is sent
        // only once.
        Assert.Equal((3, 3, 1), (catalogues(), objects(), logins()));
        Assert.Equal(1, GameInfoBehaviour.GetId("credits"));
        Assert.Equal(1000, game.Account.Credits);
    }

    [Fact]
    public void SmartFoxLoginRefusedAsAlreadyLoggedStopsAndOtherRefusalsRetry()
    {
        int userId = CreateUser("fran", "secret");
        KeepLoggedIn(userId);
        // The user is logged in on the SmartFox server beforehand, so the client's login is
        // refused as already logged.
        Host.SmartFox.LogIn(AlbeRixConfig.SfsZone, userId.ToString());
        PerpetuousObjectBehaviour game = Host.BuildScene();
        UnityEngine.Object.DestroyImmediate(GameObject.Find("HUD"));
        SFS sfs = game.SFSClient.SfsClient;
        int refusals = 0;
        sfs.onLoginError += (o, e) => refusals++;
        Assert.True(FrameLoop.RunUntil(() => refusals == 1, 20f));
        FrameLoop.RunFor(5f);
        // That refusal is not retried: after 5 more seconds there is still one refusal and the
        // state is NONE.
        Assert.Equal((1, SFS.SFSState.NONE), (refusals, sfs.State));

        FrameLoop.Reset();
        // Frames and saved prefs are reset so a fresh scene starts with the kept login.
        PlayerPrefs.Reload();
        game = Host.BuildScene();
        UnityEngine.Object.DestroyImmediate(GameObject.Find("HUD"));
        sfs = game.SFSClient.SfsClient;
        // The zone does not exist on the server until AddZone below, so logins are refused and
        // retried, and two refusals are awaited.
        sfs.Zone = "Tournament";
        refusals = 0;
        sfs.onLoginError += (o, e) => refusals++;
        Assert.True(FrameLoop.RunUntil(() => refusals == 2, 20f));
        Sfs2X.SmartFox refused = sfs.SfsClient;
        Assert.True(FrameLoop.RunUntil(() => sfs.SfsClient != refused, 20f));   // the client given up after 15 seconds is closed
        Assert.False(refused.IsConnected);
        Host.SmartFox.AddZone("Tournament");
        Assert.True(FrameLoop.RunUntil(() => sfs.State == SFS.SFSState.JOINED, 20f));
    }

    [Fact]
    public void RepliesThatAreNoBackendAnswerReachTheCallerAsErrors()
    {
        var bodies = new Dictionary<string, string>
        {
            { "Html", "<html>Fatal error</html>" }, { "Empty", "" }
        };
        // Binding to port 0 lets the system choose a free port, which is released for the
        // HttpListener to take.
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var server = new System.Net.HttpListener();
        server.Prefixes.Add("http://127.0.0.1:" + port + "/");
        server.Start();
        new System.Threading.Thread(() =>
        {
            while (server.IsListening)
            {
                System.Net.HttpListenerContext context;
                // GetContext throws once the server stops, which ends this background loop.
                try { context = server.GetContext(); } catch (Exception) { return; }
                string body;
                // Answers by the "action" query value: known actions get their body, and anything
                // else gets an empty reply.
                bodies.TryGetValue(context.Request.QueryString["action"] ?? "", out body);
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(body ?? "");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
        try
        {
            Backend backend = new GameObject("Backend").AddComponent<Backend>();
            // The backend is pointed at the local listener over HTTP instead of the host's server.
            backend.Init(new BackendInitData_2_1(new Dictionary<object, object>
                { { BackendInitDataSetKey.url, "127.0.0.1" }, { BackendInitDataSetKey.port, port }, { BackendInitDataSetKey.protocolType, BackendProtocolType.HTTP } }));
            foreach (string action in bodies.Keys)
            {
                var answer = Await(done => BackendMethods.CreateUser(new Dictionary<string, string> { { "action", action } }, done));
                // Each body must come back as ok false with an Error set, and the action name
                // labels a failure.
                Assert.False(answer.ok, action);
                Assert.NotNull(answer.response.Error);
            }
        }
        finally { server.Stop(); }
    }
}
