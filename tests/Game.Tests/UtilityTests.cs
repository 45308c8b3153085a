/*
 * Checks the game's support code in isolation, with no scene started: it covers backend replies
 * and errors, typed dictionary access with defaults, backend protocols and their signed addresses,
 * task queues and looping tasks, config settings, XML lookup, analytics parameter checks, random
 * numbers, undo and URL building, and the net state checker. Every test class here runs in xUnit's
 * "Engine" collection, so its tests run one at a time, and most tests reset FrameLoop before they
 * start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyteTec.Concurrent;
using CyteTec.Numbers;
using CyteTec.XML;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class UtilityTests
{
    public UtilityTests() { FrameLoop.Reset(); }

    [Fact]
    public void RepliesGiveResultMessageAndError()
    {
        // The "message" object becomes Response, and the user info reads its id from the same
        // dictionary.
        var ok = new BackendResponse((Dictionary<string, object>)MiniJSON.JsonDecode("{\"result\":true,\"message\":{\"userId\":12,\"name\":\"ana\"}}"));
        Assert.True(ok.Result);
        Assert.Equal(12, (int)ok.Response["userId"]);
        Assert.Equal(12, new BackendUserInfo(ok.Response).Id);
        var offer = BackendInteraction.NewInstance(new Dictionary<string, object> { { "id", 7 }, { "type", "recommendation_email" }, { "user1Id", 12 }, { "user1Name", "ana" } });
        // An interaction with only its first user set reports -1 and null for the second.
        Assert.Equal((12, -1, null), (offer.User1Id, offer.User2Id, offer.User2Name));   // no second user yet

        var failed = new BackendResponse((Dictionary<string, object>)MiniJSON.JsonDecode("{\"result\":false,\"message\":{\"code\":404,\"type\":\"USER\",\"message\":\"no user\"}}"));
        var error = new BackendError();
        // BackendError takes code, type and message from the failed reply's message object.
        error.Set(failed.Response);
        Assert.False(failed.Result);
        Assert.Equal((404, "USER", "no user"), (error.code, error.type, error.message));

        // The truncated JSON makes the decode result null, and BackendResponse treats that as a
        // failed reply with an empty Response. MiniJSON records where parsing stopped.
        var malformed = new BackendResponse((Dictionary<string, object>)MiniJSON.JsonDecode("{result: tru"));
        Assert.False(malformed.Result);
        Assert.Empty(malformed.Response);
        Assert.True(MiniJSON.GetLastErrorIndex() >= 0);
    }

    [Fact]
    public void SafeAccessGivesTypedValuesDefaultsAndValidationErrors()
    {
        var data = new Dictionary<string, object> { { "port", 9933 }, { "zone", "DominoFun" } };
        Assert.Equal(9933, SecureDictionaryAccesor.Get<int>(data, "port", -1));
        Assert.Equal(-1, SecureDictionaryAccesor.Get<int>(data, "missing", -1));
        // A key that holds a value of the wrong type gives the default, just as a missing key
        // does.
        Assert.Equal(-1, SecureDictionaryAccesor.Get<int>(data, "zone", -1));
        Assert.Equal(BackendProtocolType.DNS, SecureEnum.Parse<BackendProtocolType>("DNS", BackendProtocolType.HTTP));
        Assert.Equal(BackendProtocolType.HTTP, SecureEnum.Parse<BackendProtocolType>("nonsense", BackendProtocolType.HTTP));
        Assert.Equal(7, SecureCasting.Cast<int>("x", 7));

        var validator = new DictionaryValidator(new Dictionary<object, Type> { { "port", typeof(int) }, { "host", typeof(string) } });
        // Only "host" is missing, and the thrown message names it.
        var ex = Assert.Throws<ArgumentException>(() => validator.Validate(data));
        Assert.Contains("host", ex.Message);
    }

    [Fact]
    public void BackendProtocolsSignWithTheAddressToCall()
    {
        var hello = new Dictionary<string, string> { { "action", "GetTimestampDiff" } };
        IBackendProtocol direct = BackendProtocolFactory.NewInstance(BackendProtocolType.Direct);
        direct.Init(new Dictionary<string, object> { { "host", "127.0.0.1" }, { "port", 8085 } });
        Assert.Equal("127.0.0.1:8085", direct.Sign(hello));
        // A hello reply that carries a host and port replaces the address given at Init, so later
        // signatures point at the new pair.
        Assert.True(direct.HelloResponded(new BackendResponse((Dictionary<string, object>)MiniJSON.JsonDecode(
            "{\"result\":true,\"message\":{\"timestampDiff\":0,\"host\":\"127.0.0.2\",\"port\":8086}}"))));
        Assert.Equal("127.0.0.2:8086", direct.Sign(hello));

        IBackendProtocol dns = BackendProtocolFactory.NewInstance(BackendProtocolType.DNS);
        dns.Init(new Dictionary<string, object> { { "domain", "localhost" } });
        // Before the domain is resolved, the DNS protocol signs with the domain itself on port
        // 9999.
        dns.GetParametersHello();   // not resolved yet: the domain itself
        Assert.Equal("http://localhost:9999", dns.Sign(hello));
    }

    private class CountingLoop : UTaskActionLoop
    {
        public int runs;
        protected override void Init() { }
        protected override TaskAction GetAction()
        {
            // The broadcast after each run tells the queue the current task is done. Without it
            // the queue would hold back the next task, as QueuedTasksWaitForTheCurrentOneToFinish
            // shows.
            return new TaskAction(p => { runs++; taskQueue.taskQueue.TaskMessageBroadcast(this, TaskQueueEventArgs.Empty); });
        }
    }

    [Fact]
    public void TaskQueueRunsLoopActionsOnTheirPeriod()
    {
        var owner = new GameObject("Root");
        // The owner is built inactive so the queue and loop are configured before their enable and
        // start code runs.
        owner.SetActive(false);
        owner.AddComponent<UTaskQueue>().Id = "Notifications";
        CountingLoop loop = owner.AddComponent<CountingLoop>();
        loop.taskQueueId = "Notifications";
        loop.period = 1000;
        loop.repetitions = 3;
        owner.SetActive(true);

        FrameLoop.RunFor(1.5f);
        // After 1.5 s the loop has run twice. Five more seconds add only one run, because
        // repetitions caps it at 3, after which isOn is false.
        Assert.Equal(2, loop.runs);
        FrameLoop.RunFor(5f);
        Assert.Equal(3, loop.runs);
        Assert.False(loop.isOn);

        // a loop whose queue id names no queue of its owner has no loop to run: it waits, quietly
        var exceptions = new List<string>();
        // Exceptions are collected through the log callback because a failing MonoBehaviour only
        // logs them. The callback is removed before the asserts so later tests do not feed this
        // list.
        Application.RegisterLogCallback((text, trace, type) => { if (type == LogType.Exception) exceptions.Add(text); });
        var lone = new GameObject("Lone");
        lone.SetActive(false);
        // Lone has no UTaskQueue, so the loop finds no queue named "Notifications".
        CountingLoop idle = lone.AddComponent<CountingLoop>();
        idle.taskQueueId = "Notifications";
        lone.SetActive(true);
        FrameLoop.RunFor(1.5f);
        Application.RegisterLogCallback(null);
        Assert.Equal(0, idle.runs);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void QueuedTasksWaitForTheCurrentOneToFinish()
    {
        var queue = new TaskQueue(true);
        var order = new List<string>();
        queue.EnqueueTask(new CyteTec.Concurrent.Task(this, new TaskAction(p => order.Add("first"))));
        queue.EnqueueTask(new CyteTec.Concurrent.Task(this, new TaskAction(p => order.Add("second"))));
        // The first task runs as soon as it is enqueued, and the second waits for a broadcast from
        // the running task.
        Assert.Equal(new[] { "first" }, order);
        queue.TaskMessageBroadcast(this, TaskQueueEventArgs.Empty);
        Assert.Equal(new[] { "first", "second" }, order);
    }

    [Fact]
    public void ConfigReadsTypedSettings()
    {
        Assert.Equal("DominoFun", AlbeRixConfig.GameName);
        Assert.Equal(9933, AlbeRixConfig.SfsPort);
        Assert.Equal(SFSProtocol.direct, AlbeRixConfig.SfsProtocol);
        Assert.Equal(Logging.Severity.Warning, AlbeRixConfig.LoggingSeverity);
        Assert.False(AlbeRixConfig.ForceGameObjects);

        var item = new ConfigAssetItem { Type = ConfigAssetItemType.Group };
        var groupItems = new List<ConfigAssetItemGroup> { new ConfigAssetItemGroup { Id = "inner" } };
        var radios = new List<string> { "low", "high" };
        item.GroupItems = groupItems;
        item.ValueRadios = radios;
        groupItems[0].ValueRadios = radios;
        // The setters keep the given list instances rather than copies.
        Assert.Same(groupItems, item.GroupItems);
        Assert.Same(radios, item.ValueRadios);
        Assert.Same(radios, groupItems[0].ValueRadios);

        // A stored decimal, on a machine whose locale writes a decimal comma
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        try
        {
            // es-ES writes decimals with a comma, yet the stored "0.25" must still read as 0.25
            // with no type error, for items and group items alike.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("es-ES");
            var decimalItem = new ConfigAssetItem { Type = ConfigAssetItemType.Decimal, Value = "0.25" };
            var decimalInGroup = new ConfigAssetItemGroup { Type = ConfigAssetItemTypeInGroup.Decimal, Value = "0.25" };
            Assert.Equal((0.25, ""), (decimalItem.GetValue<double>(), decimalItem.TypeError));
            Assert.Equal((0.25, ""), (decimalInGroup.GetValue<double>(), decimalInGroup.TypeError));
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void XmlParsesNodesAndFindsThemByName()
    {
        var xml = new Xml("<credits><group><name>Ana</name><name>Luis</name></group><name>Eva</name></credits>");
        // GetNodes finds nodes at any depth, in document order: the two inside the group come
        // before the one at the top level.
        Assert.Equal(new[] { "Ana", "Luis", "Eva" }, xml.GetNodes("name").Select(n => n.Value));
    }

    [Fact]
    public void AnalyticsRequestRefusesMissingMandatoryParameters()
    {
        var ex = Assert.Throws<ArgumentException>(() => new GoogleAnalyticsRequestLogScreen().Init(
            new Dictionary<GoogleAnalyticsParameters, string> { { GoogleAnalyticsParameters.AppName, "Domino" } }));
        // The message names the missing ClientID and not the AppName that was given.
        Assert.Contains("ClientID", ex.Message);
        Assert.DoesNotContain("AppName", ex.Message);
    }

    [Fact]
    public void HelpersKeepTheirRules()
    {
        var random = new LongRandom();
        // 200 draws between 10 and 20 must all fall in that range, and 200 draws between 0 and 100
        // must reach both the lowest and the highest quarter.
        Assert.All(Enumerable.Range(0, 200).Select(i => random.NextLong(10, 20)), v => Assert.InRange(v, 10, 20));
        long[] draws = Enumerable.Range(0, 200).Select(i => random.NextLong(0, 100)).ToArray();
        Assert.Contains(draws, v => v < 25);
        Assert.Contains(draws, v => v >= 75);
        var undone = new List<int>();
        var undo = new CyteTec.Collections.UndoStack();
        undo.RegisterUndoAction(new CyteTec.Collections.UndoAction(p => undone.Add(1)));
        undo.RegisterUndoAction(new CyteTec.Collections.UndoAction(p => undone.Add((int)p[0]), 2));
        // Undo runs the actions last-in first-out. The second action gets its registered 2 in
        // p[0], and the third Undo finds nothing left and does nothing.
        undo.Undo(); undo.Undo(); undo.Undo();
        Assert.Equal(new[] { 2, 1 }, undone);
        // The value goes through the given escape function ("a b&c" becomes "a+b%26c") before it
        // is joined to the base with "?q=".
        Assert.Equal("http://h/p?q=a+b%26c", URLBuilder.BuildURLStatic("http://h/p", new Dictionary<string, string> { { "q", "a b&c" } }, WWW.EscapeURL));
    }
}

[Collection("Engine")]
public class NetStateTests
{
    [Fact]
    public void ListenerFollowsPingsAndChecksMoreOftenWhileOffline()
    {
        FrameLoop.Reset();
        var go = new GameObject("Net");
        go.SetActive(false);
        NetStateChecker checker = go.AddComponent<NetStateChecker>();
        // With this first address the listener stays not Ok, and while it is not Ok the checker
        // uses the listener's 5 s period.
        checker.Ip = "203.0.113.9";
        NetStateListener listener = go.AddComponent<NetStateListener>();
        listener.checkFrequencySecondsKO = 5f;
        go.SetActive(true);

        FrameLoop.RunFor(3f);
        Assert.False(listener.Ok);
        Assert.Equal(5f, checker.CheckFrequencySeconds);

        checker.Ip = "127.0.0.1";
        // CheckNow makes the checker test the new address at once rather than waiting out the 5 s.
        // Once Ok, the period goes back to 60 s.
        checker.CheckNow = true;
        Assert.True(FrameLoop.RunUntil(() => listener.Ok, 3f));
        Assert.Equal(60f, checker.CheckFrequencySeconds);
    }
}
