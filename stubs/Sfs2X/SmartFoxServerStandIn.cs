// A stand-in for the SmartFox server, a game's server, not rebuilt. It "listens" on a host and port
// inside this process (a SmartFox client connecting there reaches it), keeps zones, rooms (a "Lobby" per
// zone and game rooms, with variables), users (with variables) and buddy lists, carries out the requests
// the clients send and queues to each client the events a server sends for them. The game's own server
// logic (room extension commands) is not here: each ExtensionRequest goes to ExtensionHandler, which the
// host or a test sets, and SendExtensionResponse pushes an extension response to users.
using System;
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Match;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using Sfs2X.Requests.Buddylist;
using Sfs2X.Requests.Game;
using Sfs2X.Util;

namespace Sfs2X.Server
{
    public sealed class SmartFoxServerStandIn
    {
        public const string LobbyRoomName = "Lobby";

        private static readonly Dictionary<string, SmartFoxServerStandIn> listening = new Dictionary<string, SmartFoxServerStandIn>();
        private readonly object sync = new object();
        private readonly Dictionary<string, Zone> zones = new Dictionary<string, Zone>();
        private readonly Dictionary<SmartFox, Session> sessions = new Dictionary<SmartFox, Session>();
        private readonly Dictionary<int, Session> usersById = new Dictionary<int, Session>();
        private int nextUserId = 1, nextRoomId = 1;

        private class Zone
        {
            public string Name;
            public readonly List<SFSRoom> Rooms = new List<SFSRoom>();
            public readonly Dictionary<string, Session> Users = new Dictionary<string, Session>();
            public readonly Dictionary<string, BuddyInfo> Buddies = new Dictionary<string, BuddyInfo>();
        }

        private class Session
        {
            public SmartFox Client;
            public Zone Zone;
            public SFSUser User;
            public readonly List<SFSRoom> Joined = new List<SFSRoom>();
            public SFSRoom LastJoined;
        }

        // A user's buddy list, kept by name in the zone across logins.
        private class BuddyInfo
        {
            public readonly List<string> Names = new List<string>();
            public readonly HashSet<string> Blocked = new HashSet<string>();
            public readonly VariableSet<BuddyVariable> Vars = new VariableSet<BuddyVariable>();
            public bool Online = true;
            public bool Inited;
        }

        private SmartFoxServerStandIn() { }

        public string Host { get; private set; }
        public int Port { get; private set; }

        // The room extension: (sender, command, params, room or null). Called on the sender's thread.
        public Action<User, string, ISFSObject, Room> ExtensionHandler { get; set; }

        // What a server extension hears: ("userLogin" | "userLogout" | "userJoinRoom" | "userLeaveRoom", user, room or null).
        public Action<string, User, Room> ServerEventHandler { get; set; }

        // Starts listening on 127.0.0.1:port with the zones given; each zone has a "Lobby" room.
        public static SmartFoxServerStandIn Start(int port, params string[] zoneNames)
        {
            return Start("127.0.0.1", port, zoneNames);
        }

        public static SmartFoxServerStandIn Start(string host, int port, params string[] zoneNames)
        {
            SmartFoxServerStandIn server = new SmartFoxServerStandIn { Host = host, Port = port };
            foreach (string zone in zoneNames) server.AddZone(zone);
            lock (listening)
            {
                string key = Key(host, port);
                if (listening.ContainsKey(key)) throw new InvalidOperationException("Address already in use: " + key);
                listening[key] = server;
            }
            return server;
        }

        private static string Key(string host, int port)
        {
            return (host == "localhost" ? "127.0.0.1" : host) + ":" + port;
        }

        internal static SmartFoxServerStandIn Find(string host, int port)
        {
            SmartFoxServerStandIn server;
            lock (listening) return listening.TryGetValue(Key(host, port), out server) ? server : null;
        }

        // Stops listening; every client loses its connection.
        public void Stop()
        {
            lock (listening) listening.Remove(Key(Host, Port));
            lock (sync)
            {
                foreach (SmartFox client in new List<SmartFox>(sessions.Keys)) Drop(client, ClientDisconnectionReason.UNKNOWN);
            }
        }

        public void AddZone(string zoneName)
        {
            lock (sync)
            {
                if (zones.ContainsKey(zoneName)) return;
                Zone zone = new Zone { Name = zoneName };
                zones[zoneName] = zone;
                NewRoom(zone, LobbyRoomName, false, 1000, "default");
            }
        }

        // A room that stays when empty, as the ones a server's configuration makes.
        public Room CreateRoom(string zoneName, string roomName, bool isGame, int maxUsers, string groupId = "default", IDictionary<string, object> variables = null)
        {
            lock (sync)
            {
                Zone zone = ZoneNamed(zoneName);
                if (zone.Rooms.Exists(r => r.Name == roomName)) throw new ArgumentException("A room with that name exists: " + roomName);
                SFSRoom room = NewRoom(zone, roomName, isGame, maxUsers, groupId);
                if (variables != null) foreach (KeyValuePair<string, object> kv in variables) room.variables.Set(new SFSRoomVariable(kv.Key, kv.Value));
                AnnounceRoom(zone, room);
                return room;
            }
        }

        public Room GetRoomByName(string zoneName, string roomName)
        {
            lock (sync) return ZoneNamed(zoneName).Rooms.Find(r => r.Name == roomName);
        }

        public User GetUserByName(string zoneName, string userName)
        {
            Session s;
            lock (sync) return ZoneNamed(zoneName).Users.TryGetValue(userName, out s) ? s.User : null;
        }

        // Sets room variables as the server's own code does; the users in the room hear of it.
        public void SetRoomVariables(Room room, params RoomVariable[] variables)
        {
            lock (sync)
            {
                SFSRoom r = ServerRoom(room);
                if (r != null) UpdateRoomVariables(r, variables);
            }
        }

        // Pushes an extension response (EXTENSION_RESPONSE with cmd, params, sourceRoom) to users.
        public void SendExtensionResponse(string cmd, ISFSObject parameters, User recipient, Room room = null)
        {
            SendExtensionResponse(cmd, parameters, new User[] { recipient }, room);
        }

        public void SendExtensionResponse(string cmd, ISFSObject parameters, IEnumerable<User> recipients, Room room = null)
        {
            SFSObject data = SFSObject.CopyOf(parameters) ?? new SFSObject();
            int roomId = room == null ? -1 : room.Id;
            lock (sync)
            {
                foreach (User user in recipients)
                {
                    Session s;
                    if (user == null || !usersById.TryGetValue(user.Id, out s)) continue;
                    s.Client.Enqueue(c => c.Dispatch(SFSEvent.EXTENSION_RESPONSE, "cmd", cmd, "params", SFSObject.CopyOf(data), "sourceRoom", roomId));
                }
            }
        }

        // Disconnects a user as a kick does.
        public void Kick(User user)
        {
            lock (sync)
            {
                Session s;
                if (user != null && usersById.TryGetValue(user.Id, out s)) Drop(s.Client, ClientDisconnectionReason.KICK);
            }
        }

        // Another user of the game, in this process: a client that connects, logs in, sets its user
        // variables and joins the room (none when roomName is null). The caller calls its ProcessEvents.
        public SmartFox LogIn(string zoneName, string userName, string roomName = LobbyRoomName, IDictionary<string, object> userVariables = null)
        {
            SmartFox client = new SmartFox(false);
            client.Connect(Host, Port);
            client.ProcessEvents();
            client.Send(new LoginRequest(userName, null, zoneName));
            client.ProcessEvents();
            if (client.MySelf == null) throw new InvalidOperationException("Login refused for " + userName + " in zone " + zoneName);
            if (userVariables != null && userVariables.Count > 0)
            {
                List<UserVariable> vars = new List<UserVariable>();
                foreach (KeyValuePair<string, object> kv in userVariables) vars.Add(new SFSUserVariable(kv.Key, kv.Value));
                client.Send(new SetUserVariablesRequest(vars));
            }
            if (roomName != null) client.Send(new JoinRoomRequest(roomName));
            client.ProcessEvents();
            return client;
        }

        // Connections ---------------------------------------------------------------------------------

        internal void Accept(SmartFox client)
        {
            lock (sync) sessions[client] = new Session { Client = client };
            client.Connected();
        }

        internal void Drop(SmartFox client, string reason)
        {
            lock (sync)
            {
                Session s;
                if (!sessions.TryGetValue(client, out s)) return;
                DropUser(s);
                sessions.Remove(client);
            }
            client.Lost(reason);
        }

        private void DropUser(Session s)
        {
            if (s.User == null) return;
            Zone zone = s.Zone;
            SFSUser user = s.User;
            zone.Users.Remove(user.Name);
            foreach (SFSRoom room in s.Joined.ToArray()) Leave(s, room, false);
            usersById.Remove(user.Id);
            s.User = null;
            s.Zone = null;
            s.LastJoined = null;
            BuddyInfo info;
            if (zone.Buddies.TryGetValue(user.Name, out info) && info.Inited)
            {
                info.Inited = false;
                BuddyOnlineChanged(zone, user.Name);
            }
            Notify("userLogout", user, null);
        }

        // Requests ------------------------------------------------------------------------------------

        internal void Handle(SmartFox client, BaseRequest request)
        {
            lock (sync)
            {
                Session s;
                if (!sessions.TryGetValue(client, out s)) return;
                if (request is LoginRequest)
                {
                    Login(s, (LoginRequest)request);
                    return;
                }
                if (s.User == null) return;
                switch (request)
                {
                    case LogoutRequest _:
                        string zoneName = s.Zone.Name;
                        DropUser(s);
                        Post(s, c => { c.ClearZone(); c.Dispatch(SFSEvent.LOGOUT, "zoneName", zoneName); });
                        break;
                    case JoinRoomRequest join:
                        Join(s, join);
                        break;
                    case LeaveRoomRequest leave:
                        SFSRoom left = RoomOf(s, leave.Room);
                        if (left != null) Leave(s, left, true);
                        break;
                    case SetUserVariablesRequest uv:
                        SetUserVariables(s, uv.Variables);
                        break;
                    case SetRoomVariablesRequest rv:
                        SFSRoom target = RoomOf(s, rv.Room);
                        if (target != null) UpdateRoomVariables(target, rv.Variables);
                        break;
                    case FindRoomsRequest fr:
                        FindRooms(s, fr);
                        break;
                    case FindUsersRequest fu:
                        FindUsers(s, fu);
                        break;
                    case PublicMessageRequest pm:
                        PublicMessage(s, pm);
                        break;
                    case PrivateMessageRequest pv:
                        PrivateMessage(s, pv);
                        break;
                    case ObjectMessageRequest om:
                        ObjectMessage(s, om);
                        break;
                    case CreateSFSGameRequest cg:
                        CreateGame(s, cg.Settings);
                        break;
                    case ExtensionRequest ext:
                        Action<User, string, ISFSObject, Room> handler = ExtensionHandler;
                        if (handler == null) Console.WriteLine("[SmartFox server stand-in] no extension handler for '" + ext.Command + "'");
                        else handler(s.User, ext.Command, SFSObject.CopyOf(ext.Parameters), ext.Room == null ? null : s.Zone.Rooms.Find(r => r.Id == ext.Room.Id));
                        break;
                    default:
                        Buddies(s, request);
                        break;
                }
            }
        }

        private void Login(Session s, LoginRequest q)
        {
            Zone zone;
            string name = string.IsNullOrEmpty(q.UserName) ? "Guest#" + nextUserId : q.UserName;
            if (s.User != null) LoginError(s, "Already logged in", 6);
            else if (!zones.TryGetValue(q.ZoneName, out zone)) LoginError(s, "The requested Zone " + q.ZoneName + " does not exist", 1);
            else if (zone.Users.ContainsKey(name)) LoginError(s, "User " + name + " is already logged in Zone " + zone.Name, 6);
            else
            {
                SFSUser user = new SFSUser(nextUserId++, name);
                s.User = user;
                s.Zone = zone;
                zone.Users[name] = s;
                usersById[user.Id] = s;
                SFSUser me = user.Copy();
                List<SFSRoom> roomList = zone.Rooms.ConvertAll(r => r.Copy(false));
                string zoneName = zone.Name;
                Post(s, c =>
                {
                    c.LoggedIn(zoneName, me);
                    foreach (SFSRoom r in roomList) c.MergeRoom(r, false);
                    c.Dispatch(SFSEvent.LOGIN, "user", c.MySelf, "data", new SFSObject());
                });
                Notify("userLogin", user, null);
            }
        }

        private static void LoginError(Session s, string message, short code)
        {
            Post(s, c => c.Dispatch(SFSEvent.LOGIN_ERROR, "errorMessage", message, "errorCode", code));
        }

        private void Join(Session s, JoinRoomRequest q)
        {
            SFSRoom room = q.Id is string ? s.Zone.Rooms.Find(r => r.Name == (string)q.Id) : s.Zone.Rooms.Find(r => r.Id == (int)q.Id);
            string error = null;
            short code = 0;
            if (room == null) { error = "The requested Room does not exist: " + q.Id; code = 19; }
            else if (s.Joined.Contains(room)) { error = "You are already joined in Room " + room.Name; code = 22; }
            else if (room.password != null && room.password != q.Password) { error = "Wrong password for Room " + room.Name; code = 21; }
            else if (room.users.Count >= room.MaxUsers) { error = "Room " + room.Name + " is full"; code = 20; }
            if (error != null)
            {
                Post(s, c => { c.JoinFailed(); c.Dispatch(SFSEvent.ROOM_JOIN_ERROR, "errorMessage", error, "errorCode", code); });
                return;
            }
            SFSRoom toLeave = q.RoomIdToLeave == null ? s.LastJoined : s.Joined.Find(r => r.Id == q.RoomIdToLeave.Value);
            SFSUser user = s.User, data = user.Copy();
            int roomId = room.Id;
            foreach (Session other in SessionsIn(room))
            {
                Post(other, c =>
                {
                    SFSRoom r = (SFSRoom)c.GetRoomById(roomId);
                    if (r == null) return;
                    SFSUser u = c.MergeUser(data);
                    if (!r.users.Contains(u)) r.users.Add(u);
                    c.Dispatch(SFSEvent.USER_ENTER_ROOM, "user", u, "room", r);
                });
            }
            room.users.Add(user);
            s.Joined.Add(room);
            s.LastJoined = room;
            SFSRoom roomData = room.Copy(true);
            Post(s, c => c.Dispatch(SFSEvent.ROOM_JOIN, "room", c.JoinedRoom(roomData)));
            CountChanged(s.Zone, room);
            if (toLeave != null) Leave(s, toLeave, true);
            Notify("userJoinRoom", user, room);
        }

        // The users in the room hear of it, and the leaver too unless it is logging out or gone.
        private void Leave(Session s, SFSRoom room, bool tellLeaver)
        {
            SFSUser user = s.User, data = user.Copy();
            int roomId = room.Id;
            foreach (Session other in SessionsIn(room))
            {
                if (other == s && !tellLeaver) continue;
                Post(other, c =>
                {
                    SFSRoom r = (SFSRoom)c.GetRoomById(roomId);
                    if (r == null) return;
                    SFSUser u = c.MergeUser(data);
                    r.users.Remove(u);
                    if (u.IsItMe) c.LeftRoom(r);
                    c.Dispatch(SFSEvent.USER_EXIT_ROOM, "user", u, "room", r);
                });
            }
            room.users.Remove(user);
            s.Joined.Remove(room);
            if (s.LastJoined == room) s.LastJoined = s.Joined.Count > 0 ? s.Joined[s.Joined.Count - 1] : null;
            CountChanged(s.Zone, room);
            Notify("userLeaveRoom", user, room);
            if (room.removeWhenEmpty && room.users.Count == 0)
            {
                s.Zone.Rooms.Remove(room);
                foreach (Session other in s.Zone.Users.Values)
                {
                    Post(other, c =>
                    {
                        Room r = c.GetRoomById(roomId);
                        if (r == null) return;
                        c.RemoveRoom(roomId);
                        c.Dispatch(SFSEvent.ROOM_REMOVE, "room", r);
                    });
                }
            }
        }

        // The zone's users outside the room hear of its new user count.
        private static void CountChanged(Zone zone, SFSRoom room)
        {
            int roomId = room.Id, count = room.users.Count;
            foreach (Session other in zone.Users.Values)
            {
                if (room.users.Contains(other.User)) continue;
                Post(other, c =>
                {
                    SFSRoom r = (SFSRoom)c.GetRoomById(roomId);
                    if (r == null) return;
                    r.userCount = count;
                    c.Dispatch(SFSEvent.USER_COUNT_CHANGE, "room", r, "uCount", count, "sCount", 0);
                });
            }
        }

        private void CreateGame(Session s, SFSGameSettings settings)
        {
            string error = null;
            if (s.Zone.Rooms.Exists(r => r.Name == settings.Name)) error = "A Room with the same name already exists: " + settings.Name;
            else if (settings.MaxUsers <= 0) error = "The Room's MaxUsers must be more than 0";
            if (error != null)
            {
                Post(s, c => c.Dispatch(SFSEvent.ROOM_CREATION_ERROR, "errorMessage", error, "errorCode", (short)12));
                return;
            }
            SFSRoom room = NewRoom(s.Zone, settings.Name, settings.IsGame, settings.MaxUsers, settings.GroupId ?? "default");
            room.MaxSpectators = settings.MaxSpectators;
            room.password = string.IsNullOrEmpty(settings.Password) ? null : settings.Password;
            room.IsPasswordProtected = room.password != null;
            room.removeWhenEmpty = true;
            if (settings.Variables != null) foreach (RoomVariable v in settings.Variables) room.variables.Set((RoomVariable)((SFSUserVariable)v).Copy());
            AnnounceRoom(s.Zone, room);
        }

        private SFSRoom NewRoom(Zone zone, string name, bool isGame, int maxUsers, string groupId)
        {
            SFSRoom room = new SFSRoom(nextRoomId++, name, groupId) { IsGame = isGame, MaxUsers = maxUsers, onServer = true };
            zone.Rooms.Add(room);
            return room;
        }

        private static void AnnounceRoom(Zone zone, SFSRoom room)
        {
            SFSRoom data = room.Copy(false);
            foreach (Session other in zone.Users.Values) Post(other, c => c.Dispatch(SFSEvent.ROOM_ADD, "room", c.MergeRoom(data, false)));
        }

        // Variables -----------------------------------------------------------------------------------

        private void SetUserVariables(Session s, ICollection<UserVariable> variables)
        {
            List<string> names = new List<string>();
            foreach (UserVariable v in variables)
            {
                s.User.variables.Set(((SFSUserVariable)v).Copy());
                names.Add(v.Name);
            }
            SFSUser data = s.User.Copy();
            List<Session> told = new List<Session> { s };
            foreach (SFSRoom room in s.Joined) foreach (Session other in SessionsIn(room)) if (!told.Contains(other)) told.Add(other);
            foreach (Session other in told)
            {
                Post(other, c => c.Dispatch(SFSEvent.USER_VARIABLES_UPDATE, "user", c.MergeUser(data), "changedVars", SmartFox.Names(names)));
            }
        }

        private void UpdateRoomVariables(SFSRoom room, ICollection<RoomVariable> variables)
        {
            List<string> names = new List<string>();
            foreach (RoomVariable v in variables)
            {
                room.variables.Set((RoomVariable)((SFSUserVariable)v).Copy());
                names.Add(v.Name);
            }
            SFSRoom data = room.Copy(false);
            foreach (Session other in SessionsIn(room))
            {
                Post(other, c =>
                {
                    SFSRoom r = (SFSRoom)c.GetRoomById(data.Id);
                    if (r == null) return;
                    r.variables.CopyFrom(data.variables);
                    c.Dispatch(SFSEvent.ROOM_VARIABLES_UPDATE, "room", r, "changedVars", SmartFox.Names(names));
                });
            }
        }

        // Searches ------------------------------------------------------------------------------------

        private void FindRooms(Session s, FindRoomsRequest q)
        {
            List<SFSRoom> found = new List<SFSRoom>();
            foreach (SFSRoom room in s.Zone.Rooms)
            {
                if (q.Limit > 0 && found.Count >= q.Limit) break;
                if ((q.GroupId == null || q.GroupId == room.GroupId) && q.Expression.Matches(name => RoomValue(room, name))) found.Add(room.Copy(false));
            }
            Post(s, c =>
            {
                List<Room> rooms = new List<Room>();
                foreach (SFSRoom data in found) rooms.Add(c.MergeRoom(data, false));
                c.Dispatch(SFSEvent.ROOM_FIND_RESULT, "rooms", rooms);
            });
        }

        private static object RoomValue(SFSRoom room, string name)
        {
            switch (name)
            {
                // IS_GAME is the only room property read here; any other name, such as the
                // SmartFox server's NAME, GROUP_ID, MAX_USERS or USER_COUNT properties, is looked
                // up as a room variable instead, so it usually gives null.
                case RoomProperties.IS_GAME: return room.IsGame;
                default:
                    RoomVariable v = room.GetVariable(name);
                    return v == null ? null : v.Value;
            }
        }

        private void FindUsers(Session s, FindUsersRequest q)
        {
            List<SFSUser> candidates = new List<SFSUser>();
            if (q.Target == null) foreach (Session other in s.Zone.Users.Values) candidates.Add(other.User);
            foreach (SFSRoom room in s.Zone.Rooms)
            {
                bool inTarget = q.Target is Room ? ((Room)q.Target).Id == room.Id : q.Target is string && (string)q.Target == room.GroupId;
                if (inTarget) foreach (User u in room.users) if (!candidates.Contains((SFSUser)u)) candidates.Add((SFSUser)u);
            }
            List<SFSUser> found = new List<SFSUser>();
            foreach (SFSUser user in candidates)
            {
                if (q.Limit > 0 && found.Count >= q.Limit) break;
                if (q.Expression.Matches(name => UserValue(user, name))) found.Add(user.Copy());
            }
            Post(s, c =>
            {
                List<User> users = new List<User>();
                foreach (SFSUser data in found) users.Add(c.MergeUser(data));
                c.Dispatch(SFSEvent.USER_FIND_RESULT, "users", users);
            });
        }

        private object UserValue(SFSUser user, string name)
        {
            // Every name is read only as a user variable; the SmartFox server's user properties,
            // such as NAME or IS_SPECTATOR, are not recognised here and give null unless a
            // variable has that name.
            UserVariable v = user.GetVariable(name);
            return v == null ? null : v.Value;
        }

        // Messages ------------------------------------------------------------------------------------

        private void PublicMessage(Session s, PublicMessageRequest q)
        {
            SFSRoom room = RoomOf(s, q.Room);
            if (room == null) return;
            SFSUser sender = s.User.Copy();
            SFSObject data = SFSObject.CopyOf(q.Parameters);
            int roomId = room.Id;
            foreach (Session other in SessionsIn(room))
            {
                Post(other, c => c.Dispatch(SFSEvent.PUBLIC_MESSAGE, "room", c.GetRoomById(roomId), "sender", c.MergeUser(sender), "message", q.Message, "data", SFSObject.CopyOf(data)));
            }
        }

        private void PrivateMessage(Session s, PrivateMessageRequest q)
        {
            Session to;
            if (!usersById.TryGetValue(q.RecipientId, out to) || to.Zone != s.Zone) return;
            SFSUser sender = s.User.Copy();
            SFSObject data = SFSObject.CopyOf(q.Parameters);
            foreach (Session other in to == s ? new[] { s } : new[] { to, s })
            {
                Post(other, c => c.Dispatch(SFSEvent.PRIVATE_MESSAGE, "sender", c.MergeUser(sender), "message", q.Message, "data", SFSObject.CopyOf(data)));
            }
        }

        private void ObjectMessage(Session s, ObjectMessageRequest q)
        {
            SFSRoom room = RoomOf(s, q.Room);
            if (room == null) return;
            SFSUser sender = s.User.Copy();
            SFSObject data = SFSObject.CopyOf(q.Object);
            foreach (Session other in SessionsIn(room))
            {
                if (other == s) continue;
                if (q.Recipients != null && !new List<User>(q.Recipients).Exists(u => u != null && u.Id == other.User.Id)) continue;
                Post(other, c => c.Dispatch(SFSEvent.OBJECT_MESSAGE, "sender", c.MergeUser(sender), "message", SFSObject.CopyOf(data)));
            }
        }

        // Buddy lists ---------------------------------------------------------------------------------

        private void Buddies(Session s, BaseRequest request)
        {
            Zone zone = s.Zone;
            string me = s.User.Name;
            BuddyInfo mine = Info(zone, me);
            switch (request)
            {
                case InitBuddyListRequest _:
                    mine.Inited = true;
                    List<SFSBuddy> list = mine.Names.ConvertAll(n => BuddyView(zone, mine, n));
                    SFSBuddy myData = BuddyView(zone, null, me);
                    bool online = mine.Online;
                    Post(s, c =>
                    {
                        c.Buddies.buddies.Clear();
                        c.Buddies.buddies.AddRange(list);
                        c.Buddies.myVariables.CopyFrom(myData.variables);
                        c.Buddies.MyOnlineState = online;
                        c.Buddies.Inited = true;
                        c.Dispatch(SFSBuddyEvent.BUDDY_LIST_INIT, "buddyList", c.Buddies.BuddyList, "myVariables", c.Buddies.MyVariables);
                    });
                    BuddyOnlineChanged(zone, me);
                    break;
                case AddBuddyRequest add:
                    if (mine.Names.Contains(add.BuddyName)) { BuddyError(s, "Already in the buddy list: " + add.BuddyName); break; }
                    mine.Names.Add(add.BuddyName);
                    SFSBuddy added = BuddyView(zone, mine, add.BuddyName);
                    Post(s, c => c.Dispatch(SFSBuddyEvent.BUDDY_ADD, "buddy", c.Buddies.Put(added, true)));
                    break;
                case RemoveBuddyRequest remove:
                    if (!mine.Names.Remove(remove.BuddyName)) { BuddyError(s, "Not in the buddy list: " + remove.BuddyName); break; }
                    mine.Blocked.Remove(remove.BuddyName);
                    Post(s, c =>
                    {
                        Buddy b = c.Buddies.GetBuddyByName(remove.BuddyName);
                        c.Buddies.buddies.Remove(b);
                        c.Dispatch(SFSBuddyEvent.BUDDY_REMOVE, "buddy", b);
                    });
                    break;
                case BlockBuddyRequest block:
                    if (!mine.Names.Contains(block.BuddyName)) { BuddyError(s, "Not in the buddy list: " + block.BuddyName); break; }
                    if (block.Blocked) mine.Blocked.Add(block.BuddyName);
                    else mine.Blocked.Remove(block.BuddyName);
                    SFSBuddy blocked = BuddyView(zone, mine, block.BuddyName);
                    Post(s, c => c.Dispatch(SFSBuddyEvent.BUDDY_BLOCK, "buddy", c.Buddies.Put(blocked, true)));
                    break;
                case GoOnlineRequest go:
                    mine.Online = go.Online;
                    Post(s, c =>
                    {
                        c.Buddies.MyOnlineState = go.Online;
                        c.Dispatch(SFSBuddyEvent.BUDDY_ONLINE_STATE_UPDATE, "buddy", null, "isItMe", true);
                    });
                    BuddyOnlineChanged(zone, me);
                    break;
                case SetBuddyVariablesRequest vars:
                    List<string> names = new List<string>();
                    foreach (BuddyVariable v in vars.Variables)
                    {
                        mine.Vars.Set((BuddyVariable)((SFSUserVariable)v).Copy());
                        names.Add(v.Name);
                    }
                    SFSBuddy mineNow = BuddyView(zone, null, me);
                    Post(s, c =>
                    {
                        c.Buddies.myVariables.CopyFrom(mineNow.variables);
                        c.Dispatch(SFSBuddyEvent.BUDDY_VARIABLES_UPDATE, "buddy", null, "isItMe", true, "changedVars", SmartFox.Names(names));
                    });
                    foreach (Session w in BuddyWatchers(zone, me))
                    {
                        SFSBuddy view = BuddyView(zone, Info(zone, w.User.Name), me);
                        Post(w, c => c.Dispatch(SFSBuddyEvent.BUDDY_VARIABLES_UPDATE, "buddy", c.Buddies.Put(view, false), "isItMe", false, "changedVars", SmartFox.Names(names)));
                    }
                    break;
                case BuddyMessageRequest msg:
                    string toName = msg.Buddy.Name;
                    SFSObject data = SFSObject.CopyOf(msg.Parameters);
                    Session to;
                    BuddyInfo theirs = Info(zone, toName);
                    if (zone.Users.TryGetValue(toName, out to) && theirs.Inited && !theirs.Blocked.Contains(me))
                    {
                        SFSBuddy fromView = BuddyView(zone, theirs, me);
                        Post(to, c => c.Dispatch(SFSBuddyEvent.BUDDY_MESSAGE, "buddy", c.Buddies.GetBuddyByName(me) ?? fromView, "isItMe", false, "message", msg.Message, "data", SFSObject.CopyOf(data)));
                    }
                    Post(s, c => c.Dispatch(SFSBuddyEvent.BUDDY_MESSAGE, "buddy", c.Buddies.GetBuddyByName(toName), "isItMe", true, "message", msg.Message, "data", SFSObject.CopyOf(data)));
                    break;
            }
        }

        private static BuddyInfo Info(Zone zone, string name)
        {
            BuddyInfo info;
            if (!zone.Buddies.TryGetValue(name, out info)) zone.Buddies[name] = info = new BuddyInfo();
            return info;
        }

        // The user 'name' as the owner of the list 'viewer' sees it in that list.
        private static SFSBuddy BuddyView(Zone zone, BuddyInfo viewer, string name)
        {
            Session s;
            bool logged = zone.Users.TryGetValue(name, out s);
            BuddyInfo info = Info(zone, name);
            SFSBuddy buddy = new SFSBuddy(logged ? s.User.Id : -1, name, viewer != null && viewer.Blocked.Contains(name));
            buddy.IsOnline = logged && info.Inited && info.Online;
            buddy.variables.CopyFrom(info.Vars);
            return buddy;
        }

        // The logged users with an initialized buddy list that holds 'name'.
        private static List<Session> BuddyWatchers(Zone zone, string name)
        {
            List<Session> list = new List<Session>();
            foreach (Session other in zone.Users.Values)
            {
                BuddyInfo info;
                if (zone.Buddies.TryGetValue(other.User.Name, out info) && info.Inited && info.Names.Contains(name)) list.Add(other);
            }
            return list;
        }

        private static void BuddyOnlineChanged(Zone zone, string name)
        {
            foreach (Session w in BuddyWatchers(zone, name))
            {
                SFSBuddy view = BuddyView(zone, Info(zone, w.User.Name), name);
                Post(w, c => c.Dispatch(SFSBuddyEvent.BUDDY_ONLINE_STATE_UPDATE, "buddy", c.Buddies.Put(view, false), "isItMe", false));
            }
        }

        private static void BuddyError(Session s, string message)
        {
            Post(s, c => c.Dispatch(SFSBuddyEvent.BUDDY_ERROR, "errorMessage", message, "errorCode", (short)0));
        }

        // Helpers -------------------------------------------------------------------------------------

        private static void Post(Session s, Action<SmartFox> deliver)
        {
            s.Client.Enqueue(deliver);
        }

        private void Notify(string serverEvent, User user, Room room)
        {
            Action<string, User, Room> handler = ServerEventHandler;
            if (handler != null) handler(serverEvent, user, room);
        }

        private Zone ZoneNamed(string zoneName)
        {
            Zone zone;
            if (!zones.TryGetValue(zoneName, out zone)) throw new ArgumentException("No such zone: " + zoneName);
            return zone;
        }

        private SFSRoom ServerRoom(Room room)
        {
            if (room == null) return null;
            foreach (Zone zone in zones.Values)
            {
                SFSRoom r = zone.Rooms.Find(x => x.Id == room.Id);
                if (r != null) return r;
            }
            return null;
        }

        // The room a request names, or the session's last joined room; only a room the user is in.
        private static SFSRoom RoomOf(Session s, Room room)
        {
            return room == null ? s.LastJoined : s.Joined.Find(r => r.Id == room.Id);
        }

        private List<Session> SessionsIn(SFSRoom room)
        {
            List<Session> list = new List<Session>();
            foreach (User u in room.users) list.Add(usersById[u.Id]);
            return list;
        }
    }
}
