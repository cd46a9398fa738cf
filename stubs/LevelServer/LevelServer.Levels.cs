// Stand-in for the game's level server (not the real service): uploaded levels, lists, search, unlocks, ratings, shares and scores.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LevelServer
{
	public partial class LevelServer
	{
		// EditorWinManager looks for this exact text.
		const string Duplicate = "You already made that level, pal.";

		public int UnlockCost = 1;
		public int RandomCost = 1;
		public int ClearDrops = 10;
		public int ParDrops = 10;
		public int ImproveDrops = 5;
		public int RecordKeys = 1;
		public int StoryDrops = 10;

		bool IsUnlocked(Level l, int userId)
		{
			return l.UserId == userId || l.Unlocked.Contains(userId) || l.SharedWith.ContainsKey(userId);
		}

		// One level as the cards read it; score, liked, flagged and unlocked are for the asking user.
		JsonObject LevelJson(Level l, int userId)
		{
			Account creator = ById(l.UserId);
			int best;
			l.Scores.TryGetValue(userId, out best);
			return new JsonObject
			{
				["id"] = l.Id,
				["userid"] = l.UserId,
				["username"] = creator != null ? creator.Username : "",
				["file"] = l.File,
				["date"] = l.Date,
				["par"] = l.Par,
				["score"] = best,
				["record"] = l.Record,
				["plays"] = l.Plays,
				["likes"] = l.Liked.Count,
				["liked"] = l.Liked.ContainsKey(userId) ? 1 : 0,
				["flagged"] = l.Flagged.Contains(userId) ? 1 : 0,
				["unlocked"] = IsUnlocked(l, userId) ? 1 : 0
			};
		}

		Level FindLevel(Req r)
		{
			int id = r.Int("levelid");
			return levels.FirstOrDefault(l => l.Id == id) ?? throw new Fail("level-not-found");
		}

		void Spend(Account a, int keys)
		{
			if (a.Keys < keys)
			{
				throw new Fail("Not enough keys");
			}
			a.Keys -= keys;
		}

		JsonObject Upload(Req r)
		{
			Account a = AuthorizeId(r);
			string file = r["file"];
			if (file.Length == 0)
			{
				throw new Fail("invalid-level");
			}
			if (levels.Any(l => l.File == file))
			{
				throw new Fail(Duplicate);
			}
			Level level = new Level { Id = levels.Count + 1, UserId = a.Id, File = file, Par = r.Int("par") };
			level.Record = level.Par;
			level.Date = new DateTimeOffset(DateTime.SpecifyKind(Now(), DateTimeKind.Utc)).ToUnixTimeSeconds();
			try
			{
				JsonObject mechanics = JsonNode.Parse(r["mechanics"]) as JsonObject;
				foreach (KeyValuePair<string, JsonNode> pair in mechanics ?? new JsonObject())
				{
					level.Mechanics[pair.Key] = Num(pair.Value, 0);
				}
			}
			catch (Exception e) when (e is JsonException || e is FormatException)
			{
			}
			levels.Add(level);
			Progress(a, "upload", 1);
			return LevelJson(level, a.Id);
		}

		JsonObject Unlock(Req r)
		{
			Account a = AuthorizeId(r);
			Level l = FindLevel(r);
			if (!IsUnlocked(l, a.Id))
			{
				Spend(a, UnlockCost);
				l.Unlocked.Add(a.Id);
			}
			return WithUser(a, new JsonObject { ["id"] = l.Id, ["unlocked"] = 1 });
		}

		// Any level but the user's own and the one just played; it costs keys and unlocks it.
		JsonObject RandomLevel(Req r)
		{
			Account a = AuthorizeId(r);
			int current = r.Int("levelid");
			List<Level> pool = levels.Where(l => l.UserId != a.Id && l.Id != current).ToList();
			if (pool.Count == 0)
			{
				throw new Fail("no-levels");
			}
			Spend(a, RandomCost);
			Level pick = pool[random.Next(pool.Count)];
			pick.Unlocked.Add(a.Id);
			return WithUser(a, new JsonObject { ["data"] = LevelJson(pick, a.Id) });
		}

		// "liked"/"flagged" (level/rate) toggle; "like"/"flag" set.
		JsonObject Rate(Req r, string type)
		{
			Account a = AuthorizeId(r);
			Level l = FindLevel(r);
			bool liked = l.Liked.ContainsKey(a.Id);
			switch (type)
			{
				case "liked":
				case "like":
					if (liked && type == "liked")
					{
						l.Liked.Remove(a.Id);
					}
					else if (!liked)
					{
						l.Liked[a.Id] = ++seq;
						Progress(a, "like", 1);
					}
					break;
				case "flagged":
				case "flag":
					if (l.Flagged.Contains(a.Id) && type == "flagged")
					{
						l.Flagged.Remove(a.Id);
					}
					else
					{
						l.Flagged.Add(a.Id);
					}
					break;
				default:
					throw new Fail("invalid-request");
			}
			return new JsonObject { ["id"] = l.Id, ["liked"] = l.Liked.ContainsKey(a.Id) ? 1 : 0, ["flagged"] = l.Flagged.Contains(a.Id) ? 1 : 0, ["likes"] = l.Liked.Count };
		}

		JsonObject Share(Req r)
		{
			Account a = AuthorizeId(r);
			Level l = FindLevel(r);
			JsonArray sent = new JsonArray();
			JsonArray failed = new JsonArray();
			foreach (string name in r.Form.GetValues("users[]") ?? new string[0])
			{
				Account to = ByName(name);
				if (to == null || to.Id == a.Id)
				{
					failed.Add(new JsonObject { ["username"] = name });
					continue;
				}
				l.SharedWith[to.Id] = new Level.ShareInfo { From = a.Id, Seq = ++seq };
				sent.Add(new JsonObject { ["username"] = to.Username });
			}
			Progress(a, "share", sent.Count);
			return new JsonObject { ["id"] = l.Id, ["users_success"] = sent, ["users_failed"] = failed };
		}

		// Rewards: first clear ClearDrops (+ParDrops at or under par), a better own score ImproveDrops, a new record RecordKeys.
		JsonObject Score(Req r)
		{
			Account a = AuthorizeId(r);
			Level l = FindLevel(r);
			int score = r.Int("score");
			if (score <= 0)
			{
				throw new Fail("invalid-score");
			}
			int best;
			bool first = !l.Scores.TryGetValue(a.Id, out best);
			int drops = first ? ClearDrops + (score <= l.Par ? ParDrops : 0) : (score < best ? ImproveDrops : 0);
			bool setRecord = score < l.Record;
			int keys = setRecord ? RecordKeys : 0;
			if (setRecord)
			{
				l.Record = score;
			}
			l.Scores[a.Id] = first ? score : Math.Min(best, score);
			l.Plays++;
			l.Played[a.Id] = ++seq;
			Earn(a, drops, keys);
			JsonArray missionData = new JsonArray();
			Progress(a, "score", 1, missionData);
			if (score <= l.Par)
			{
				Progress(a, "par", 1, missionData);
			}
			if (setRecord)
			{
				Progress(a, "record", 1, missionData);
			}
			return WithUser(a, new JsonObject
			{
				["id"] = l.Id,
				["setrecord"] = setRecord,
				["record"] = l.Record,
				["score"] = l.Scores[a.Id],
				["dropreward"] = drops,
				["keyreward"] = keys,
				["missiondata"] = missionData
			});
		}

		// A story level: the first completion pays StoryDrops; it is written into the save's completedstorylevels.
		JsonObject ScoreLocal(Req r)
		{
			Account a = AuthorizeId(r);
			string name = r["levelname"];
			int score = r.Int("score");
			if (name.Length == 0)
			{
				throw new Fail("invalid-request");
			}
			JsonObject save = SaveNode(a);
			JsonObject done = save["completedstorylevels"] as JsonObject;
			if (done == null)
			{
				done = new JsonObject();
				save["completedstorylevels"] = done;
			}
			bool first = done[name] == null;
			if (first || (score > 0 && score < Num(done[name]["score"], int.MaxValue)))
			{
				done[name] = new JsonObject { ["score"] = score };
			}
			a.Save = save.ToJsonString(JsonOut);
			int drops = first ? StoryDrops : 0;
			Earn(a, drops, 0);
			JsonArray missionData = new JsonArray();
			Progress(a, "story", 1, missionData);
			return WithUser(a, new JsonObject
			{
				["levelname"] = name,
				["worldnumber"] = r.Int("worldnumber"),
				["dropreward"] = drops,
				["keyreward"] = 0,
				["missiondata"] = missionData
			});
		}

		// The client sends an offset (levels already shown) and a count, not a page number.
		JsonObject LevelList(string kind, int userId, int offset, int count, NameValueCollection query)
		{
			IEnumerable<Level> list;
			switch (kind)
			{
				case "latest":
					list = levels.OrderByDescending(l => l.Id);
					break;
				case "featured":
					list = levels.OrderByDescending(l => l.Liked.Count).ThenByDescending(l => l.Plays).ThenByDescending(l => l.Id);
					break;
				case "recent":
					list = levels.Where(l => l.Played.ContainsKey(userId)).OrderByDescending(l => l.Played[userId]);
					break;
				case "user":
					list = levels.Where(l => l.UserId == userId).OrderByDescending(l => l.Id);
					break;
				case "liked":
					list = levels.Where(l => l.Liked.ContainsKey(userId)).OrderByDescending(l => l.Liked[userId]);
					break;
				case "share":
					list = levels.Where(l => l.SharedWith.ContainsKey(userId)).OrderByDescending(l => l.SharedWith[userId].Seq);
					break;
				case "search":
					list = Search(query);
					break;
				default:
					throw new Fail("not-found");
			}
			JsonArray items = new JsonArray();
			foreach (Level l in list.Skip(Math.Max(0, offset)).Take(Math.Max(0, count)).ToList())
			{
				JsonObject item = LevelJson(l, userId);
				if (kind == "share")
				{
					Level.ShareInfo info = l.SharedWith[userId];
					Account from = ById(info.From);
					item["fromusername"] = from != null ? from.Username : "";
					item["new"] = info.New;
					info.New = false;
				}
				items.Add(item);
			}
			return new JsonObject { ["items"] = items };
		}

		// Query: username (part of the maker's name), parMin/parMax, mechanic_<name>=1, popular=1 or new=1 for the order.
		IEnumerable<Level> Search(NameValueCollection query)
		{
			string name = query["username"];
			int parMin;
			int parMax;
			if (!int.TryParse(query["parMin"], out parMin))
			{
				parMin = int.MinValue;
			}
			if (!int.TryParse(query["parMax"], out parMax))
			{
				parMax = int.MaxValue;
			}
			string[] wanted = query.AllKeys.Where(k => k != null && k.StartsWith("mechanic_") && query[k] == "1").ToArray();
			IEnumerable<Level> found = levels.Where(l =>
			{
				Account creator = ById(l.UserId);
				int used;
				return (string.IsNullOrEmpty(name) || (creator != null && creator.Username.Contains(name, StringComparison.OrdinalIgnoreCase)))
					&& l.Par >= parMin && l.Par <= parMax
					&& wanted.All(m => l.Mechanics.TryGetValue(m, out used) && used != 0);
			});
			if (query["popular"] == "1")
			{
				return found.OrderByDescending(l => l.Liked.Count).ThenByDescending(l => l.Plays).ThenByDescending(l => l.Id);
			}
			return found.OrderByDescending(l => l.Id);
		}
	}
}
