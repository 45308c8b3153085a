// Stands in for the SmartFoxServer 2X client API (Sfs2X): the SmartFox client. It connects to a
// SmartFoxServerStandIn started in the same process for that host and port. As the real client in
// thread-safe mode, what the server sends is queued and reaches the listeners (and the client's own
// users, rooms and buddy list) only when the caller calls ProcessEvents.
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Managers;
using Sfs2X.Exceptions;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Server;
using Sfs2X.Util;

namespace Sfs2X
{
    public class SmartFox
    {
        private readonly Dictionary<string, List<EventListenerDelegate>> listeners = new Dictionary<string, List<EventListenerDelegate>>();
        private readonly Dictionary<LogLevel, List<EventListenerDelegate>> logListeners = new Dictionary<LogLevel, List<EventListenerDelegate>>();
        private readonly List<Action<SmartFox>> queue = new List<Action<SmartFox>>();
        private readonly Dictionary<int, SFSUser> users = new Dictionary<int, SFSUser>();
        private readonly Dictionary<int, SFSRoom> rooms = new Dictionary<int, SFSRoom>();
        private readonly List<Room> joinedRooms = new List<Room>();
        private SFSBuddyManager buddyManager = new SFSBuddyManager();
        private SmartFoxServerStandIn server;
        private bool connected, connecting, joining;

        public SmartFox() : this(false) { }

        public SmartFox(bool debug)
        {
            Debug = debug;
        }

        public bool Debug { get; set; }
        public bool IsConnected { get { return connected; } }
        public bool IsConnecting { get { return connecting; } }
        public bool IsJoining { get { return joining; } }
        public string CurrentIp { get; private set; }
        public int CurrentPort { get; private set; }
        public string CurrentZone { get; private set; }
        public User MySelf { get; private set; }
        public Room LastJoinedRoom { get; private set; }
        public IBuddyManager BuddyManager { get { return buddyManager; } }

        public Room GetRoomByName(string name)
        {
            foreach (SFSRoom r in rooms.Values) if (r.Name == name) return r;
            return null;
        }

        public Room GetRoomById(int id)
        {
            SFSRoom r;
            return rooms.TryGetValue(id, out r) ? r : null;
        }

        // Connection ---------------------------------------------------------------------------------

        public void Connect(string host, int port)
        {
            // A second Connect while connected or connecting throws in this stub; Sfs2X logs a
            // warning and ignores the call.
            if (connected || connecting) throw new InvalidOperationException("Connection is already active or in progress");
            connecting = true;
            CurrentIp = host;
            CurrentPort = port;
            server = SmartFoxServerStandIn.Find(host, port);
            if (server == null)
            {
                Enqueue(c =>
                {
                    c.connecting = false;
                    c.Dispatch(SFSEvent.CONNECTION, "success", false, "errorMessage", "Connection refused: nothing listens on " + host + ":" + port);
                });
                return;
            }
            server.Accept(this);
        }

        public void Disconnect()
        {
            Close(ClientDisconnectionReason.MANUAL);
        }

        // Drops the connection as a network failure would.
        public void KillConnection()
        {
            Close(ClientDisconnectionReason.UNKNOWN);
        }

        private void Close(string reason)
        {
            SmartFoxServerStandIn s = server;
            server = null;
            connecting = false;
            connected = false;
            if (s != null) s.Drop(this, reason);
        }

        // Called by the server stand-in.
        internal void Connected()
        {
            Enqueue(c =>
            {
                c.connecting = false;
                c.connected = true;
                c.Dispatch(SFSEvent.CONNECTION, "success", true);
            });
        }

        internal void Lost(string reason)
        {
            server = null;
            Enqueue(c =>
            {
                c.connected = false;
                c.connecting = false;
                c.ClearZone();
                c.Dispatch(SFSEvent.CONNECTION_LOST, "reason", reason);
            });
        }

        internal void ClearZone()
        {
            CurrentZone = null;
            MySelf = null;
            LastJoinedRoom = null;
            joining = false;
            users.Clear();
            rooms.Clear();
            joinedRooms.Clear();
            buddyManager = new SFSBuddyManager();
        }

        internal void LoggedIn(string zone, SFSUser me)
        {
            ClearZone();
            CurrentZone = zone;
            MySelf = MergeUser(me);
        }

        // Requests and events ------------------------------------------------------------------------

        public void Send(IRequest request)
        {
            BaseRequest r = request as BaseRequest;
            if (r == null) throw new ArgumentException("Unknown request: " + request);
            try
            {
                r.Validate(this);
            }
            catch (SFSValidationError e)
            {
                Log(LogLevel.ERROR, r.GetType().Name + " is not valid: " + e.Message);
                return;
            }
            SmartFoxServerStandIn s = server;
            if (s == null)
            {
                Log(LogLevel.WARN, "You are not connected. Request cannot be sent: " + r.GetType().Name);
                return;
            }
            if (r is JoinRoomRequest) joining = true;
            s.Handle(this, r);
        }

        // Delivers what has arrived since the last call. A listener's exception is printed to the error
        // output and the next events are still delivered.
        public void ProcessEvents()
        {
            List<Action<SmartFox>> batch;
            lock (queue)
            {
                batch = new List<Action<SmartFox>>(queue);
                queue.Clear();
            }
            foreach (Action<SmartFox> a in batch)
            {
                try
                {
                    a(this);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[SFS] error while dispatching an event: " + e);
                }
            }
        }

        internal void Enqueue(Action<SmartFox> a)
        {
            lock (queue) queue.Add(a);
        }

        internal void Dispatch(string type, params object[] keyValues)
        {
            Dictionary<string, object> p = new Dictionary<string, object>();
            for (int i = 0; i + 1 < keyValues.Length; i += 2) p[(string)keyValues[i]] = keyValues[i + 1];
            BaseEvent evt = type.StartsWith("buddy") ? new SFSBuddyEvent(type, p) : (BaseEvent)new SFSEvent(type, p);
            evt.Target = this;
            List<EventListenerDelegate> list;
            if (!listeners.TryGetValue(type, out list)) return;
            foreach (EventListenerDelegate l in list.ToArray()) l(evt);
        }

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            List<EventListenerDelegate> list;
            if (!listeners.TryGetValue(eventType, out list)) listeners[eventType] = list = new List<EventListenerDelegate>();
            list.Add(listener);
        }

        public void RemoveAllEventListeners()
        {
            listeners.Clear();
        }

        // A log listener hears the client's messages of that level (event param "message").
        public void AddLogListener(LogLevel level, EventListenerDelegate listener)
        {
            List<EventListenerDelegate> list;
            if (!logListeners.TryGetValue(level, out list)) logListeners[level] = list = new List<EventListenerDelegate>();
            list.Add(listener);
        }

        internal void Log(LogLevel level, string message)
        {
            if (Debug) Console.WriteLine("[SFS - " + level + "] " + message);
            Enqueue(c =>
            {
                List<EventListenerDelegate> list;
                if (!c.logListeners.TryGetValue(level, out list)) return;
                BaseEvent evt = new BaseEvent("log" + level, new Dictionary<string, object> { { "message", message } });
                foreach (EventListenerDelegate l in list.ToArray()) l(evt);
            });
        }

        // The client's copies of users and rooms, merged from what the server sends -----------------

        internal SFSUser MergeUser(SFSUser data)
        {
            SFSUser u;
            if (!users.TryGetValue(data.Id, out u))
            {
                u = new SFSUser(data.Id, data.Name);
                u.owner = this;
                users[data.Id] = u;
            }
            u.variables.CopyFrom(data.variables);
            return u;
        }

        internal SFSRoom MergeRoom(SFSRoom data, bool withUsers)
        {
            SFSRoom r;
            if (!rooms.TryGetValue(data.Id, out r)) rooms[data.Id] = r = new SFSRoom(data.Id, data.Name, data.GroupId);
            r.CopyPropertiesFrom(data);
            if (withUsers)
            {
                r.users.Clear();
                foreach (User u in data.users) r.users.Add(MergeUser((SFSUser)u));
            }
            return r;
        }

        internal void RemoveRoom(int id)
        {
            rooms.Remove(id);
        }

        internal SFSRoom JoinedRoom(SFSRoom data)
        {
            SFSRoom r = MergeRoom(data, true);
            r.isJoined = true;
            joinedRooms.Remove(r);
            joinedRooms.Add(r);
            LastJoinedRoom = r;
            joining = false;
            return r;
        }

        internal void JoinFailed()
        {
            joining = false;
        }

        internal void LeftRoom(SFSRoom r)
        {
            r.isJoined = false;
            r.userCount = r.users.Count;
            r.users.Clear();
            joinedRooms.Remove(r);
            if (LastJoinedRoom == r) LastJoinedRoom = joinedRooms.Count > 0 ? joinedRooms[joinedRooms.Count - 1] : null;
        }

        internal SFSBuddyManager Buddies { get { return buddyManager; } }

        internal static ArrayList Names(IEnumerable<string> names)
        {
            return new ArrayList(new List<string>(names));
        }
    }
}
