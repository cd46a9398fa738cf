// English strings from Resources/Localization/en.json, looked up by "section/name" paths.
using UnityEngine;
using SimpleJSON;

public static class CuriousLocalization
{
	static JSONNode strings;

	static JSONNode Strings
	{
		get
		{
			if (strings == null)
			{
				strings = JSON.Parse(Resources.Load<TextAsset>("Localization/en").text);
			}
			return strings;
		}
	}

	// An index of 0 or more picks that entry of the list at key; an unknown key or index gives "".
	public static string GetLocalizedString(string key, int index = -1)
	{
		JSONNode node = Strings;
		foreach (string part in key.Split('/'))
		{
			node = node[part];
			if (node == null)
			{
				return string.Empty;
			}
		}
		if (index >= 0)
		{
			if (index >= node.Count)
			{
				return string.Empty;
			}
			node = node[index];
		}
		return node.Value;
	}

	// The entry at id in the table's list, e.g. an achievement's title and body.
	public static JSONNode GetLocalizedJSONNode(string table, int id)
	{
		return Strings[table][id];
	}

	// The language the strings are in: its code ("en") for file and folder names, else its name.
	public static string GetLanguage(bool code)
	{
		return code ? "en" : "English";
	}
}
