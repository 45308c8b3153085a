// Stands in for the SmartFoxServer 2X client API (Sfs2X): events, log levels, errors and small helpers.
// Written from what the game's scripts call; the server side is SmartFoxServerStandIn.
using System;
using System.Collections.Generic;

namespace Sfs2X.Core
{
    public delegate void EventListenerDelegate(BaseEvent evt);

    public class BaseEvent
    {
        public BaseEvent(string type) : this(type, null) { }

        public BaseEvent(string type, IDictionary<string, object> args)
        {
            Type = type;
            Params = args ?? new Dictionary<string, object>();
        }

        public string Type { get; set; }
        public IDictionary<string, object> Params { get; set; }
        public object Target { get; set; }

        public override string ToString()
        {
            return Type + " " + string.Join(", ", Params);
        }
    }

    public class SFSEvent : BaseEvent
    {
        public const string CONNECTION = "connection";
        public const string CONNECTION_LOST = "connectionLost";
        public const string CONNECTION_RETRY = "connectionRetry";
        public const string CONNECTION_RESUME = "connectionResume";
        public const string LOGIN = "login";
        public const string LOGIN_ERROR = "loginError";
        public const string LOGOUT = "logout";
        public const string ROOM_ADD = "roomAdd";
        public const string ROOM_REMOVE = "roomRemove";
        public const string ROOM_CREATION_ERROR = "roomCreationError";
        public const string ROOM_JOIN = "roomJoin";
        public const string ROOM_JOIN_ERROR = "roomJoinError";
        public const string ROOM_VARIABLES_UPDATE = "roomVariablesUpdate";
        public const string ROOM_FIND_RESULT = "roomFindResult";
        public const string USER_ENTER_ROOM = "userEnterRoom";
        public const string USER_EXIT_ROOM = "userExitRoom";
        public const string USER_COUNT_CHANGE = "userCountChange";
        public const string USER_VARIABLES_UPDATE = "userVariablesUpdate";
        public const string USER_FIND_RESULT = "userFindResult";
        public const string PUBLIC_MESSAGE = "publicMessage";
        public const string PRIVATE_MESSAGE = "privateMessage";
        public const string OBJECT_MESSAGE = "objectMessage";
        public const string EXTENSION_RESPONSE = "extensionResponse";

        public SFSEvent(string type) : base(type) { }
        public SFSEvent(string type, IDictionary<string, object> args) : base(type, args) { }
    }

    public class SFSBuddyEvent : BaseEvent
    {
        public const string BUDDY_LIST_INIT = "buddyListInit";
        public const string BUDDY_ADD = "buddyAdd";
        public const string BUDDY_REMOVE = "buddyRemove";
        public const string BUDDY_BLOCK = "buddyBlock";
        public const string BUDDY_ERROR = "buddyError";
        public const string BUDDY_MESSAGE = "buddyMessage";
        public const string BUDDY_VARIABLES_UPDATE = "buddyVariablesUpdate";
        public const string BUDDY_ONLINE_STATE_UPDATE = "buddyOnlineStateUpdate";

        public SFSBuddyEvent(string type, IDictionary<string, object> args) : base(type, args) { }
    }
}

namespace Sfs2X.Logging
{
    public enum LogLevel
    {
        DEBUG = 100,
        INFO = 200,
        WARN = 300,
        ERROR = 400
    }
}

namespace Sfs2X.Exceptions
{
    // Thrown by a request's validation; SmartFox.Send logs it and does not send the request.
    public class SFSValidationError : Exception
    {
        public SFSValidationError(string message) : base(message) { }
    }
}

namespace Sfs2X.Util
{
    // The "reason" of a CONNECTION_LOST event.
    public static class ClientDisconnectionReason
    {
        /// <summary>
        /// Only KICK, MANUAL and UNKNOWN are defined in this stub; Sfs2X's
        /// ClientDisconnectionReason also has IDLE and BAN, so code that compares a lost
        /// connection's reason with those will not build against this stub.
        /// </summary>
        public const string KICK = "kick";
        public const string MANUAL = "manual";
        public const string UNKNOWN = "unknown";
    }
}
