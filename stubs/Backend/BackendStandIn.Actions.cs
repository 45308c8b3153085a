// Stand-in for the game's PHP backend (a game's server, not rebuilt): the actions the client sends
// (BackendMethods, BackendMethods3, TransactionChecker and the GetTimestampDiff hello), each answered
// from the request and the state kept in memory, in the shape the client's callers read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using D = System.Collections.Generic.Dictionary<string, object>;
using P = System.Collections.Generic.IDictionary<string, string>;

namespace StandIns
{
	public partial class BackendStandIn
	{
		private static readonly Regex MAIL = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		private static readonly string[] PERIODS = { "TODAY", "WEEK", "MONTH", "YEAR", "SEASON", "ALL" };
		private static readonly string[] USER_INFO_KEYS = { "avatar", "username", "country", "language", "gender", "email" };

		private D Do(string action, P p)
		{
			switch (action)
			{
				// Connection, session and pure notifications
				case "GetTimestampDiff": return TimestampDiff(p);
				case "NotifyLogin": return NotifyLogin(p);
				case "GetUserStats": return UserStats(UserOf(p, "userId"));
				case "NotifyLogout":
				case "NotifyEvent":
				case "NotifyEvents": return Ok();

				// Accounts
				case "CreateUser": return CreateUser(p);
				case "ConvertUser": return ConvertUser(p);
				case "EntityKeyAvailable": return new D { { "available", !NameTaken(Need(p, "entityKey"), null) } };
				case "DoLogin": return DoLogin(p);
				case "ResetPass": return ResetPass(p);
				case "GetUserInfo": return UserInfo(p);
				case "SetUserInfo": return SetUserInfo(p);

				// Game data and objects
				case "GetGameObjects": return GameObjects(catalogue.Select(o => (int)o["id"]));
				case "GetObjects": return GameObjects(Csv(Get(p, "objectIds")).Select(s => { int i; return int.TryParse(s, out i) ? i : int.MinValue; }));
				case "GetLocalInfo": return new D((D)data["localInfo"]);
				case "GetAllGames": return new D { { "games", List(data, "games") } };
				case "GetEntityObjects": return EntityObjects(p);
				case "NotifyObjectAction": return ObjectAction(p);
				case "NotifyObjectConsecution": return ObjectConsecution(p);
				case "NotifyObjectUse": return ObjectUse(p);
				case "NotifyObjectsConsecution": return ObjectsConsecution(p);
				case "UpdateOwnership": return UpdateOwnership(p);
				case "GetRewards": return new D { { "rewards", GiveRewards(UserOf(p, "entityId", "userId"), Get(p, "situation"), p) } };
				case "DataGet": return DataGet(p);

				// Rankings and search
				case "GetRanking": return Ranking(p);
				case "GetRankingPosition": return RankingPosition(p);
				case "FindUsers": return FindUsers(p);
				case "GetOpponents": return Opponents(p);

				// Friends and notifications
				case "InteractionRequest": return InteractionRequest(p);
				case "InteractionUpdate": return InteractionUpdate(p);
				case "FriendshipRemove": return FriendshipRemove(p);
				case "NotificationsGet": return Notifications(p);
				case "NotificationNotified": return NotificationNotified(p);

				// Payment
				case "GetSkus": return Skus(p);
				case "BuySku": return BuySku(p);
				case "ConsultTransactions": return ConsultTransactions(p);
				case "ConsultTransaction": return TransactionReply(TransactionOf(p));
				case "NotifyTransaction": TransactionOf(p).Notified = true; return Ok();
				case "RegisterTransactionCompleted": return RegisterTransactionCompleted(p);

				case "": throw new Fault(1, "BackendBadRequest", "Missing parameter: action");
				default: throw new Fault(2, "BackendUnknownAction", "Unknown action: " + action);
			}
		}

		#region Connection and session
		private static D TimestampDiff(P p)
		{
			long client;
			long.TryParse(Get(p, "timestamp"), NumberStyles.Integer, CultureInfo.InvariantCulture, out client);
			DateTimeOffset now = DateTimeOffset.UtcNow;
			long server = client > 100000000000L ? now.ToUnixTimeMilliseconds() : now.ToUnixTimeSeconds();
			return new D { { "timestampDiff", client > 0 ? server - client : 0L } };
		}

		private D NotifyLogin(P p)
		{
			User user = UserOf(p, "userId");
			DateTime today = DateTime.Today;
			if (user.LastLogin.Date == today)
			{
				user.TodayLogins++;
			}
			else
			{
				user.ConsecutiveLogins = user.LastLogin.Date == today.AddDays(-1) ? user.ConsecutiveLogins + 1 : 1;
				user.TodayLogins = 1;
			}
			user.Logins++;
			user.LastLogin = DateTime.Now;
			return Ok();
		}

		private static D UserStats(User user)
		{
			return new D { { "todayLogins", user.TodayLogins }, { "logins", user.Logins }, { "consecutiveLogins", user.ConsecutiveLogins } };
		}
		#endregion

		#region Accounts
		private bool NameTaken(string name, User self)
		{
			return users.Values.Any(u => u != self && string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The client's status codes: 0 ok, 1 mail taken, 2 user taken, 3 facebook user registered, 4 bad mail.</summary>
		private int AccountStatus(User self, string name, string email, bool needMail, string fbId)
		{
			if (string.IsNullOrEmpty(name) || NameTaken(name, self)) return 2;
			if ((needMail || !string.IsNullOrEmpty(email)) && !MAIL.IsMatch(email ?? "")) return 4;
			if (!string.IsNullOrEmpty(email) && users.Values.Any(u => u != self && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase))) return 1;
			if (!string.IsNullOrEmpty(fbId) && users.Values.Any(u => u != self && u.FbId == fbId)) return 3;
			return 0;
		}

		private D CreateUser(P p)
		{
			string register = Get(p, "register") ?? (Has(p, "password") ? "inn" : "anonymous");
			string name = Get(p, "username") ?? string.Empty;
			string email = Get(p, "email") ?? string.Empty;
			if (register == "anonymous")
			{
				string baseName = name.Length > 0 ? name : "GuestUser";
				name = baseName;
				for (int n = 1; NameTaken(name, null); n++) name = baseName + n;
			}
			else
			{
				int status = AccountStatus(null, name, email, register == "inn", Get(p, "fbId"));
				if (status != 0) return new D { { "status", status }, { "userId", -1 } };
			}
			string password = register == "inn" ? Need(p, "password") : null;
			string fbId = register == "fb" ? Need(p, "fbId") : null;

			User user = NewUser(name, register);
			user.Email = email;
			user.Password = password;
			user.FbId = fbId;
			user.FbToken = Get(p, "fbAccessToken") ?? string.Empty;
			user.Gender = Get(p, "gender") ?? user.Gender;
			user.Language = Get(p, "language") ?? user.Language;
			user.Country = Has(p, "country") ? Get(p, "country") : user.Country;
			user.Avatar = Get(p, "avatar") ?? string.Empty; // postpro SetUserInfo flattens "avatar" into the request
			if (data.ContainsKey("newUser"))
			{
				foreach (var pair in (D)((D)data["newUser"])["objects"]) Change(user, IdOf(pair.Key), Convert.ToInt32(pair.Value), true);
			}
			if (Csv(Get(p, "postpro")).Contains("GetRewards")) GiveRewards(user, Get(p, "situation"), p);
			return new D { { "status", 0 }, { "userId", user.Id } };
		}

		private D ConvertUser(P p)
		{
			string from = Need(p, "registerFrom"), to = Need(p, "registerTo");
			User user = from == "fb" ? users.Values.FirstOrDefault(u => u.FbId != null && u.FbId == Get(p, "fbId")) : UserOf(p, "userId");
			if (user == null) throw new Fault(2, "BackendUnknownElement", "Unknown facebook user: " + Get(p, "fbId"));
			string name = Get(p, "username") ?? user.Name;
			string email = Get(p, "email") ?? user.Email;
			int status = AccountStatus(user, name, email, to == "inn", to == "fb" ? Need(p, "fbId") : null);
			if (status == 0)
			{
				if (to == "inn") user.Password = Need(p, "password");
				if (to == "fb") { user.FbId = Get(p, "fbId"); user.FbToken = Get(p, "fbAccessToken") ?? string.Empty; }
				user.Name = name;
				user.Email = email;
				user.Register = to;
			}
			return new D { { "status", status }, { "userId", user.Id } };
		}

		private D DoLogin(P p)
		{
			User user;
			if (Get(p, "register") == "fb")
			{
				user = users.Values.FirstOrDefault(u => u.FbId != null && u.FbId == Need(p, "fbId"));
				if (user == null) throw new Fault(2, "BackendUnknownElement", "Unknown facebook user: " + Get(p, "fbId"));
				user.FbToken = Get(p, "fbAccessToken") ?? user.FbToken;
			}
			else
			{
				user = UserNamed(Need(p, "user_or_mail"));
				if (user == null || user.Password == null || user.Password != Get(p, "password"))
				{
					throw new Fault(2, "BackendBadCredentials", "Wrong user or password");
				}
			}
			return new D { { "userId", user.Id } };
		}

		private D ResetPass(P p)
		{
			User user = UserNamed(Need(p, "user_or_mail"));
			if (user == null || user.Password == null) throw new Fault(2, "BackendUnknownElement", "Unknown user: " + Get(p, "user_or_mail"));
			return new D { { "message", "Ok" }, { "email", user.Email } };
		}

		private D Profile(User user)
		{
			var profile = new D {
				{ "userId", user.Id }, { "username", user.Name }, { "mail", user.Email }, { "email", user.Email },
				{ "gender", user.Gender }, { "language", user.Language }, { "country", user.Country }, { "avatar", user.Avatar },
				{ "credits", AmountOf(user, "credits") }, { "isIntern", user.Password != null },
				{ "fbAccessToken", user.FbToken ?? string.Empty }, { "fbId", user.FbId ?? string.Empty }, { "register", user.Register }
			};
			foreach (var pair in user.Extra) profile[pair.Key] = pair.Value;
			return profile;
		}

		/// <summary>The profile, one entry per objectIds id (amount, extra data, position per period), counts per type, friends.</summary>
		private D UserInfo(P p)
		{
			User user = UserOf(p, "userId");
			D info = Profile(user);
			List<string> periods = Periods(Get(p, "ranking"));
			foreach (string part in Csv(Get(p, "objectIds")))
			{
				int id;
				if (!int.TryParse(part, out id) || !objectById.ContainsKey(id)) continue;
				D entry = EntityObject(user, id);
				var position = new D { { "position", Position(user, id) }, { "amount", entry["amount"] } };
				foreach (string period in periods) entry[period] = position;
				info[part] = entry;
				info[part + "/amount"] = entry["amount"];
			}
			var count = new D();
			foreach (string type in Csv(Get(p, "typesCount")).Concat(new[] { "achievement" }).Where(t => t.Length > 0))
			{
				count[type] = user.Objects.Count(o => o.Value.Amount > 0 && TypeOf(o.Key) == type);
			}
			info["count"] = count;
			info["friends"] = user.Friends.ToList();
			return info;
		}

		private D SetUserInfo(P p)
		{
			User user = UserOf(p, "userId");
			if (Has(p, "data"))
			{
				object rows;
				using (JsonDocument document = JsonDocument.Parse(Get(p, "data"))) rows = Plain(document.RootElement);
				foreach (object row in rows as List<object> ?? new List<object>())
				{
					var column = row as D;
					if (column != null) SetColumn(user, Text(column, "column") ?? string.Empty, Text(column, "value"));
				}
			}
			foreach (string key in USER_INFO_KEYS.Where(k => Has(p, k))) SetColumn(user, key, Get(p, key));
			return Ok();
		}

		private static void SetColumn(User user, string column, string value)
		{
			switch (column.ToLowerInvariant())
			{
				case "pais": case "country": user.Country = value; break;
				case "idioma": case "language": user.Language = value; break;
				case "genero": case "gender": user.Gender = value; break;
				case "username": case "nick": user.Name = value; break;
				case "email": case "mail": user.Email = value; break;
				case "avatar": user.Avatar = value; break;
				default: user.Extra[column] = value; break;
			}
		}
		#endregion

		#region Game data and objects
		private D GameObjects(IEnumerable<int> ids)
		{
			List<int> known = ids.Where(objectById.ContainsKey).Distinct().ToList();
			return new D { { "ids", known }, { "objects", known.Select(id => objectById[id]).ToList() } };
		}

		private D EntityObjects(P p)
		{
			User user = UserOf(p, "entityId", "userId");
			int body; // every user owns the avatar body of their gender, which the avatar shop dresses
			if (idByProgId.TryGetValue("avatarbody_" + user.Gender, out body) && AmountOf(user, body) <= 0) Change(user, body, 1, true);
			List<string> filter = Csv(Get(p, "objects")).Where(s => s.Length > 0).ToList();
			var objects = user.Objects.Keys.OrderBy(id => id)
				.Where(id => filter.Count == 0 || filter.Contains(id.ToString()) || filter.Contains(ProgIdOf(id)))
				.Select(id => (object)EntityObject(user, id)).ToList();
			return new D { { "objects", objects } };
		}

		private D ObjectReply(User user, int id, int before)
		{
			int total = AmountOf(user, id);
			return new D { { "id", id }, { "progId", ProgIdOf(id) }, { "amount", total }, { "total", total }, { "previousAmount", before } };
		}

		private D ObjectAction(P p)
		{
			User user = UserOf(p, "entityId", "userId");
			int id = ObjectOf(p);
			int before = Change(user, id, Int(p, "amount", 0), Get(p, "objectAction") == "set");
			return ObjectReply(user, id, before);
		}

		/// <summary>Gives an amount of an object; a positive "credits" parameter is its price, taken first.</summary>
		private D ObjectConsecution(P p)
		{
			User user = UserOf(p, "entityId", "userId");
			int id = ObjectOf(p);
			int price = Int(p, "credits", 0);
			if (price > 0) Change(user, IdOf("credits"), -price);
			int before = Change(user, id, Int(p, "amount", 1));
			return ObjectReply(user, id, before);
		}

		private D ObjectUse(P p)
		{
			User user = UserOf(p, "entityId", "userId");
			int id = ObjectOf(p);
			int before = Change(user, id, -Int(p, "amount", 1));
			return ObjectReply(user, id, before);
		}

		/// <summary>Several objects at once (the avatar shop's purchase: items +1 and credits -total); all or nothing.</summary>
		private D ObjectsConsecution(P p)
		{
			User user = UserOf(p, "entityId", "userId");
			List<int> ids = Csv(Need(p, "objectIds")).Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToList();
			List<long> amounts = Longs(Get(p, "amounts"));
			var after = new Dictionary<int, long>();
			for (int i = 0; i < ids.Count; i++)
			{
				if (!objectById.ContainsKey(ids[i])) throw new Fault(2, "BackendUnknownElement", "Unknown object: " + ids[i]);
				long amount = i < amounts.Count ? amounts[i] : 1;
				after[ids[i]] = (after.ContainsKey(ids[i]) ? after[ids[i]] : AmountOf(user, ids[i])) + amount;
				if (after[ids[i]] < 0)
				{
					throw new Fault(3, "BackendNotEnough", string.Format("Not enough {0}: has {1}, needs {2}", ProgIdOf(ids[i]), AmountOf(user, ids[i]), -amount));
				}
			}
			for (int i = 0; i < ids.Count; i++) Change(user, ids[i], (int)(i < amounts.Count ? amounts[i] : 1));
			return new D { { "amounts", ids.Select(id => AmountOf(user, id)).ToList() } };
		}

		/// <summary>Sets the extra data of an owned object (avatar complement: on/off, colour, scale, offset); giveIt gives it too.</summary>
		private D UpdateOwnership(P p)
		{
			User user = UserOf(p, "entityId", "userId");
			int id = ObjectOf(p);
			if (Flag(p, "giveIt") && AmountOf(user, id) <= 0) Change(user, id, 1);
			Owned owned;
			if (!user.Objects.TryGetValue(id, out owned)) user.Objects[id] = owned = new Owned();
			owned.Properties = Csv(Get(p, "properties"));
			owned.Integers = Longs(Get(p, "integers"));
			owned.Floats = Doubles(Get(p, "floats"));
			return EntityObject(user, id);
		}

		/// <summary>The data file's rewards for a situation: a list (all given) or {"oneOf": [...]} (one at random);
		/// an entry with "position" only for that player_position, with "jackpot" its amount is the jackpot sent.</summary>
		private List<object> GiveRewards(User user, string situation, P p)
		{
			var given = new List<object>();
			var table = data.ContainsKey("rewards") ? (D)data["rewards"] : new D();
			object definition;
			if (situation == null || !table.TryGetValue(situation, out definition)) return given;
			List<object> entries = definition as List<object>;
			if (definition is D)
			{
				List<object> choices = List((D)definition, "oneOf");
				entries = choices.Count > 0 ? new List<object> { choices[random.Next(choices.Count)] } : choices;
			}
			foreach (D entry in entries.OfType<D>())
			{
				if (entry.ContainsKey("position") && Convert.ToInt32(entry["position"]) != Int(p, "player_position", 0)) continue;
				bool jackpot = entry.ContainsKey("jackpot") && (bool)entry["jackpot"];
				int amount = jackpot ? Int(p, "jackpot", 0) : Convert.ToInt32(entry["amount"]);
				if (amount <= 0) continue;
				string progId = Text(entry, "progId");
				int id = IdOf(progId);
				Change(user, id, amount);
				given.Add(new D { { "id", id }, { "progId", progId }, { "amount", amount }, { "total", AmountOf(user, id) } });
			}
			return given;
		}

		private D DataGet(P p)
		{
			Func<string, string, bool> matches = (key, value) => !Has(p, key) || Get(p, key) == value;
			var found = dataEntries
				.Where(e => matches("gameName", e.Game) && matches("listKey", e.List) && matches("dictionaryKey", e.Dictionary) && matches("dataKey", e.Key))
				.Select(e => (object)new D {
					{ "listKey", e.List }, { "dictionaryKey", e.Dictionary }, { "dataKey", e.Key },
					{ "properties", e.Properties }, { "integers", e.Integers }, { "floats", e.Floats }
				}).ToList();
			return new D { { "data", found } };
		}
		#endregion

		#region Rankings and search
		/// <summary>Period names a ranking answer is keyed by: always "global", plus the name of a single-period mask.</summary>
		private static List<string> Periods(string ranking)
		{
			var names = new List<string> { "global" };
			int mask;
			if (int.TryParse(ranking, out mask))
			{
				for (int i = 0; i < PERIODS.Length; i++) if (mask == 1 << i) names.Add(PERIODS[i]);
			}
			return names;
		}

		/// <summary>The users holding some of the object, by amount (highest first), then by id.</summary>
		private List<User> Ranked(int id)
		{
			return users.Values.Where(u => AmountOf(u, id) > 0).OrderByDescending(u => AmountOf(u, id)).ThenBy(u => u.Id).ToList();
		}

		private int Position(User user, int id)
		{
			int index = Ranked(id).IndexOf(user);
			return index < 0 ? -1 : index + 1;
		}

		private D Ranking(P p)
		{
			int id = ObjectOf(p);
			int from = Math.Max(1, Int(p, "from", 1));
			int to = Int(p, "to", from + 9);
			List<User> ranked = Ranked(id);
			var entries = new List<object>();
			for (int position = from; position <= Math.Min(to, ranked.Count); position++)
			{
				User user = ranked[position - 1];
				entries.Add(new D { { "entityId", user.Id }, { "position", position }, { "amount", AmountOf(user, id) } });
			}
			var answer = new D();
			foreach (string period in Periods(Get(p, "ranking"))) answer[period] = entries;
			return answer;
		}

		private D RankingPosition(P p)
		{
			User user = UserOf(p, "entityId", "userId");
			int id = ObjectOf(p);
			var position = new D { { "position", Position(user, id) }, { "amount", AmountOf(user, id) } };
			var answer = new D();
			foreach (string period in Periods(Get(p, "ranking"))) answer[period] = position;
			return answer;
		}

		private D FindUsers(P p)
		{
			string name = Get(p, "username") ?? string.Empty;
			StringComparison comparison = Flag(p, "casesensitive") ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			int from = Math.Max(1, Int(p, "from", 1));
			int to = Int(p, "to", int.MaxValue);
			var found = users.Values.Where(u => u.Name != null && u.Name.IndexOf(name, comparison) >= 0)
				.OrderBy(u => u.Name, StringComparer.OrdinalIgnoreCase).ThenBy(u => u.Id)
				.Skip(from - 1).Take(to >= from ? (int)Math.Min((long)to - from + 1, int.MaxValue) : 0)
				.Select(u => (object)new D { { "id", u.Id }, { "username", u.Name } }).ToList();
			return new D { { "users", found } };
		}

		/// <summary>Bot players (seed users marked "bot") not already in the room, at random.</summary>
		private D Opponents(P p)
		{
			var current = new HashSet<int>(Csv(Get(p, "currentOpponents")).Select(s => { int i; return int.TryParse(s, out i) ? i : -1; }));
			var picks = users.Values.Where(u => u.Bot && !current.Contains(u.Id)).OrderBy(u => random.Next())
				.Take(Math.Max(1, Int(p, "amount", 1))).Select(u => u.Id).ToList();
			if (picks.Count == 0) throw new Fault(2, "BackendUnknownElement", "No opponents available");
			return new D { { "opponents", picks } };
		}
		#endregion

		#region Friends and notifications
		private static D InteractionMap(Interaction interaction)
		{
			return new D {
				{ "id", interaction.Id }, { "type", interaction.Type }, { "state", interaction.State },
				{ "user1Id", interaction.User1 }, { "user1Name", interaction.User1Name },
				{ "user2Id", interaction.User2 }, { "user2Name", interaction.User2Name }
			};
		}

		/// <summary>A "friendship" notification for a user, its config the interaction as it is now (JSON text).</summary>
		private void Notify(int userId, Interaction interaction)
		{
			string config = JsonSerializer.Serialize(new D { { "interaction", InteractionMap(interaction) } }, JSON);
			notes.Add(new Note { Id = nextNote++, UserId = userId, Type = "friendship", Config = config, InteractionId = interaction.Id });
		}

		private D InteractionRequest(P p)
		{
			User user = UserOf(p, "userId");
			string type = Need(p, "interactionType");
			switch (type)
			{
				case "friendship":
					User other = UserOf(p, "user2Id");
					if (other == user) throw new Fault(1, "BackendBadRequest", "A user can't befriend themself");
					if (user.Friends.Contains(other.Id)) return new D { { "message", "AlreadyFriends" }, { "status", 5 } };
					Interaction pending = interactions.Values.FirstOrDefault(i => i.Type == type && i.State == "requested"
						&& ((i.User1 == user.Id && i.User2 == other.Id) || (i.User1 == other.Id && i.User2 == user.Id)));
					if (pending != null) return new D { { "message", "AlreadyRequested" }, { "status", 1 }, { "interactionId", pending.Id } };
					var interaction = new Interaction {
						Id = nextInteraction++, Type = type, State = "requested",
						User1 = user.Id, User1Name = user.Name, User2 = other.Id, User2Name = other.Name
					};
					interactions[interaction.Id] = interaction;
					Notify(other.Id, interaction);
					return new D { { "message", "Ok" }, { "status", 0 }, { "interactionId", interaction.Id } };
				case "recommendation_email":
				case "recommendation_fb":
					int status = 0;
					foreach (string key in Csv(Need(p, "recommendationKeys")).Where(k => k.Length > 0))
					{
						User known = users.Values.FirstOrDefault(u => string.Equals(u.Email, key, StringComparison.OrdinalIgnoreCase) || u.FbId == key);
						status = known != null && user.Friends.Contains(known.Id) ? 5 : user.Recommended.Add(key.ToLowerInvariant()) ? 0 : 1;
					}
					return new D { { "message", status == 0 ? "Ok" : "AlreadyDone" }, { "status", status } };
				default:
					throw new Fault(2, "BackendUnknownElement", "Unknown interaction type: " + type);
			}
		}

		/// <summary>The requested user accepts or rejects: accepted makes both friends; the requester is notified.</summary>
		private D InteractionUpdate(P p)
		{
			Interaction interaction;
			long id = long.Parse(Need(p, "interactionId"), CultureInfo.InvariantCulture);
			if (!interactions.TryGetValue(id, out interaction)) throw new Fault(2, "BackendUnknownElement", "Unknown interaction: " + id);
			if (interaction.State != "requested") throw new Fault(1, "BackendBadRequest", "Interaction already " + interaction.State);
			interaction.State = Need(p, "interactionResponse") == "accepted" ? "accepted" : "rejected";
			if (interaction.State == "accepted")
			{
				users[interaction.User1].Friends.Add(interaction.User2);
				users[interaction.User2].Friends.Add(interaction.User1);
			}
			foreach (Note note in notes.Where(n => n.UserId == interaction.User2 && n.InteractionId == id)) note.Notified = true;
			Notify(interaction.User1, interaction);
			return new D { { "message", "Ok" }, { "interactionId", id }, { "state", interaction.State } };
		}

		private D FriendshipRemove(P p)
		{
			User user = UserOf(p, "userId");
			User other = UserOf(p, "userIdAmigo", "user2Id");
			user.Friends.Remove(other.Id);
			other.Friends.Remove(user.Id);
			var interaction = new Interaction {
				Id = nextInteraction++, Type = "friendship", State = "removed",
				User1 = user.Id, User1Name = user.Name, User2 = other.Id, User2Name = other.Name
			};
			interactions[interaction.Id] = interaction;
			Notify(other.Id, interaction);
			return Ok();
		}

		/// <summary>The user's notifications after "since" (the last id the client dealt with), page from..to (1-based).</summary>
		private D Notifications(P p)
		{
			User user = UserOf(p, "userId");
			long since;
			long.TryParse(Get(p, "since"), NumberStyles.Integer, CultureInfo.InvariantCulture, out since);
			int from = Math.Max(1, Int(p, "from", 1));
			int to = Int(p, "to", int.MaxValue);
			var list = notes.Where(n => n.UserId == user.Id && n.Id > since).OrderBy(n => n.Id)
				.Skip(from - 1).Take(to >= from ? (int)Math.Min((long)to - from + 1, int.MaxValue) : 0)
				.Select(n => (object)new D { { "id", n.Id }, { "type", n.Type }, { "config", n.Config }, { "notified", n.Notified } })
				.ToList();
			return new D { { "notifications", list } };
		}

		private D NotificationNotified(P p)
		{
			long id = long.Parse(Need(p, "notificationId"), CultureInfo.InvariantCulture);
			Note note = notes.FirstOrDefault(n => n.Id == id);
			if (note == null) throw new Fault(2, "BackendUnknownElement", "Unknown notification: " + id);
			note.Notified = true;
			note.Response = Get(p, "response");
			return Ok();
		}
		#endregion

		#region Payment
		private D Skus(P p)
		{
			string context = Get(p, "context") ?? "all";
			var skus = List(data, "skus").OfType<D>().Where(s => context == "all" || (Text(s, "type") ?? "coins") == context).ToList();
			return new D { { "skus", skus } };
		}

		/// <summary>A pending transaction for the SKU bought; its checkout URL is opened, and it stays unpaid until a test settles it.</summary>
		private D BuySku(P p)
		{
			User user = UserOf(p, "userId");
			List<D> skus = List(data, "skus").OfType<D>().ToList();
			// BackendMethods3.BuySku (subscriptions, with a payway) names the SKU in "sku"; its itemId/articleId are the client's own
			D sku = skus.FirstOrDefault(s => Has(p, "payway") && Text(s, "itemId") == Get(p, "sku"))
				?? skus.FirstOrDefault(s => Text(s, "itemId") == Get(p, "itemId"))
				?? skus.FirstOrDefault(s => Has(p, "articleId") && Text(s, "articleId") == Get(p, "articleId"));
			double amount, price;
			double.TryParse(sku != null ? Text(sku, "amount") : Get(p, "amount"), NumberStyles.Float, CultureInfo.InvariantCulture, out amount);
			double.TryParse(sku != null ? Text(sku, "price") : Get(p, "price"), NumberStyles.Float, CultureInfo.InvariantCulture, out price);
			var tx = new Tx {
				Id = "TX" + nextTx++, UserId = user.Id, Amount = (int)amount, Price = price,
				Currency = Get(p, "currency") ?? (sku != null ? Text(sku, "currency") : null),
				ProgId = sku != null && Text(sku, "type") == "subs" ? "vip_user" : "credits"
			};
			transactions[tx.Id] = tx;
			return new D { { "url", BaseUrl + "/checkout?transactionId=" + tx.Id }, { "transactionId", tx.Id } };
		}

		private Tx TransactionOf(P p)
		{
			Tx tx;
			if (!transactions.TryGetValue(Need(p, "transactionId"), out tx) || (Has(p, "userId") && tx.UserId != Int(p, "userId", -1)))
			{
				throw new Fault(2, "BackendUnknownElement", "Unknown transaction: " + Get(p, "transactionId"));
			}
			return tx;
		}

		/// <summary>status: 0 pending, 1 paid, below 0 failed; amount and price are floats (TransactionChecker unboxes them so).</summary>
		private static D TransactionReply(Tx tx)
		{
			return new D { { "id", tx.Id }, { "status", tx.Status }, { "amount", (double)tx.Amount }, { "price", tx.Price } };
		}

		private D ConsultTransactions(P p)
		{
			User user = UserOf(p, "userId");
			var list = transactions.Values.Where(t => t.UserId == user.Id && !t.Notified).Select(t => (object)TransactionReply(t)).ToList();
			return new D { { "transactions", list } };
		}

		/// <summary>A store purchase already paid (Google): recorded once, its credits given.</summary>
		private D RegisterTransactionCompleted(P p)
		{
			User user = UserOf(p, "userId");
			string id = Need(p, "transactionId");
			if (transactions.ContainsKey(id)) throw new Fault(1, "BackendDuplicated", "Transaction already registered: " + id);
			double price;
			double.TryParse(Get(p, "price"), NumberStyles.Float, CultureInfo.InvariantCulture, out price);
			var tx = new Tx { Id = id, UserId = user.Id, Amount = Int(p, "amount", 0), Price = price, Currency = Get(p, "currency"), Status = 1, Notified = true };
			transactions[id] = tx;
			Change(user, IdOf("credits"), tx.Amount);
			return new D { { "transactionId", id }, { "amount", tx.Amount }, { "total", AmountOf(user, "credits") } };
		}
		#endregion
	}
}
