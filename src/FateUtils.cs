using System;
using System.Globalization;
using UnityEngine;

// Helpers for the Fate animation data.
public static class FateUtils
{
	// Reads "#RRGGBB", "0xRRGGBB" or "RRGGBB", with an optional trailing AA; anything unreadable gives white.
	public static Color HexToColor(string hex)
	{
		if(string.IsNullOrEmpty(hex))
			return Color.white;

		hex = hex.Trim();
		if(hex.StartsWith("#"))
			hex = hex.Substring(1);
		else if(hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
			hex = hex.Substring(2);

		uint value;
		if((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
			return Color.white;

		if(hex.Length == 6)
			value = (value << 8) | 0xFF;

		return new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
	}
}
