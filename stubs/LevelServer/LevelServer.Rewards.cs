// Stand-in for the game's level server (not the real service): missions, daily leak, barriers, rewards, purchases, receipt checks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace LevelServer
{
	public partial class LevelServer
	{
		public int LeakMaxDays = 5;
		// Reward id -> { drops, keys } for user/reward.
		public Dictionary<string, int[]> Rewards = new Dictionary<string, int[]> { ["ad.video"] = new[] { 0, 1 } };

		// A new account gets a copy of each of Mission.Given.
		void GiveMissions(Account a)
		{
			foreach (Mission g in Mission.Given)
			{
				missions.Add(new Mission { Id = (int)++seq, UserId = a.Id, MissionId = g.MissionId, Type = g.Type, Event = g.Event, Required = g.Required, Reward = g.Reward, KeyReward = g.KeyReward });
			}
		}

		// Advances the user's open missions waiting for this event; report collects them as EndManager reads missiondata.
		void Progress(Account a, string progressEvent, int amount, JsonArray report = null)
		{
			if (amount <= 0)
			{
				return;
			}
			foreach (Mission m in missions.Where(m => m.UserId == a.Id && m.Event == progressEvent && m.Current < m.Required))
			{
				int previous = m.Current;
				m.Current = Math.Min(m.Required, m.Current + amount);
				if (report != null)
				{
					report.Add(new JsonObject { ["id"] = m.Id, ["missionid"] = m.MissionId, ["type"] = m.Type, ["previous"] = previous, ["current"] = m.Current, ["required"] = m.Required });
				}
			}
		}

		// The list marks missions new once; later lists send new 0.
		JsonObject Missions(int userId)
		{
			Account a = ById(userId) ?? throw new Fail("user-not-found");
			JsonArray items = new JsonArray();
			foreach (Mission m in missions.Where(m => m.UserId == a.Id))
			{
				items.Add(new JsonObject
				{
					["id"] = m.Id,
					["missionid"] = m.MissionId,
					["type"] = m.Type,
					["current"] = m.Current,
					["required"] = m.Required,
					["reward"] = m.Reward,
					["keyreward"] = m.KeyReward,
					["new"] = m.New ? 1 : 0
				});
				m.New = false;
			}
			return new JsonObject { ["items"] = items };
		}

		Mission FindMission(Account a, Req r)
		{
			int id = r.Int("id");
			return missions.FirstOrDefault(m => m.Id == id && m.UserId == a.Id) ?? throw new Fail("mission-not-found");
		}

		JsonObject MissionReward(Req r)
		{
			Account a = AuthorizeId(r);
			Mission m = FindMission(a, r);
			if (m.Current < m.Required)
			{
				throw new Fail("mission-incomplete");
			}
			missions.Remove(m);
			Earn(a, m.Reward, m.KeyReward);
			return WithUser(a, new JsonObject { ["id"] = m.Id, ["dropreward"] = m.Reward, ["keyreward"] = m.KeyReward });
		}

		JsonObject MissionDelete(Req r)
		{
			Account a = AuthorizeId(r);
			Mission m = FindMission(a, r);
			missions.Remove(m);
			return new JsonObject { ["id"] = m.Id };
		}

		// First call of a (UTC) day: the streak grows if the last one was yesterday (up to LeakMaxDays), else restarts; it pays 2*days-1 keys.
		JsonObject Leak(int userId)
		{
			Account a = ById(userId) ?? throw new Fail("user-not-found");
			DateTime today = Now().Date;
			bool increase = a.LeakDate != today;
			int keys = 0;
			if (increase)
			{
				a.LeakDays = a.LeakDate == today.AddDays(-1) ? Math.Min(LeakMaxDays, a.LeakDays + 1) : 1;
				a.LeakDate = today;
				keys = 2 * a.LeakDays - 1;
				Earn(a, 0, keys);
			}
			return WithUser(a, new JsonObject { ["leakdays"] = a.LeakDays, ["leakincrease"] = increase, ["keyreward"] = keys });
		}

		// Spends the keys once and adds the barrier to the save's "barriers" list.
		JsonObject BarrierUnlock(Req r)
		{
			Account a = AuthorizeId(r);
			string name = r["barriername"];
			int cost = r.Int("cost");
			JsonObject save = SaveNode(a);
			JsonArray barriers = save["barriers"] as JsonArray;
			if (barriers == null)
			{
				barriers = new JsonArray();
				save["barriers"] = barriers;
			}
			if (!barriers.Any(b => b != null && Text(b) == name))
			{
				Spend(a, Math.Max(0, cost));
				barriers.Add(name);
				a.Save = save.ToJsonString(JsonOut);
			}
			return WithUser(a, new JsonObject { ["barriername"] = name, ["cost"] = cost });
		}

		JsonObject Reward(Req r)
		{
			Account a = AuthorizeId(r);
			int[] reward;
			if (!Rewards.TryGetValue(r["reward_id"], out reward))
			{
				throw new Fail("invalid-reward");
			}
			Earn(a, reward[0], reward[1]);
			return WithUser(a, new JsonObject { ["reward_id"] = r["reward_id"], ["dropreward"] = reward[0], ["keyreward"] = reward[1] });
		}

		JsonObject Purchase(Req r)
		{
			Account a = AuthorizeId(r);
			int cost = r.Int("cost");
			if (cost < 0)
			{
				throw new Fail("invalid-request");
			}
			if (a.Drops < cost)
			{
				throw new Fail("Not enough drops");
			}
			a.Drops -= cost;
			a.Purchases.Add(r["type"] + "/" + r["item"]);
			return WithUser(a, new JsonObject { ["type"] = r["type"], ["item"] = r["item"], ["cost"] = cost });
		}

		// No store to ask: every receipt is unpaid.
		JsonObject Validate(Req r)
		{
			CheckJwt(r);
			throw new Fail("purchase-invalid");
		}
	}
}
