/*
 * Checks the SmartFox data helpers: SFSInitData built from a key dictionary, SFSArgs round-tripped
 * through its string form, and the AccesorSFSObject and AccesorSFSUser readers with their fallback
 * values. The last test starts a local SmartFox server on port 9950 and logs a client in, so that
 * an SFSUser with real user variables exists. It stops the server in a finally block so a failed
 * assertion does not leave the port bound for later tests.
 */
using System;
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Server;
using Xunit;

/// <summary>
/// Tests in the "Engine" xUnit collection run one at a time rather than in parallel with each
/// other.
/// </summary>
[Collection("Engine")]
public class SmartFoxDataTests
{
    [Fact]
    public void InitDataKeepsTheConnectionSettingsAndRefusesAMissingMandatoryKey()
    {
        var data = new SFSInitData(new Dictionary<object, object>
        {
            { SFSInitDataSetKey.url, AlbeRixConfig.SfsServer },
            { SFSInitDataSetKey.port, AlbeRixConfig.SfsPort },
            { SFSInitDataSetKey.protocol, AlbeRixConfig.SfsProtocol },
            { SFSInitDataSetKey.zone, AlbeRixConfig.SfsZone },
            { SFSInitDataSetKey.room, AlbeRixConfig.SfsRoom },
            { SFSInitDataSetKey.extensionName, "DominoExtension" },
            { SFSInitDataSetKey.extensionClassName, "com.valravo.domino.Extension" }
        });
        Assert.Equal(("127.0.0.1", 9933, "DominoFun", "Lobby"), (data.Get<string>(SFSInitDataSetKey.url), data.Get<int>(SFSInitDataSetKey.port),
            data.Get<string>(SFSInitDataSetKey.zone), data.Get<string>(SFSInitDataSetKey.room)));
        // The protocol entry is read back typed as SFSProtocol and must be direct.
        Assert.Equal(SFSProtocol.direct, data.Get<SFSProtocol>(SFSInitDataSetKey.protocol));
        Assert.Equal("DominoExtension", data.Get<string>(SFSInitDataSetKey.extensionName));
        Assert.Equal("com.valravo.domino.Extension", data.Get<string>(SFSInitDataSetKey.extensionClassName));

        // Without a zone entry the constructor must throw ArgumentNullException, and its message
        // must name the missing key.
        var ex = Assert.Throws<ArgumentNullException>(() => new SFSInitData(new Dictionary<object, object>
            { { SFSInitDataSetKey.url, "127.0.0.1" }, { SFSInitDataSetKey.port, 9933 }, { SFSInitDataSetKey.room, "Lobby" } }));
        Assert.Contains("zone", ex.Message);
    }

    [Fact]
    public void ArgsCarryEventValuesAndSurviveSerialization()
    {
        // Arguments alternate name and value, so this makes three entries: cmd, room and seat.
        var args = new SFSArgs("cmd", "newTurn", "room", "Mesa 1", "seat", 2);
        Assert.Equal("newTurn", args.args["cmd"]);
        // ToString and Deserialize must be inverses, and the rebuilt dictionary is compared entry
        // by entry with the original.
        SFSArgs back = SFSArgs.Deserialize(args.ToString());
        Assert.Equal(args.args, back.args);
    }

    [Fact]
    public void AccessorsReadObjectsAndUserVariablesWithDefaults()
    {
        var data = new SFSObject();
        data.PutInt("turn", 3);
        data.PutUtfString("name", "Ana");
        data.PutBool("ready", true);
        data.PutIntArray("hand", new[] { 6, 6 });
        Assert.Equal(3, AccesorSFSObject.GetValueInt(data, "turn"));
        // An absent int key yields int.MinValue unless a default is passed, as the next line shows
        // with 7.
        Assert.Equal(int.MinValue, AccesorSFSObject.GetValueInt(data, "score"));
        Assert.Equal(7, AccesorSFSObject.GetValueInt(data, "score", 7));
        Assert.Equal("Ana", AccesorSFSObject.GetValueString(data, "name"));
        Assert.True(AccesorSFSObject.GetValueBool(data, "ready"));
        Assert.Equal(new[] { 6, 6 }, AccesorSFSObject.GetValueIntArray(data, "hand"));
        // An absent array key yields null, not an empty array.
        Assert.Null(AccesorSFSObject.GetValueIntArray(data, "board"));

        SmartFoxServerStandIn server = SmartFoxServerStandIn.Start(9950, "DominoFun");
        try
        {
            // The client logs in with the variables id 18 and country ES. UserId reads 18 back,
            // while points and vip were never set and fall back to -5 and false.
            var client = server.LogIn("DominoFun", "18", "Lobby", new Dictionary<string, object> { { "id", 18 }, { "country", "ES" } });
            var me = (SFSUser)client.MySelf;
            Assert.Equal(18, AccesorSFSUser.UserId(me));
            Assert.Equal("ES", AccesorSFSUser.GetValueString(me, "country"));
            Assert.Equal(-5, AccesorSFSUser.GetValueInt(me, "points", -5));
            Assert.False(AccesorSFSUser.GetValueBool(me, "vip"));
        }
        finally { server.Stop(); }
    }
}
