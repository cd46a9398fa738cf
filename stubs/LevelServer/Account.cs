// Stand-in for the game server's user record (not the real service): login, currencies, cloud save, streak.
using System;
using System.Collections.Generic;

namespace LevelServer
{
	public class Account
	{
		public int Id;
		public string Username;
		public string Password;
		public string Email = "";
		public bool Guest;
		public int Drops;
		public int Keys;
		public int XP;
		// The save text exactly as the client sent it; null until the first user/save.
		public string Save;
		public int LeakDays;
		public DateTime? LeakDate;
		public string RecoverCode;
		// "type/item" of each purchase with drops, in order.
		public List<string> Purchases = new List<string>();
	}
}
