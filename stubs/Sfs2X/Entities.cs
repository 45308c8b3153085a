// Stands in for the SmartFoxServer 2X client API (Sfs2X): users, rooms, buddies, their variables and the
// buddy manager. A client's entities are its own copies, kept up to date by the events it processes.
using System;
using System.Collections.Generic;
using System.Globalization;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities.Variables
{
    public interface UserVariable
    {
        string Name { get; }
        object Value { get; }
        bool IsNull();
        bool GetBoolValue();
        int GetIntValue();
        double GetDoubleValue();
        string GetStringValue();
        ISFSObject GetSFSObjectValue();
        ISFSArray GetSFSArrayValue();
    }

    public interface RoomVariable : UserVariable
    {
        bool IsPrivate { get; set; }
        bool IsPersistent { get; set; }
    }

    public interface BuddyVariable : UserVariable
    {
        bool IsOffline { get; }
    }

    // A variable holds null, a bool, an int, a double, a string, an SFSObject or an SFSArray, as on the
    // server; other whole numbers become int (or double when too big), other fractions double.
    public class SFSUserVariable : UserVariable
    {
        public SFSUserVariable(string name, object val)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A variable needs a name");
            Name = name;
            if (val is byte || val is short || val is int) val = Convert.ToInt32(val);
            else if (val is long) val = ((long)val >= int.MinValue && (long)val <= int.MaxValue) ? (object)(int)(long)val : (double)(long)val;
            else if (val is float || val is decimal) val = Convert.ToDouble(val, CultureInfo.InvariantCulture);
            else if (!(val == null || val is bool || val is int || val is double || val is string || val is ISFSObject || val is ISFSArray))
            {
                throw new ArgumentException("Unsupported type for variable '" + name + "': " + val.GetType().Name);
            }
            Value = val;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
        public bool IsNull() { return Value == null; }
        public bool GetBoolValue() { return Value is bool ? (bool)Value : Value is string ? bool.Parse((string)Value) : Convert.ToBoolean(Value, CultureInfo.InvariantCulture); }
        public int GetIntValue() { return Convert.ToInt32(Value, CultureInfo.InvariantCulture); }
        public double GetDoubleValue() { return Convert.ToDouble(Value, CultureInfo.InvariantCulture); }
        public string GetStringValue() { return Value == null ? null : Value as string ?? Convert.ToString(Value, CultureInfo.InvariantCulture); }
        public ISFSObject GetSFSObjectValue() { return Value as ISFSObject; }
        public ISFSArray GetSFSArrayValue() { return Value as ISFSArray; }

        // The copy a receiver gets.
        internal virtual SFSUserVariable Copy() { return new SFSUserVariable(Name, Data.Value.Copy(Value)); }

        public override string ToString() { return "[Var: " + Name + ", value: " + Value + "]"; }
    }

    public class SFSRoomVariable : SFSUserVariable, RoomVariable
    {
        public SFSRoomVariable(string name, object val) : base(name, val) { }
        public bool IsPrivate { get; set; }
        public bool IsPersistent { get; set; }

        internal override SFSUserVariable Copy()
        {
            return new SFSRoomVariable(Name, Data.Value.Copy(Value)) { IsPrivate = IsPrivate, IsPersistent = IsPersistent };
        }
    }

    public class SFSBuddyVariable : SFSUserVariable, BuddyVariable
    {
        public const string OFFLINE_PREFIX = "$";
        public SFSBuddyVariable(string name, object val) : base(name, val) { }
        public bool IsOffline { get { return Name.StartsWith(OFFLINE_PREFIX); } }
        internal override SFSUserVariable Copy() { return new SFSBuddyVariable(Name, Data.Value.Copy(Value)); }
    }

    // An ordered set of variables by name; setting a null value removes the variable.
    internal class VariableSet<T> where T : class, UserVariable
    {
        private readonly List<T> list = new List<T>();

        internal T Get(string name) { return list.Find(v => v.Name == name); }
        internal List<T> All() { return new List<T>(list); }
        internal int Count { get { return list.Count; } }

        internal void Set(T v)
        {
            int i = list.FindIndex(x => x.Name == v.Name);
            if (v.IsNull()) { if (i >= 0) list.RemoveAt(i); }
            else if (i >= 0) list[i] = v;
            else list.Add(v);
        }

        internal void CopyFrom(VariableSet<T> other)
        {
            list.Clear();
            foreach (T v in other.list) list.Add((T)(object)((SFSUserVariable)(object)v).Copy());
        }
    }
}

namespace Sfs2X.Entities
{
    public interface User
    {
        int Id { get; }
        string Name { get; }
        bool IsItMe { get; }
        bool IsJoinedInRoom(Room room);
        List<UserVariable> GetVariables();
        UserVariable GetVariable(string varName);
        bool ContainsVariable(string name);
    }

    public class SFSUser : User
    {
        internal readonly VariableSet<UserVariable> variables = new VariableSet<UserVariable>();
        internal SmartFox owner;   // the client holding this copy; null on the server

        public SFSUser(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// IsItMe is worked out here from the owning client's MySelf, so a copy with no owner, or
        /// one made before MySelf is set, gives false; in the Sfs2X API the flag is given when the
        /// user is created.
        /// </summary>
        public bool IsItMe { get { return owner != null && owner.MySelf != null && owner.MySelf.Id == Id; } }
        public bool IsJoinedInRoom(Room room) { return room != null && room.ContainsUser(this); }
        public List<UserVariable> GetVariables() { return variables.All(); }
        public UserVariable GetVariable(string varName) { return variables.Get(varName); }
        public bool ContainsVariable(string name) { return variables.Get(name) != null; }

        internal SFSUser Copy()
        {
            SFSUser copy = new SFSUser(Id, Name);
            copy.variables.CopyFrom(variables);
            return copy;
        }

        public override string ToString() { return "[User: " + Name + ", Id: " + Id + "]"; }
    }

    public interface Room
    {
        int Id { get; }
        string Name { get; }
        string GroupId { get; }
        bool IsGame { get; }
        bool IsPasswordProtected { get; }
        bool IsJoined { get; }
        int UserCount { get; }
        int MaxUsers { get; }
        int SpectatorCount { get; }
        int MaxSpectators { get; }
        List<User> UserList { get; }
        User GetUserById(int id);
        User GetUserByName(string name);
        bool ContainsUser(User user);
        List<RoomVariable> GetVariables();
        RoomVariable GetVariable(string name);
        bool ContainsVariable(string name);
    }

    public class SFSRoom : Room
    {
        internal readonly VariableSet<RoomVariable> variables = new VariableSet<RoomVariable>();
        internal readonly List<User> users = new List<User>();
        internal int userCount;
        internal int spectatorCount;
        internal bool isJoined;
        internal bool onServer;         // the server's own room, whose user list is always full
        internal string password;       // server side only
        internal bool removeWhenEmpty;  // server side only: a room a user created

        public SFSRoom(int id, string name, string groupId = "default")
        {
            Id = id;
            Name = name;
            GroupId = groupId;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public string GroupId { get; private set; }
        public bool IsGame { get; set; }
        public bool IsPasswordProtected { get; internal set; }
        public bool IsJoined { get { return isJoined; } }
        public int UserCount { get { return isJoined || onServer ? users.Count : userCount; } }
        public int MaxUsers { get; set; }
        public int SpectatorCount { get { return spectatorCount; } }
        public int MaxSpectators { get; set; }
        public List<User> UserList { get { return new List<User>(users); } }
        public User GetUserById(int id) { return users.Find(u => u.Id == id); }
        public User GetUserByName(string name) { return users.Find(u => u.Name == name); }
        public bool ContainsUser(User user) { return user != null && GetUserById(user.Id) != null; }
        public List<RoomVariable> GetVariables() { return variables.All(); }
        public RoomVariable GetVariable(string name) { return variables.Get(name); }
        public bool ContainsVariable(string name) { return variables.Get(name) != null; }

        // What a client receives: the room's properties and variables, and its users when asked.
        internal SFSRoom Copy(bool withUsers)
        {
            SFSRoom copy = new SFSRoom(Id, Name, GroupId);
            copy.CopyPropertiesFrom(this);
            copy.userCount = users.Count;
            if (withUsers) foreach (User u in users) copy.users.Add(((SFSUser)u).Copy());
            return copy;
        }

        internal void CopyPropertiesFrom(SFSRoom other)
        {
            IsGame = other.IsGame;
            IsPasswordProtected = other.IsPasswordProtected;
            MaxUsers = other.MaxUsers;
            MaxSpectators = other.MaxSpectators;
            userCount = other.userCount;
            spectatorCount = other.spectatorCount;
            variables.CopyFrom(other.variables);
        }

        public override string ToString() { return "[Room: " + Name + ", Id: " + Id + ", GroupId: " + GroupId + "]"; }
    }

    public interface Buddy
    {
        int Id { get; }
        string Name { get; }
        bool IsBlocked { get; }
        bool IsOnline { get; }
        List<BuddyVariable> Variables { get; }
        BuddyVariable GetVariable(string varName);
        bool ContainsVariable(string varName);
    }

    public class SFSBuddy : Buddy
    {
        internal readonly VariableSet<BuddyVariable> variables = new VariableSet<BuddyVariable>();

        public SFSBuddy(int id, string name, bool isBlocked = false)
        {
            Id = id;
            Name = name;
            IsBlocked = isBlocked;
        }

        public int Id { get; internal set; }
        public string Name { get; private set; }
        public bool IsBlocked { get; internal set; }
        public bool IsOnline { get; internal set; }
        public List<BuddyVariable> Variables { get { return variables.All(); } }
        public BuddyVariable GetVariable(string varName) { return variables.Get(varName); }
        public bool ContainsVariable(string varName) { return variables.Get(varName) != null; }

        public override string ToString() { return "[Buddy: " + Name + ", Id: " + Id + "]"; }
    }
}

namespace Sfs2X.Entities.Managers
{
    public interface IBuddyManager
    {
        bool Inited { get; }
        bool MyOnlineState { get; }
        List<Buddy> BuddyList { get; }
        List<BuddyVariable> MyVariables { get; }
        bool ContainsBuddy(string name);
        Buddy GetBuddyByName(string name);
        Buddy GetBuddyById(int id);
    }

    // The client's buddy list, filled by the buddy events.
    public class SFSBuddyManager : IBuddyManager
    {
        internal readonly List<Buddy> buddies = new List<Buddy>();
        internal readonly VariableSet<BuddyVariable> myVariables = new VariableSet<BuddyVariable>();

        public bool Inited { get; internal set; }
        public bool MyOnlineState { get; internal set; }
        public List<Buddy> BuddyList { get { return new List<Buddy>(buddies); } }
        public List<BuddyVariable> MyVariables { get { return myVariables.All(); } }
        public bool ContainsBuddy(string name) { return GetBuddyByName(name) != null; }
        public Buddy GetBuddyByName(string name) { return buddies.Find(b => b.Name == name); }
        public Buddy GetBuddyById(int id) { return buddies.Find(b => b.Id == id); }

        // Puts the buddy in the list in place of the one with its name, or at the end when add is true.
        internal Buddy Put(Buddy buddy, bool add)
        {
            int i = buddies.FindIndex(b => b.Name == buddy.Name);
            if (i >= 0) buddies[i] = buddy;
            else if (add) buddies.Add(buddy);
            return buddy;
        }
    }
}
