// Stand-in for the game's PHP backend (a game's server, not rebuilt): an HttpListener on 127.0.0.1
// that answers each request's "action" in the shape the client's BackendResponse parses
// ({"result": bool, "message": {...}} or {"result": false, "message": {code, type, message}}).
// It keeps in memory what requests create (users, objects owned, friends and interactions,
// notifications, transactions) and reads the game data (catalogue, game list, SKUs, rewards, seed
// users) from BackendData.json beside it. This file: HTTP plumbing, state and the public API.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace StandIns
{
	public partial class BackendStandIn
	{
		/// <summary>The data file copied beside the assembly (stubs/Backend/BackendData.json).</summary>
		public static string DefaultDataFile
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Backend", "BackendData.json"); }
		}

		public int Port { get; private set; }
		public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }

		/// <summary>Called with "action → result" for every request, when set (e.g. Console.WriteLine).</summary>
		public Action<string> Log;

		/// <summary>Called with each request's parameters as they came over HTTP (signature included), when set.</summary>
		public Action<IDictionary<string, string>> Received;

		private static readonly JsonSerializerOptions JSON = new JsonSerializerOptions {
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, Converters = { new DecimalPointConverter() }
		};

		/// <summary>Writes a double with a decimal point (1000.0): the client's JSON decoder makes it a float, as callers unbox it.</summary>
		private class DecimalPointConverter : System.Text.Json.Serialization.JsonConverter<double>
		{
			public override double Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options) { return reader.GetDouble(); }
			public override void Write(Utf8JsonWriter writer, double value, JsonSerializerOptions options)
			{
				string text = value.ToString("R", CultureInfo.InvariantCulture);
				writer.WriteRawValue(text.IndexOfAny(new[] { '.', 'E', 'e' }) < 0 ? text + ".0" : text);
			}
		}

		private readonly object gate = new object();
		private HttpListener listener;
		private readonly Random random = new Random();

		// Game data (from the data file)
		private readonly List<Dictionary<string, object>> catalogue = new List<Dictionary<string, object>>();
		private readonly Dictionary<int, Dictionary<string, object>> objectById = new Dictionary<int, Dictionary<string, object>>();
		private readonly Dictionary<string, int> idByProgId = new Dictionary<string, int>();
		private Dictionary<string, object> data;

		// State created by requests
		private readonly Dictionary<int, User> users = new Dictionary<int, User>();
		private readonly Dictionary<long, Interaction> interactions = new Dictionary<long, Interaction>();
		private readonly List<Note> notes = new List<Note>();
		private readonly Dictionary<string, Tx> transactions = new Dictionary<string, Tx>();
		private readonly List<DataEntry> dataEntries = new List<DataEntry>();
		private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
		private int nextUserId = 1, nextTx = 1, nextFile = 1;
		private long nextNote = 1, nextInteraction = 1;

		private class User
		{
			public int Id;
			public string Name, Email = "", Password, Gender = "u", Language = "English", Country = "XX", Avatar = "";
			public string Register = "anonymous", FbId, FbToken = "";
			public bool Bot;
			public int Logins, TodayLogins, ConsecutiveLogins;
			public DateTime LastLogin = DateTime.MinValue;
			public readonly Dictionary<int, Owned> Objects = new Dictionary<int, Owned>();
			public readonly SortedSet<int> Friends = new SortedSet<int>();
			public readonly Dictionary<string, string> Extra = new Dictionary<string, string>();
			public readonly HashSet<string> Recommended = new HashSet<string>();
		}

		private class Owned
		{
			public int Amount;
			public List<string> Properties = new List<string>();
			public List<long> Integers = new List<long>();
			public List<double> Floats = new List<double>();
		}

		private class Interaction
		{
			public long Id;
			public string Type, State;
			public int User1, User2;
			public string User1Name, User2Name;
		}

		private class Note
		{
			public long Id, InteractionId;
			public int UserId;
			public string Type, Config, Response;
			public bool Notified;
		}

		private class Tx
		{
			public string Id, ProgId = "credits", Currency;
			public int UserId, Amount, Status;
			public double Price;
			public bool Notified;
		}

		private class DataEntry
		{
			public string Game, List, Dictionary, Key;
			public List<string> Properties = new List<string>();
			public List<long> Integers = new List<long>();
			public List<double> Floats = new List<double>();
		}

		/// <summary>An error reply: {"result": false, "message": {code, type, message}}.</summary>
		private class Fault : Exception
		{
			public readonly int Code;
			public readonly string Type;
			public Fault(int code, string type, string message) : base(message) { Code = code; Type = type; }
		}

		#region Start / stop
		/// <summary>Starts listening on 127.0.0.1 at the port (0 picks a free one), with the data file given or the default one.</summary>
		public static BackendStandIn Start(int port, string dataFile = null)
		{
			var server = new BackendStandIn();
			server.Load(dataFile ?? DefaultDataFile);
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			server.Port = port;
			server.listener = new HttpListener();
			server.listener.Prefixes.Add(server.BaseUrl + "/");
			server.listener.Start();
			var thread = new Thread(server.Loop) { IsBackground = true, Name = "BackendStandIn" };
			thread.Start();
			return server;
		}

		public void Stop()
		{
			if (listener == null) return;
			try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
			listener = null;
		}

		private void Loop()
		{
			HttpListener own = listener;
			while (own != null && own.IsListening)
			{
				HttpListenerContext context;
				try { context = own.GetContext(); }
				catch (Exception) { break; }
				ThreadPool.QueueUserWorkItem(_ => Serve(context));
			}
		}
		#endregion

		#region Calls a test can make (the server side that the client does not drive)
		/// <summary>Settles a pending transaction as the payment gateway would: paid credits its SKU, else it fails.</summary>
		public void SettleTransaction(string transactionId, bool paid)
		{
			lock (gate)
			{
				Tx tx;
				if (!transactions.TryGetValue(transactionId, out tx)) throw new ArgumentException("Unknown transaction " + transactionId);
				if (tx.Status != 0) return;
				tx.Status = paid ? 1 : -1;
				if (paid) Change(users[tx.UserId], IdOf(tx.ProgId), tx.ProgId == "credits" ? tx.Amount : 1);
			}
		}

		/// <summary>Puts an entry that DataGet answers (the game server's room data, e.g. listKey "Rooms", dataKey "Users").</summary>
		public void PutData(string gameName, string listKey, string dictionaryKey, string dataKey, IEnumerable<long> integers,
			IEnumerable<string> properties = null, IEnumerable<double> floats = null)
		{
			lock (gate)
			{
				dataEntries.RemoveAll(e => e.Game == gameName && e.List == listKey && e.Dictionary == dictionaryKey && e.Key == dataKey);
				var entry = new DataEntry { Game = gameName, List = listKey, Dictionary = dictionaryKey, Key = dataKey };
				if (integers != null) entry.Integers.AddRange(integers);
				if (properties != null) entry.Properties.AddRange(properties);
				if (floats != null) entry.Floats.AddRange(floats);
				dataEntries.Add(entry);
			}
		}

		/// <summary>Answers one request's parameters as the HTTP side does (JSON text), without HTTP.</summary>
		public string Handle(IDictionary<string, string> parameters)
		{
			return JsonSerializer.Serialize(Answer(parameters), JSON);
		}
		#endregion

		#region HTTP
		private void Serve(HttpListenerContext context)
		{
			byte[] body;
			string contentType = "application/json; charset=utf-8";
			int status = 200;
			try
			{
				HttpListenerRequest request = context.Request;
				string path = request.Url.AbsolutePath;
				byte[] input;
				using (var memory = new MemoryStream()) { request.InputStream.CopyTo(memory); input = memory.ToArray(); }

				if (request.HttpMethod == "POST" && path.EndsWith("upload_file.php", StringComparison.Ordinal))
				{
					body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(Upload(input, request.ContentType), JSON));
				}
				else if (path.StartsWith("/files/", StringComparison.Ordinal))
				{
					string name = Uri.UnescapeDataString(path.Substring("/files/".Length));
					lock (gate) { files.TryGetValue(name, out body); }
					if (body == null) { status = 404; body = new byte[0]; }
					contentType = name.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "application/octet-stream";
				}
				else if (path.StartsWith("/checkout", StringComparison.Ordinal))
				{
					var query = ParseQuery(request.Url.Query);
					contentType = "text/plain; charset=utf-8";
					body = Encoding.UTF8.GetBytes("Payment gateway stand-in: transaction " + Get(query, "transactionId")
						+ " waits for the gateway (a test settles it).");
				}
				else
				{
					var parameters = ParseQuery(request.Url.Query);
					if (request.HttpMethod == "POST" && (request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded", StringComparison.Ordinal))
					{
						foreach (var pair in ParseQuery(Encoding.UTF8.GetString(input))) parameters[pair.Key] = pair.Value;
					}
					if (Received != null) Received(parameters);
					body = Encoding.UTF8.GetBytes(Handle(parameters));
				}
			}
			catch (Exception e)
			{
				body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(ErrorReply(new Fault(1, "BackendStandInError", e.Message)), JSON));
			}
			try
			{
				context.Response.StatusCode = status;
				context.Response.ContentType = contentType;
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
			catch (Exception) { }
		}

		private static Dictionary<string, string> ParseQuery(string query)
		{
			var result = new Dictionary<string, string>();
			if (string.IsNullOrEmpty(query)) return result;
			foreach (string part in query.TrimStart('?').Split('&'))
			{
				if (part.Length == 0) continue;
				int equals = part.IndexOf('=');
				string key = WebUtility.UrlDecode(equals < 0 ? part : part.Substring(0, equals));
				result[key] = equals < 0 ? string.Empty : WebUtility.UrlDecode(part.Substring(equals + 1));
			}
			return result;
		}

		private Dictionary<string, object> Answer(IDictionary<string, string> parameters)
		{
			string action = Get(parameters, "action") ?? string.Empty;
			Dictionary<string, object> reply;
			try
			{
				lock (gate)
				{
					reply = new Dictionary<string, object> { { "result", true }, { "message", Do(action, parameters) } };
				}
			}
			catch (Fault fault) { reply = ErrorReply(fault); }
			catch (FormatException e) { reply = ErrorReply(new Fault(1, "BackendBadRequest", e.Message)); }
			if (Log != null) Log(action + " → " + JsonSerializer.Serialize(reply, JSON));
			return reply;
		}

		private static Dictionary<string, object> ErrorReply(Fault fault)
		{
			return new Dictionary<string, object> {
				{ "result", false },
				{ "message", new Dictionary<string, object> { { "code", fault.Code }, { "type", fault.Type }, { "message", fault.Message } } }
			};
		}

		/// <summary>The avatar PNG upload (POST multipart field "file"): keeps the bytes and answers their URL.</summary>
		private Dictionary<string, object> Upload(byte[] body, string contentType)
		{
			string name = null;
			byte[] content = null;
			Match boundary = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)\"?");
			if (!boundary.Success) { name = "upload.png"; content = body; }
			// Latin-1 maps each byte to one char and back, so the file's bytes survive the text search
			string text = Encoding.Latin1.GetString(body);
			foreach (string part in boundary.Success ? text.Split("--" + boundary.Groups[1].Value) : new string[0])
			{
				int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
				if (split < 0) continue;
				string headers = part.Substring(0, split);
				if (!Regex.IsMatch(headers, "name=\"?file\"?(;|\\s|$)") && !headers.Contains("filename=")) continue;
				Match file = Regex.Match(headers, "filename=\"?([^\";\r\n]+)\"?");
				name = file.Success ? file.Groups[1].Value : "upload.png";
				string raw = part.Substring(split + 4);
				content = Encoding.Latin1.GetBytes(raw.EndsWith("\r\n", StringComparison.Ordinal) ? raw.Substring(0, raw.Length - 2) : raw);
				break;
			}
			if (content == null) return ErrorReply(new Fault(1, "BackendBadRequest", "No file in the upload"));
			lock (gate)
			{
				name = (nextFile++) + "_" + Path.GetFileName(name);
				files[name] = content;
			}
			return new Dictionary<string, object> {
				{ "result", true },
				{ "message", new Dictionary<string, object> { { "url", BaseUrl + "/files/" + Uri.EscapeDataString(name) } } }
			};
		}
		#endregion

		#region Data file
		private void Load(string file)
		{
			using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
			{
				data = (Dictionary<string, object>)Plain(document.RootElement);
			}
			foreach (object element in List(data, "objects"))
			{
				var gameObject = (Dictionary<string, object>)element;
				int id = (int)gameObject["id"];
				if (!gameObject.ContainsKey("info")) gameObject["info"] = new Dictionary<string, object>();
				catalogue.Add(gameObject);
				objectById[id] = gameObject;
				idByProgId[(string)gameObject["progid"]] = id;
			}
			// As rows of the backend's table, every object carries as many properties, integers and floats as the longest
			foreach (var column in new Dictionary<string, object> { { "properties", "" }, { "integers", 0 }, { "floats", 0.0 } })
			{
				int columns = catalogue.Max(o => List(o, column.Key).Count);
				foreach (var gameObject in catalogue)
				{
					List<object> values = List(gameObject, column.Key);
					while (values.Count < columns) values.Add(column.Value);
					gameObject[column.Key] = values;
				}
			}
			foreach (object element in List(data, "users"))
			{
				var seed = (Dictionary<string, object>)element;
				User user = NewUser(Text(seed, "name"), seed.ContainsKey("password") ? "inn" : "anonymous");
				user.Password = Text(seed, "password");
				user.Email = Text(seed, "email") ?? "";
				user.Gender = Text(seed, "gender") ?? user.Gender;
				user.Language = Text(seed, "language") ?? user.Language;
				user.Country = Text(seed, "country") ?? user.Country;
				user.Avatar = Text(seed, "avatar") ?? user.Avatar;
				user.Bot = seed.ContainsKey("bot") && (bool)seed["bot"];
				var owned = seed.ContainsKey("objects") ? (Dictionary<string, object>)seed["objects"] : new Dictionary<string, object>();
				foreach (var pair in owned) Change(user, IdOf(pair.Key), Convert.ToInt32(pair.Value), true);
			}
		}

		/// <summary>A JSON value as plain objects: dictionaries, lists, int/long/double, string, bool.</summary>
		private static object Plain(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					var map = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject()) map[property.Name] = Plain(property.Value);
					return map;
				case JsonValueKind.Array: return element.EnumerateArray().Select(Plain).ToList();
				case JsonValueKind.String: return element.GetString();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				case JsonValueKind.Number:
					int i; long l;
					if (element.TryGetInt32(out i)) return i;
					if (element.TryGetInt64(out l)) return l;
					return element.GetDouble();
				default: return null;
			}
		}

		private static List<object> List(Dictionary<string, object> map, string key)
		{
			object value;
			return map != null && map.TryGetValue(key, out value) && value is List<object> ? (List<object>)value : new List<object>();
		}

		private static string Text(Dictionary<string, object> map, string key)
		{
			object value;
			return map.TryGetValue(key, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
		}
		#endregion

		#region Helpers
		private static string Get(IDictionary<string, string> p, string key)
		{
			string value;
			return p.TryGetValue(key, out value) ? value : null;
		}

		private static bool Has(IDictionary<string, string> p, string key)
		{
			return !string.IsNullOrEmpty(Get(p, key));
		}

		private static string Need(IDictionary<string, string> p, string key)
		{
			if (!Has(p, key)) throw new Fault(1, "BackendBadRequest", "Missing parameter: " + key);
			return Get(p, key);
		}

		private static int Int(IDictionary<string, string> p, string key, int defaultValue)
		{
			int value;
			return int.TryParse(Get(p, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		private static bool Flag(IDictionary<string, string> p, string key)
		{
			bool value;
			return bool.TryParse(Get(p, key), out value) && value;
		}

		/// <summary>A comma-joined parameter, empty when absent (empty parts kept: "a,,b" has three).</summary>
		private static List<string> Csv(string value)
		{
			return string.IsNullOrEmpty(value) ? new List<string>() : value.Split(',').Select(s => s.Trim()).ToList();
		}

		private static List<long> Longs(string value)
		{
			return Csv(value).Where(s => s.Length > 0).Select(s => long.Parse(s, CultureInfo.InvariantCulture)).ToList();
		}

		private static List<double> Doubles(string value)
		{
			return Csv(value).Where(s => s.Length > 0).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToList();
		}

		private static Dictionary<string, object> Ok(string message = "Ok")
		{
			return new Dictionary<string, object> { { "message", message } };
		}

		private User NewUser(string name, string register)
		{
			var user = new User { Id = nextUserId++, Name = name, Register = register };
			users[user.Id] = user;
			return user;
		}

		/// <summary>The user named by the first of the keys present (entityId, userId, ...).</summary>
		private User UserOf(IDictionary<string, string> p, params string[] keys)
		{
			foreach (string key in keys)
			{
				if (!Has(p, key)) continue;
				User user;
				if (users.TryGetValue(Int(p, key, -1), out user)) return user;
				throw new Fault(2, "BackendUnknownElement", "Unknown user: " + Get(p, key));
			}
			throw new Fault(1, "BackendBadRequest", "Missing parameter: " + keys[0]);
		}

		private User UserNamed(string userOrMail)
		{
			return users.Values.FirstOrDefault(u => !string.IsNullOrEmpty(userOrMail)
				&& (string.Equals(u.Name, userOrMail, StringComparison.OrdinalIgnoreCase)
				    || string.Equals(u.Email, userOrMail, StringComparison.OrdinalIgnoreCase)));
		}

		private int IdOf(string progId)
		{
			int id;
			if (progId != null && idByProgId.TryGetValue(progId, out id)) return id;
			throw new Fault(2, "BackendUnknownElement", "Unknown object: " + progId);
		}

		/// <summary>The object named by objectId, else by progId (the BackendObjectDefinition forms).</summary>
		private int ObjectOf(IDictionary<string, string> p)
		{
			if (Has(p, "objectId"))
			{
				int id = Int(p, "objectId", int.MinValue);
				if (objectById.ContainsKey(id)) return id;
				throw new Fault(2, "BackendUnknownElement", "Unknown object: " + Get(p, "objectId"));
			}
			return IdOf(Get(p, "progId"));
		}

		private string TypeOf(int id)
		{
			Dictionary<string, object> gameObject;
			return objectById.TryGetValue(id, out gameObject) ? Text(gameObject, "type") : null;
		}

		private string ProgIdOf(int id)
		{
			return Text(objectById[id], "progid");
		}

		private int AmountOf(User user, int id)
		{
			Owned owned;
			return user.Objects.TryGetValue(id, out owned) ? owned.Amount : 0;
		}

		private int AmountOf(User user, string progId)
		{
			int id;
			return idByProgId.TryGetValue(progId, out id) ? AmountOf(user, id) : 0;
		}

		/// <summary>Adds (or sets) an amount; a result under zero fails. Returns the amount before.</summary>
		private int Change(User user, int id, int amount, bool set = false)
		{
			Owned owned;
			if (!user.Objects.TryGetValue(id, out owned)) user.Objects[id] = owned = new Owned();
			int before = owned.Amount;
			int after = set ? amount : before + amount;
			if (after < 0)
			{
				throw new Fault(3, "BackendNotEnough", string.Format("Not enough {0}: has {1}, needs {2}", ProgIdOf(id), before, -amount));
			}
			owned.Amount = after;
			int counter;
			if (before <= 0 && after > 0 && TypeOf(id) == "achievement" && idByProgId.TryGetValue("achievement", out counter))
			{
				Change(user, counter, 1);
			}
			return before;
		}

		private Dictionary<string, object> EntityObject(User user, int id)
		{
			Owned owned;
			if (!user.Objects.TryGetValue(id, out owned)) owned = new Owned();
			return new Dictionary<string, object> {
				{ "id", id }, { "progId", ProgIdOf(id) }, { "type", TypeOf(id) }, { "amount", owned.Amount },
				{ "properties", owned.Properties }, { "integers", owned.Integers }, { "floats", owned.Floats }
			};
		}
		#endregion
	}
}
