// Colour, transform, text-width, time and request-header helpers.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class CuriousUtilities
{
	public static Color GetRGBColor(float r, float g, float b, float a = 1f)
	{
		return new Color(r / 255f, g / 255f, b / 255f, a);
	}

	public static Color SetAlpha(this Color color, float alpha)
	{
		color.a = alpha;
		return color;
	}

	// "RRGGBBAA", read back by HexToColor to the same 0-255 steps GetRGBColor makes.
	public static string ColorToHex(Color color)
	{
		return ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") + ToByte(color.b).ToString("X2") + ToByte(color.a).ToString("X2");
	}

	// Takes "RRGGBB" or "RRGGBBAA", with or without a leading '#'.
	public static Color HexToColor(string hex)
	{
		hex = hex.TrimStart('#');
		float a = hex.Length >= 8 ? Convert.ToByte(hex.Substring(6, 2), 16) : 255f;
		return GetRGBColor(Convert.ToByte(hex.Substring(0, 2), 16), Convert.ToByte(hex.Substring(2, 2), 16), Convert.ToByte(hex.Substring(4, 2), 16), a / 255f);
	}

	static int ToByte(float channel)
	{
		return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f);
	}

	// round snaps x to a whole unit; row layouts at computed spacings pass false to keep it exact.
	public static void SetLocalPosX(this Transform t, float x, bool round = true)
	{
		Vector3 p = t.localPosition;
		p.x = round ? Mathf.Round(x) : x;
		t.localPosition = p;
	}

	public static void SetLocalPosY(this Transform t, float y)
	{
		Vector3 p = t.localPosition;
		p.y = y;
		t.localPosition = p;
	}

	public static void SetLocalPosZ(this Transform t, float z)
	{
		Vector3 p = t.localPosition;
		p.z = z;
		t.localPosition = p;
	}

	public static void SetPosX(this Transform t, float x)
	{
		Vector3 p = t.position;
		p.x = x;
		t.position = p;
	}

	public static void SetPosY(this Transform t, float y)
	{
		Vector3 p = t.position;
		p.y = y;
		t.position = p;
	}

	public static void SetScaleX(this Transform t, float x)
	{
		Vector3 s = t.localScale;
		s.x = x;
		t.localScale = s;
	}

	public static void SetScaleY(this Transform t, float y)
	{
		Vector3 s = t.localScale;
		s.y = y;
		t.localScale = s;
	}

	public static void SetLocalRotZ(this Transform t, float z)
	{
		Vector3 e = t.localEulerAngles;
		e.z = z;
		t.localEulerAngles = e;
	}

	public static void SetLayerRecursive(GameObject obj, int layer)
	{
		obj.layer = layer;
		foreach (Transform child in obj.transform)
		{
			SetLayerRecursive(child.gameObject, layer);
		}
	}

	// Estimated width in the Text's units: half the font size per character.
	public static float CalculateLengthOfMessage(Text text, string message)
	{
		if (string.IsNullOrEmpty(message))
		{
			return 0f;
		}
		return message.Length * text.fontSize * 0.5f;
	}

	public static int ToUnixTimestamp()
	{
		return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
	}

	public static void AddClientVersion(Dictionary<string, string> headers)
	{
		headers["client-version"] = SaveManager.ClientVersion.ToString();
	}
}
