// Stand-in for the game's level server (not the real service): accounts, logins, recovery and cloud saves.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace LevelServer
{
	public partial class LevelServer
	{
		// The answer to login, create, createguest and migrate; NetworkManager keeps id, username, email and token.
		JsonObject LoginAnswer(Account a)
		{
			JsonObject result = UserData(a);
			result.Remove("savedata");
			result["token"] = IssueToken(a);
			result["maxlevel"] = MaxLevel;
			result["maxcurrency"] = MaxCurrency;
			return result;
		}

		Account NewAccount(string username, string password, string email, bool guest)
		{
			Account a = new Account { Id = accounts.Count + 1, Username = username, Password = password, Email = email, Guest = guest, Keys = StartKeys };
			accounts.Add(a);
			GiveMissions(a);
			return a;
		}

		void CheckNewLogin(string username, string password, string email)
		{
			if (username.Length < 3 || username.Length > 20 || !username.All(c => char.IsLetterOrDigit(c) || c == '_'))
			{
				throw new Fail("invalid-username");
			}
			if (password.Length == 0)
			{
				throw new Fail("invalid-password");
			}
			if (!email.Contains('@'))
			{
				throw new Fail("invalid-email");
			}
			if (ByName(username) != null)
			{
				throw new Fail("username-taken");
			}
			if (accounts.Any(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)))
			{
				throw new Fail("email-taken");
			}
		}

		JsonObject Create(Req r)
		{
			CheckPrivateKey(r, "user/create", "username", "password", "email");
			CheckNewLogin(r["username"], r["password"], r["email"]);
			return LoginAnswer(NewAccount(r["username"], r["password"], r["email"], false));
		}

		JsonObject CreateGuest(Req r)
		{
			CheckPrivateKey(r, "user/createguest", "password");
			if (r["password"].Length == 0)
			{
				throw new Fail("invalid-password");
			}
			string name = "guest" + (accounts.Count + 1);
			while (ByName(name) != null)
			{
				name += "_";
			}
			return LoginAnswer(NewAccount(name, r["password"], "", true));
		}

		JsonObject Login(Req r)
		{
			CheckPrivateKey(r, "user/login", "username", "password");
			Account a = ByName(r["username"]);
			if (a == null || a.Password != r["password"])
			{
				throw new Fail("invalid-login");
			}
			return LoginAnswer(a);
		}

		// A guest keeps its id, currencies, save and levels under the new name.
		JsonObject Migrate(Req r)
		{
			Account a = Authorize(r, ByName(r["username_old"]));
			if (!a.Guest)
			{
				throw new Fail("not-guest");
			}
			CheckNewLogin(r["username"], r["password"], r["email"]);
			a.Username = r["username"];
			a.Password = r["password"];
			a.Email = r["email"];
			a.Guest = false;
			return LoginAnswer(a);
		}

		JsonObject Recover(Req r)
		{
			CheckPrivateKey(r, "user/recover", "email");
			Account a = accounts.FirstOrDefault(x => !x.Guest && string.Equals(x.Email, r["email"], StringComparison.OrdinalIgnoreCase)) ?? throw new Fail("email-not-found");
			a.RecoverCode = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
			Console.WriteLine("recover code for " + a.Username + ": " + a.RecoverCode);
			return new JsonObject { ["sent"] = true };
		}

		JsonObject Reset(Req r)
		{
			CheckPrivateKey(r, "user/reset", "email");
			Account a = accounts.FirstOrDefault(x => !x.Guest && string.Equals(x.Email, r["email"], StringComparison.OrdinalIgnoreCase)) ?? throw new Fail("email-not-found");
			if (a.RecoverCode == null || a.RecoverCode != r["pin"].Trim())
			{
				throw new Fail("invalid-code");
			}
			if (r["new_password"].Length == 0)
			{
				throw new Fail("invalid-password");
			}
			a.Password = r["new_password"];
			a.RecoverCode = null;
			JsonObject userdata = UserData(a);
			userdata.Remove("savedata");
			return new JsonObject { ["userdata"] = userdata, ["token"] = IssueToken(a), ["maxlevel"] = MaxLevel, ["maxcurrency"] = MaxCurrency };
		}

		JsonObject CloudSave(Req r)
		{
			Account a = AuthorizeId(r);
			a.Save = r["savedata"];
			return new JsonObject
			{
				["saved"] = true,
				["new_missions"] = missions.Any(m => m.UserId == a.Id && (m.New || m.Current >= m.Required)),
				["new_shared"] = levels.Any(l => l.SharedWith.ContainsKey(a.Id) && l.SharedWith[a.Id].New)
			};
		}

		JsonObject CloudLoad(Req r)
		{
			Account a = AuthorizeId(r);
			if (a.Save == null)
			{
				throw new Fail("Cloud data not found");
			}
			return UserData(a);
		}

		JsonObject Exists(string name)
		{
			Account a = ByName(name);
			return new JsonObject { ["exists"] = a != null, ["username"] = a != null ? a.Username : name };
		}
	}
}
