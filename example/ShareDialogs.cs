// The Share dialog prefabs that PersistantUI opens, as the saved scene held them.
using UnityEngine;

public static class ShareDialogs
{
	public static void Build(PersistantUI ui)
	{
	}
}
