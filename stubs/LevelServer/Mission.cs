// Stand-in for the game server's per-user mission record (not the real service).
namespace LevelServer
{
	public class Mission
	{
		public int Id;
		public int UserId;
		// Text id shown by the client ("<type>-missions" string table, index missionid).
		public int MissionId;
		public string Type;
		// What advances it: score, par, record, story, upload, like, share.
		public string Event = "score";
		public int Current;
		public int Required = 1;
		public int Reward;
		public int KeyReward;
		public bool New = true;

		// Every new account's missions: those of the string table whose event the stand-in counts.
		// Left out: make 0 and 3 (drafts stay on the device), make 4 (likes received), share 1 (shares count friends, not levels), share 2-4 (friends).
		public static readonly Mission[] Given =
		{
			new Mission { Type = "play", MissionId = 0, Event = "score", Required = 1, Reward = 10 },
			new Mission { Type = "play", MissionId = 1, Event = "score", Required = 5, Reward = 25 },
			new Mission { Type = "play", MissionId = 2, Event = "score", Required = 10, Reward = 50, KeyReward = 1 },
			new Mission { Type = "play", MissionId = 3, Event = "par", Required = 1, Reward = 20 },
			new Mission { Type = "play", MissionId = 4, Event = "like", Required = 1, Reward = 10 },
			new Mission { Type = "make", MissionId = 1, Event = "upload", Required = 1, Reward = 50, KeyReward = 2 },
			new Mission { Type = "make", MissionId = 2, Event = "upload", Required = 3, Reward = 100, KeyReward = 3 },
			new Mission { Type = "share", MissionId = 0, Event = "share", Required = 1, Reward = 20, KeyReward = 1 }
		};
	}
}
