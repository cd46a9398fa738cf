// The Shop dialog prefabs that PersistantUI opens, as the saved scene held them.
using UnityEngine;

public static class ShopDialogs
{
	public static void Build(PersistantUI ui)
	{
	}
}
