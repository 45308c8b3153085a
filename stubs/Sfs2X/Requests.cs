// Stands in for the SmartFoxServer 2X client API (Sfs2X): the requests a client sends. Each one holds
// its data and checks it before sending, as the real ones do; SmartFoxServerStandIn carries them out.
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Match;
using Sfs2X.Entities.Variables;
using Sfs2X.Exceptions;

namespace Sfs2X.Requests
{
    public interface IRequest
    {
    }

    public abstract class BaseRequest : IRequest
    {
        internal virtual void Validate(SmartFox sfs) { }

        /// <summary>
        /// Throws at the first failed check, with that one message. The SFS2X client instead
        /// gathers every failed check of a request into a list and throws one SFSValidationError
        /// holding them all. A request with several faults therefore reports only its first here.
        /// </summary>
        protected static void Check(bool ok, string error)
        {
            if (!ok) throw new SFSValidationError(error);
        }

        protected static void CheckLoggedIn(SmartFox sfs)
        {
            Check(sfs.MySelf != null, "You are not logged in");
        }

        protected static void CheckInRoom(SmartFox sfs, Room room)
        {
            CheckLoggedIn(sfs);
            Check(room != null || sfs.LastJoinedRoom != null, "You are not joined in any room");
        }
    }

    public class LoginRequest : BaseRequest
    {
        internal readonly string UserName, Password, ZoneName;
        internal readonly ISFSObject Parameters;

        public LoginRequest(string userName, string password = null, string zoneName = null, ISFSObject parameters = null)
        {
            UserName = userName; Password = password; ZoneName = zoneName; Parameters = parameters;
        }

        internal override void Validate(SmartFox sfs)
        {
            Check(sfs.MySelf == null, "You are already logged in. Logout first");
            // A null or empty zone name always fails here. The SFS2X client instead falls back to
            // the zone of the loaded configuration and fails only when that is missing too.
            Check(!string.IsNullOrEmpty(ZoneName), "Missing Zone name");
        }
    }

    public class LogoutRequest : BaseRequest
    {
        internal override void Validate(SmartFox sfs) { CheckLoggedIn(sfs); }
    }

    public class JoinRoomRequest : BaseRequest
    {
        internal readonly object Id;
        internal readonly string Password;
        internal readonly int? RoomIdToLeave;
        internal readonly bool AsSpectator;

        // id: the room's name, id or the Room; roomIdToLeave: null leaves the last joined room, -1 none.
        public JoinRoomRequest(object id, string pass = null, int? roomIdToLeave = null, bool asSpect = false)
        {
            Id = id is Room ? ((Room)id).Id : id; Password = pass; RoomIdToLeave = roomIdToLeave; AsSpectator = asSpect;
        }

        internal override void Validate(SmartFox sfs)
        {
            CheckLoggedIn(sfs);
            Check((Id is string && ((string)Id).Length > 0) || (Id is int && (int)Id >= 0), "Missing Room id or name");
        }
    }

    public class LeaveRoomRequest : BaseRequest
    {
        internal readonly Room Room;
        public LeaveRoomRequest(Room room = null) { Room = room; }
        internal override void Validate(SmartFox sfs) { CheckInRoom(sfs, null); }
    }

    public class SetRoomVariablesRequest : BaseRequest
    {
        internal readonly ICollection<RoomVariable> Variables;
        internal readonly Room Room;
        public SetRoomVariablesRequest(ICollection<RoomVariable> roomVariables, Room room = null) { Variables = roomVariables; Room = room; }

        internal override void Validate(SmartFox sfs)
        {
            CheckInRoom(sfs, Room);
            Check(Variables != null && Variables.Count > 0, "No variables were specified");
        }
    }

    public class SetUserVariablesRequest : BaseRequest
    {
        internal readonly ICollection<UserVariable> Variables;
        public SetUserVariablesRequest(ICollection<UserVariable> userVariables) { Variables = userVariables; }

        internal override void Validate(SmartFox sfs)
        {
            CheckLoggedIn(sfs);
            Check(Variables != null && Variables.Count > 0, "No variables were specified");
        }
    }

    public class FindRoomsRequest : BaseRequest
    {
        internal readonly MatchExpression Expression;
        internal readonly string GroupId;
        internal readonly int Limit;
        public FindRoomsRequest(MatchExpression expr, string groupId = null, int limit = 0) { Expression = expr; GroupId = groupId; Limit = limit; }

        internal override void Validate(SmartFox sfs)
        {
            CheckLoggedIn(sfs);
            Check(Expression != null, "Missing Match Expression");
        }
    }

    public class FindUsersRequest : BaseRequest
    {
        internal readonly MatchExpression Expression;
        internal readonly object Target;
        internal readonly int Limit;

        // target: null (the whole zone), a group id or a Room.
        public FindUsersRequest(MatchExpression expr, object target = null, int limit = 0) { Expression = expr; Target = target; Limit = limit; }

        internal override void Validate(SmartFox sfs)
        {
            CheckLoggedIn(sfs);
            Check(Expression != null, "Missing Match Expression");
            Check(Target == null || Target is string || Target is Room, "Target must be a group id or a Room");
        }
    }

    public class PublicMessageRequest : BaseRequest
    {
        internal readonly string Message;
        internal readonly ISFSObject Parameters;
        internal readonly Room Room;
        public PublicMessageRequest(string message, ISFSObject parameters = null, Room targetRoom = null) { Message = message; Parameters = parameters; Room = targetRoom; }

        internal override void Validate(SmartFox sfs)
        {
            CheckInRoom(sfs, Room);
            Check(!string.IsNullOrEmpty(Message), "Public message is empty");
        }
    }

    public class PrivateMessageRequest : BaseRequest
    {
        internal readonly string Message;
        internal readonly int RecipientId;
        internal readonly ISFSObject Parameters;
        public PrivateMessageRequest(string message, int recipientId, ISFSObject parameters = null) { Message = message; RecipientId = recipientId; Parameters = parameters; }

        internal override void Validate(SmartFox sfs)
        {
            CheckLoggedIn(sfs);
            Check(!string.IsNullOrEmpty(Message), "Private message is empty");
            Check(RecipientId >= 0, "Invalid recipient id: " + RecipientId);
        }
    }

    public class ObjectMessageRequest : BaseRequest
    {
        internal readonly ISFSObject Object;
        internal readonly Room Room;
        internal readonly ICollection<User> Recipients;
        public ObjectMessageRequest(ISFSObject obj, Room targetRoom = null, ICollection<User> recipients = null) { Object = obj; Room = targetRoom; Recipients = recipients; }

        internal override void Validate(SmartFox sfs)
        {
            CheckInRoom(sfs, Room);
            Check(Object != null, "Object message is null");
        }
    }

    public class ExtensionRequest : BaseRequest
    {
        internal readonly string Command;
        internal readonly ISFSObject Parameters;
        internal readonly Room Room;
        internal readonly bool UseUDP;

        public ExtensionRequest(string extCmd, ISFSObject parameters = null, Room room = null, bool useUDP = false)
        {
            Command = extCmd; Parameters = parameters ?? new SFSObject(); Room = room; UseUDP = useUDP;
        }

        internal override void Validate(SmartFox sfs)
        {
            CheckLoggedIn(sfs);
            Check(!string.IsNullOrEmpty(Command), "Missing extension command");
        }
    }

    public class RoomExtension
    {
        public RoomExtension(string id, string className) { Id = id; ClassName = className; }
        public string Id { get; private set; }
        public string ClassName { get; private set; }
    }

    public class RoomSettings
    {
        public RoomSettings(string name)
        {
            Name = name; GroupId = "default"; MaxUsers = 10; MaxVariables = 5; Variables = new List<RoomVariable>();
        }

        public string Name { get; set; }
        public string Password { get; set; }
        public string GroupId { get; set; }
        public bool IsGame { get; set; }
        public short MaxUsers { get; set; }
        public short MaxSpectators { get; set; }
        public short MaxVariables { get; set; }
        public List<RoomVariable> Variables { get; set; }
        public RoomExtension Extension { get; set; }
    }
}

namespace Sfs2X.Requests.Game
{
    public class SFSGameSettings : RoomSettings
    {
        public SFSGameSettings(string name) : base(name) { IsGame = true; IsPublic = true; }
        public bool IsPublic { get; set; }
        public int MinPlayersToStartGame { get; set; }
        public bool LeaveLastJoinedRoom { get; set; }
    }

    public class CreateSFSGameRequest : BaseRequest
    {
        internal readonly SFSGameSettings Settings;
        public CreateSFSGameRequest(SFSGameSettings settings) { Settings = settings; }

        internal override void Validate(SmartFox sfs)
        {
            CheckLoggedIn(sfs);
            Check(Settings != null && !string.IsNullOrEmpty(Settings.Name), "Missing room name");
            Check(Settings.Variables == null || Settings.Variables.Count <= Settings.MaxVariables, "Too many room variables");
        }
    }
}

namespace Sfs2X.Requests.Buddylist
{
    public abstract class BuddyRequest : BaseRequest
    {
        internal override void Validate(SmartFox sfs)
        {
            CheckLoggedIn(sfs);
            Check(sfs.BuddyManager.Inited, "The buddy list is not initialized");
        }

        protected static void CheckBuddy(SmartFox sfs, string name)
        {
            Check(sfs.BuddyManager.ContainsBuddy(name), "Not in the buddy list: " + name);
        }
    }

    public class InitBuddyListRequest : BaseRequest
    {
        internal override void Validate(SmartFox sfs)
        {
            CheckLoggedIn(sfs);
            Check(!sfs.BuddyManager.Inited, "The buddy list is already initialized");
        }
    }

    public class AddBuddyRequest : BuddyRequest
    {
        internal readonly string BuddyName;
        public AddBuddyRequest(string buddyName) { BuddyName = buddyName; }

        internal override void Validate(SmartFox sfs)
        {
            base.Validate(sfs);
            Check(!string.IsNullOrEmpty(BuddyName) && BuddyName != sfs.MySelf.Name, "Invalid buddy name: " + BuddyName);
            Check(!sfs.BuddyManager.ContainsBuddy(BuddyName), "Already in the buddy list: " + BuddyName);
        }
    }

    public class RemoveBuddyRequest : BuddyRequest
    {
        internal readonly string BuddyName;
        public RemoveBuddyRequest(string buddyName) { BuddyName = buddyName; }
        internal override void Validate(SmartFox sfs) { base.Validate(sfs); CheckBuddy(sfs, BuddyName); }
    }

    public class BlockBuddyRequest : BuddyRequest
    {
        internal readonly string BuddyName;
        internal readonly bool Blocked;
        public BlockBuddyRequest(string buddyName, bool blocked) { BuddyName = buddyName; Blocked = blocked; }
        internal override void Validate(SmartFox sfs) { base.Validate(sfs); CheckBuddy(sfs, BuddyName); }
    }

    public class GoOnlineRequest : BuddyRequest
    {
        internal readonly bool Online;
        public GoOnlineRequest(bool online) { Online = online; }
    }

    public class SetBuddyVariablesRequest : BuddyRequest
    {
        internal readonly List<BuddyVariable> Variables;
        public SetBuddyVariablesRequest(List<BuddyVariable> buddyVariables) { Variables = buddyVariables; }

        internal override void Validate(SmartFox sfs)
        {
            base.Validate(sfs);
            Check(Variables != null && Variables.Count > 0, "No variables were specified");
        }
    }

    public class BuddyMessageRequest : BuddyRequest
    {
        internal readonly string Message;
        internal readonly Buddy Buddy;
        internal readonly ISFSObject Parameters;
        public BuddyMessageRequest(string message, Buddy targetBuddy, ISFSObject parameters = null) { Message = message; Buddy = targetBuddy; Parameters = parameters; }

        internal override void Validate(SmartFox sfs)
        {
            base.Validate(sfs);
            Check(!string.IsNullOrEmpty(Message), "Buddy message is empty");
            Check(Buddy != null, "Missing the recipient buddy");
            CheckBuddy(sfs, Buddy.Name);
        }
    }
}
