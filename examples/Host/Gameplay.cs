// The host's part of a Unity player for the domino rooms: the game rooms that the SmartFox server's
// configuration makes, the server's part of a match played by the person at the host (the extension
// requests the client sends are printed; `server CMD JSON` pushes an extension response to the users
// of the client's game room) and NGUI's touches that the click alone does not give: `tap PATH` (press,
// release, click) and `drag PATH TO` (pressed on PATH, released over TO).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using UnityEngine;

public static partial class Host
{
    /// <summary>The game rooms of the server's configuration: name (a text key), price, table skin; four seats each.</summary>
    public static readonly (string name, int price, string skin)[] GameRooms =
    {
        ("room_classic", 100, "Skin1_DominoFun"), ("room_picnic", 500, "Skin2_DominoFun"),
        ("room_coffee", 1000, "Skin3_DominoFun"), ("room_office", 100, "Skin4_DominoFun"), ("room_golden", 5000, "Skin7_DominoFun")
    };

    /// <summary>Makes the game rooms and the game server's note of who sits at "room_office" (four seed players: full).</summary>
    public static void CreateGameRooms()
    {
        // Every room gets the same round time, points to win and player count; only price and skin
        // differ.
        foreach (var room in GameRooms)
            SmartFox.CreateRoom(AlbeRixConfig.SfsZone, room.name, true, 4, "default", new Dictionary<string, object> {
                { "price", room.price }, { "skin", room.skin }, { "roundTime", 15 }, { "pointsToWin", 100 }, { "numPlayers", 4 } });
        // There are four seed user ids, one per seat, so "room_office" counts as full.
        Backend.PutData(AlbeRixConfig.GameName, "Rooms", "room_office", "Users", new long[] { 1, 2, 3, 4 });
        // Each extension request any client sends is printed with its sender and room. A request
        // without data prints as "{}".
        SmartFox.ExtensionHandler = (user, cmd, data, room) =>
            Console.WriteLine("[server] " + cmd + " " + (data == null ? "{}" : data.ToJson()) + " from " + user.Name + " (id " + user.Id + ")" + (room == null ? "" : " in " + room.Name));
    }

    /// <summary>The host's gameplay actions (server, tap, drag); null for any other verb.</summary>
    private static string ExecuteGameplay(string verb, string rest)
    {
        // Only the first word is split off. The JSON of `server` may hold spaces, and for `drag`
        // the TO path is all the rest, so only PATH must be one word.
        string[] args = rest.Split(new[] { ' ' }, 2);
        switch (verb)
        {
            case "server":
                // Without JSON the response carries an empty object.
                string error = ServerSend(args[0], args.Length > 1 ? args[1] : "{}");
                if (error != null) return error + "\n";
                FrameLoop.RunFor(SECONDS_AFTER_ACTION);
                return "";
            case "tap":
            case "drag":
                GameObject target = Find(args[0]), onto = verb == "drag" && args.Length > 1 ? Find(args[1]) : null;
                if (target == null || verb == "drag" && onto == null) return "not found: " + rest + "\n";
                // False from Tap or Drag means the object's collider is switched off.
                if (verb == "tap" ? !Tap(target) : !Drag(target, onto)) return "disabled: " + args[0] + "\n";
                FrameLoop.RunFor(SECONDS_AFTER_ACTION);
                return "";
            default:
                return null;
        }
    }

    /// <summary>A touch that does not move, as NGUI sends it: press and release over the object, then its click. False while its collider is off.</summary>
    public static bool Tap(GameObject target)
    {
        Collider collider = target.GetComponent<Collider>();
        if (collider != null && !collider.enabled) return false;
        // lastHit is set before the messages, so handlers that read it see this object's collider,
        // or none when it has no collider.
        UICamera.lastHit = new RaycastHit { collider = collider };
        // Press, release, click: the order NGUI sends for a touch that does not move.
        target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        return true;
    }

    /// <summary>A drag as NGUI sends it: pressed on the object, released over the target when its collider can be hit (else where it started).</summary>
    public static bool Drag(GameObject dragged, GameObject onto)
    {
        Collider collider = dragged.GetComponent<Collider>();
        if (collider != null && !collider.enabled) return false;
        UICamera.lastHit = new RaycastHit { collider = collider };
        dragged.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        Collider target = onto.GetComponent<Collider>();
        // The hit moves to the target only when its collider is on. Otherwise it stays on the
        // dragged object, so the release reads as over its start.
        if (target != null && target.enabled) UICamera.lastHit = new RaycastHit { collider = target };
        // The release goes to the dragged object, not to the target, and no OnClick follows, so a
        // drag never also counts as a click.
        dragged.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        return true;
    }

    /// <summary>The server's extension response CMD with the JSON object's values to the users of the client's game room; an error text or null.</summary>
    public static string ServerSend(string cmd, string json)
    {
        SFS client = PerpetuousObjectBehaviour.Instance == null ? null : PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();
        Room room = client == null || client.room == null ? null : SmartFox.GetRoomByName(AlbeRixConfig.SfsZone, client.room.Name);
        // Errors are returned without a newline; the caller adds one.
        if (room == null) return "not in a room";
        SFSObject data;
        // Malformed JSON throws JsonException. A top value that is not an object, or an array
        // element of the wrong kind, throws InvalidOperationException, and a non-whole number in a
        // number array throws FormatException. Each becomes an error text, so nothing is sent.
        try { using (JsonDocument doc = JsonDocument.Parse(json)) data = ToSFSObject(doc.RootElement); }
        catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException) { return "bad JSON object: " + e.Message; }
        SmartFox.SendExtensionResponse(cmd, data, room.UserList, room);
        return null;
    }

    /// <summary>A JSON object as the server's SFSObject: whole numbers are ints, arrays of numbers or strings typed arrays, arrays of objects SFSArrays.</summary>
    private static SFSObject ToSFSObject(JsonElement e)
    {
        var o = new SFSObject();
        foreach (JsonProperty p in e.EnumerateObject())
        {
            JsonElement v = p.Value;
            // An array's type comes from its first element: objects make an SFSArray, strings a
            // string array, and anything else (an empty array too) an int array.
            JsonElement[] items = v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().ToArray() : null;
            // Whole numbers that fit an int are stored as ints, others as doubles: 3 is an int,
            // while 3.5 and 3000000000 are doubles. Null values are left out.
            if (v.ValueKind == JsonValueKind.String) o.PutUtfString(p.Name, v.GetString());
            else if (v.ValueKind == JsonValueKind.Number) { if (v.TryGetInt32(out int i)) o.PutInt(p.Name, i); else o.PutDouble(p.Name, v.GetDouble()); }
            else if (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) o.PutBool(p.Name, v.GetBoolean());
            else if (v.ValueKind == JsonValueKind.Object) o.PutSFSObject(p.Name, ToSFSObject(v));
            else if (items != null && items.Length > 0 && items[0].ValueKind == JsonValueKind.Object)
            {
                var a = new SFSArray();
                foreach (JsonElement item in items) a.AddSFSObject(ToSFSObject(item));
                o.PutSFSArray(p.Name, a);
            }
            else if (items != null && items.Length > 0 && items[0].ValueKind == JsonValueKind.String) o.PutUtfStringArray(p.Name, items.Select(x => x.GetString()).ToArray());
            else if (items != null) o.PutIntArray(p.Name, items.Select(x => x.GetInt32()).ToArray());
        }
        return o;
    }
}
