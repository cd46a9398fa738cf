// The mechanic ids, equal to SaveManager's Block* constants.
public static class VariableManager
{
	public enum MechanicEnum
	{
		/// <summary>
		/// FLOOR and BLANK share the value 0, so a stored 0 cannot tell them apart, and its name
		/// may print as either.
		/// </summary>
		FLOOR = 0,
		BLANK = 0,
		PAINTER = 1,
		DROP = 2,
		WALL = 3,
		BLOCKER_DOWN = 4,
		BLOCKER_UP = 5,
		BLOCKER_UPDOWN = 6,
		SEESAW = 7,
		TARPIT = 8,
		TELEPORTER = 9,
		REBOUND = 10,
		BOOST = 11,
		PAINTGRATE = 12,
		FLIPFLOP = 13,
		PUSHER = 14,
		PATHER = 15,
		PATROL = 16,
		BREAKAWAY = 17,
		LASER = 18
	}
}
