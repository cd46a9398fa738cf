// Stand-in for the game's level server (not the real service): HTTP on 127.0.0.1, all state in memory, answering NetworkManager's calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

namespace LevelServer
{
	public partial class LevelServer
	{
		// Every failure is answered with HTTP 200 and {"error": code}; NetworkManager reads the field either way.
		class Fail : Exception
		{
			public Fail(string code) : base(code) { }
		}

		class Req
		{
			public string Path;
			public string[] Segments;
			public NameValueCollection Form = new NameValueCollection();
			public NameValueCollection Query;
			public NameValueCollection Headers;
			public string Body;
			public string this[string field] { get { return Form[field] ?? ""; } }
			public int Int(string field)
			{
				int value;
				if (!int.TryParse(this[field], out value))
				{
					throw new Fail("invalid-request");
				}
				return value;
			}
		}

		static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public int Port;
		public int MinClientVersion = 1;
		// A client-version above this is answered "server-outdated".
		public int ServerVersion = 1;
		public string PrivateKey = "YOUR_PRIVATE_KEY";
		public string TokenKey = "YOUR_TOKEN_KEY";
		public int MaxLevel = 50;
		public int MaxCurrency = 99999;
		public int StartKeys = 5;
		public Func<DateTime> Now = () => DateTime.UtcNow;

		readonly object sync = new object();
		readonly List<Account> accounts = new List<Account>();
		readonly List<Level> levels = new List<Level>();
		readonly List<Mission> missions = new List<Mission>();
		readonly Dictionary<string, int> tokens = new Dictionary<string, int>();
		readonly Random random = new Random();
		long seq;
		HttpListener listener;

		public LevelServer(int port)
		{
			Port = port;
		}

		// Port 0 picks a free port, readable from Port after Start.
		public void Start()
		{
			if (Port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				Port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			if (listener != null)
			{
				listener.Close();
				listener = null;
			}
		}

		public Account FindUser(string username)
		{
			lock (sync)
			{
				return ByName(username);
			}
		}

		// Seeds an account for tests, as user/create would make it.
		public Account AddUser(string username, string password, string email)
		{
			lock (sync)
			{
				return NewAccount(username, password, email, false);
			}
		}

		public string GetRecoverCode(string username)
		{
			Account a = FindUser(username);
			return a == null ? null : a.RecoverCode;
		}

		void Serve()
		{
			HttpListener l = listener;
			while (l.IsListening)
			{
				HttpListenerContext ctx;
				try
				{
					ctx = l.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
			}
		}

		void Answer(HttpListenerContext ctx)
		{
			if (ServeFile(ctx))
			{
				return;
			}
			JsonObject result;
			try
			{
				Req r = Read(ctx.Request);
				lock (sync)
				{
					result = Route(r);
				}
			}
			catch (Fail f)
			{
				result = new JsonObject { ["error"] = f.Message };
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				result = new JsonObject { ["error"] = "server-error" };
			}
			byte[] bytes = Encoding.UTF8.GetBytes(result.ToJsonString(JsonOut));
			try
			{
				ctx.Response.ContentType = "application/json; charset=utf-8";
				ctx.Response.ContentLength64 = bytes.Length;
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			}
			catch (Exception)
			{
			}
		}

		static Req Read(HttpListenerRequest request)
		{
			Req r = new Req();
			r.Path = request.Url.AbsolutePath.Trim('/');
			r.Segments = r.Path.Split('/').Select(Uri.UnescapeDataString).ToArray();
			r.Query = request.QueryString;
			r.Headers = request.Headers;
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				r.Body = reader.ReadToEnd();
			}
			string type = request.ContentType ?? "";
			if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
			{
				ReadMultipart(r, type);
			}
			else if (r.Body.Length > 0 && !type.Contains("json"))
			{
				r.Form.Add(HttpUtility.ParseQueryString(r.Body));
			}
			return r;
		}

		static void ReadMultipart(Req r, string type)
		{
			string boundary = type.Substring(type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase) + 9).Split(';')[0].Trim('"', ' ');
			foreach (string part in r.Body.Split("--" + boundary))
			{
				int split = part.IndexOf("\r\n\r\n");
				int name = part.IndexOf("name=\"");
				if (split < 0 || name < 0 || name > split)
				{
					continue;
				}
				string key = part.Substring(name + 6, part.IndexOf('"', name + 6) - name - 6);
				string value = part.Substring(split + 4);
				r.Form.Add(key, value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value);
			}
		}

		JsonObject Route(Req r)
		{
			string[] s = r.Segments;
			int version;
			if (!int.TryParse(r.Headers["client-version"], out version) || version < MinClientVersion)
			{
				throw new Fail("client-outdated");
			}
			if (version > ServerVersion)
			{
				throw new Fail("server-outdated");
			}
			switch (r.Path)
			{
				case "user/create": return Create(r);
				case "user/createguest": return CreateGuest(r);
				case "user/login": return Login(r);
				case "user/migrate": return Migrate(r);
				case "user/recover": return Recover(r);
				case "user/reset": return Reset(r);
				case "user/save": return CloudSave(r);
				case "user/load": return CloudLoad(r);
				case "user/missionreward": return MissionReward(r);
				case "user/missiondelete": return MissionDelete(r);
				case "user/barrierunlock": return BarrierUnlock(r);
				case "user/reward": return Reward(r);
				case "user/purchase": return Purchase(r);
				case "validate": return Validate(r);
				case "level/upload": return Upload(r);
				case "level/unlock": return Unlock(r);
				case "level/random": return RandomLevel(r);
				case "level/like": return Rate(r, "like");
				case "level/flag": return Rate(r, "flag");
				case "level/rate": return Rate(r, r["type"]);
				case "level/share": return Share(r);
				case "level/score": return Score(r);
				case "level/score/local": return ScoreLocal(r);
			}
			if (s.Length == 3 && s[0] == "user")
			{
				switch (s[1])
				{
					case "exists": return Exists(s[2]);
					case "mission": return Missions(PathInt(s[2]));
					case "leak": return Leak(PathInt(s[2]));
				}
			}
			if (s.Length == 5 && s[0] == "level")
			{
				return LevelList(s[1], PathInt(s[2]), PathInt(s[3]), PathInt(s[4]), r.Query);
			}
			throw new Fail("not-found");
		}

		static int PathInt(string value)
		{
			int result;
			if (!int.TryParse(value, out result))
			{
				throw new Fail("invalid-request");
			}
			return result;
		}

		#region Checks

		// privatekey = md5(url + the named fields in order + key), lowercase hex, as NetworkManager signs logins.
		void CheckPrivateKey(Req r, string url, params string[] fields)
		{
			string text = url + string.Concat(fields.Select(f => r[f])) + PrivateKey;
			string expected = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
			if (expected != r.Headers["privatekey"])
			{
				throw new Fail("invalid-signature");
			}
		}

		// authv2 is an HS256 JWT whose payload holds exactly the form's fields (users[] is added after signing).
		void CheckJwt(Req r)
		{
			string[] parts = (r.Headers["authv2"] ?? "").Split('.');
			if (parts.Length != 3)
			{
				throw new Fail("invalid-signature");
			}
			byte[] signature = HMACSHA256.HashData(Encoding.UTF8.GetBytes(TokenKey), Encoding.UTF8.GetBytes(parts[0] + "." + parts[1]));
			if (!CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(ToBase64Url(signature)), Encoding.ASCII.GetBytes(parts[2])))
			{
				throw new Fail("invalid-signature");
			}
			JsonObject header;
			JsonObject payload;
			try
			{
				header = JsonNode.Parse(FromBase64Url(parts[0])) as JsonObject;
				payload = JsonNode.Parse(FromBase64Url(parts[1])) as JsonObject;
			}
			catch (Exception)
			{
				throw new Fail("invalid-signature");
			}
			string[] formKeys = r.Form.AllKeys.Where(k => k != null && !k.EndsWith("[]")).ToArray();
			if (header == null || payload == null || header["alg"] == null || Text(header["alg"]) != "HS256" || formKeys.Length != payload.Count
				|| formKeys.Any(k => payload[k] == null || Text(payload[k]) != r.Form[k]))
			{
				throw new Fail("invalid-signature");
			}
		}

		// Checks authv2, then that the "token" header was issued to this user.
		Account Authorize(Req r, Account user)
		{
			CheckJwt(r);
			if (user == null)
			{
				throw new Fail("user-not-found");
			}
			int owner;
			if (!tokens.TryGetValue(r.Headers["token"] ?? "", out owner) || owner != user.Id)
			{
				throw new Fail("invalid-token");
			}
			return user;
		}

		Account AuthorizeId(Req r)
		{
			int id;
			int.TryParse(r["userid"], out id);
			return Authorize(r, ById(id));
		}

		static string Text(JsonNode node)
		{
			return node.GetValueKind() == JsonValueKind.String ? (string)node : node.ToJsonString();
		}

		static string Pad(string base64Url)
		{
			string s = base64Url.Replace('-', '+').Replace('_', '/');
			return s + new string('=', (4 - s.Length % 4) % 4);
		}

		static string FromBase64Url(string value)
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(Pad(value)));
		}

		static string ToBase64Url(byte[] bytes)
		{
			return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		#endregion

		#region Helpers

		Account ById(int id)
		{
			return accounts.FirstOrDefault(a => a.Id == id);
		}

		Account ByName(string name)
		{
			return accounts.FirstOrDefault(a => string.Equals(a.Username, name, StringComparison.OrdinalIgnoreCase));
		}

		string IssueToken(Account a)
		{
			string token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
			tokens[token] = a.Id;
			return token;
		}

		// Level L holds xp from 100(L)+25(L-1)^2 up to 100(L+1)+25L^2, matching SaveManager.GetLevelXP.
		int LevelFor(int xp)
		{
			int level = 0;
			while (level < MaxLevel && xp >= 100 * (level + 1) + 25 * level * level)
			{
				level++;
			}
			return level;
		}

		// Earned drops also count as xp, as the client's earn banner animates them together.
		void Earn(Account a, int drops, int keys)
		{
			a.Drops = Math.Min(MaxCurrency, a.Drops + drops);
			a.XP += drops;
			a.Keys += keys;
		}

		JsonObject SaveNode(Account a)
		{
			try
			{
				JsonObject save = a.Save == null ? null : JsonNode.Parse(a.Save) as JsonObject;
				return save ?? new JsonObject();
			}
			catch (JsonException)
			{
				return new JsonObject();
			}
		}

		JsonObject UserData(Account a)
		{
			return new JsonObject
			{
				["id"] = a.Id,
				["username"] = a.Username,
				["email"] = a.Email,
				["level"] = LevelFor(a.XP),
				["xp"] = a.XP,
				["currency_drops"] = a.Drops,
				["currency_keys"] = a.Keys,
				["savedata"] = SaveNode(a)
			};
		}

		// Adds userdata, maxlevel and maxcurrency, which every currency-changing answer carries.
		JsonObject WithUser(Account a, JsonObject result)
		{
			result["userdata"] = UserData(a);
			result["maxlevel"] = MaxLevel;
			result["maxcurrency"] = MaxCurrency;
			return result;
		}

		#endregion

		static int Num(JsonNode node, int fallback)
		{
			return node == null ? fallback : int.Parse(Text(node));
		}
	}
}
