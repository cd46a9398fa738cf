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
	}
}
