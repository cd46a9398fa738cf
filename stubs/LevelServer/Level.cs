// Stand-in for the game server's uploaded level record (not the real service): data as uploaded plus per-user state.
using System;
using System.Collections.Generic;

namespace LevelServer
{
	public class Level
	{
		public class ShareInfo
		{
			public int From;
			public long Seq;
			public bool New = true;
		}

		public int Id;
		public int UserId;
		// Base64 of SimpleJSON's binary form, stored as given.
		public string File;
		public int Par;
		public Dictionary<string, int> Mechanics = new Dictionary<string, int>();
		public long Date;
		public int Plays;
		public int Record;
		// Per user id: best score, order of liking and of last play, unlocks, flags, shares received.
		public Dictionary<int, int> Scores = new Dictionary<int, int>();
		public Dictionary<int, long> Liked = new Dictionary<int, long>();
		public Dictionary<int, long> Played = new Dictionary<int, long>();
		public HashSet<int> Flagged = new HashSet<int>();
		public HashSet<int> Unlocked = new HashSet<int>();
		public Dictionary<int, ShareInfo> SharedWith = new Dictionary<int, ShareInfo>();
	}
}
