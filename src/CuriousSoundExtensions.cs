/*
 * Path-list lookups, null-tolerant ID setters and coroutine waits for voice-over events on
 * CuriousSound. The setters are extension methods, so a null type still reaches the method, which
 * only logs instead of assigning. Each wait subscribes to its event on construction and
 * unsubscribes on the first event it receives.
 */
using System.Collections.Generic;
using UnityEngine;

public static class CuriousSoundExtensions {
	#region Check Extensions
	/// <summary>
	/// Compares value with each path's folder part, the text before the last slash:
	/// "Audio/VO/hi.wav" gives "Audio/VO"; a path with no slash throws.
	/// </summary>
	public static bool CheckSetExists(this List<string> valueList, string value) {
		foreach (string s in valueList) {
			string tempValue = s.Substring(0, s.LastIndexOf("/"));
			if (tempValue == value) {
				return true;
			}
		}
		return false;
	}

	public static string CheckFileExists(this List<string> valueList, string value) {
		foreach(string s in valueList) {
			string fileWithExtension = s.Substring(s.LastIndexOf("/") +1);
			// Takes the text between the last slash and the last dot, so for "Audio/hi.wav" it
			// compares "hi" and returns "hi.wav"; the first match wins, and null means no match.
			string tempValue = s.Substring(s.LastIndexOf("/") + 1, s.LastIndexOf(".")-1-s.LastIndexOf("/"));
			if(tempValue == value) {
				return fileWithExtension;
			}
		}
		return null;
	}
	#endregion //Check Extensions

	#region IDVOSet
	public static void SetID(this CuriousSoundSFXType type, string value) {
		if (type == null) {
			Log("Sound Not Loaded. Could Not SetID: " + value);
			return;
		} else {
			type.curiousSound.CurrentSFXID = value;
		}
	}

	public static void SetID(this CuriousSoundVOType type, string value) {
		if (type == null) {
			Log("Sound Not Loaded. Could Not SetID: " + value);
			return;
		} else {
			type.curiousSound.CurrentVOID = value;
		}
	}
	#endregion //IDVOSet

	#region Log
	private static void Log(string value) {
		Debug.Log("<color=orange>" + value + "</color>");
	}
	#endregion //Log
}

public class WaitForCuriousSoundVOComplete : CustomYieldInstruction {
	private CuriousSound sound;
	private bool isComplete;

	public WaitForCuriousSoundVOComplete(CuriousSound curiousSound) {
		sound = curiousSound;
		sound.OnVOComplete += HandleComplete;
		isComplete = false;
	}

	public override bool keepWaiting {
		get {
			return !isComplete;
		}
	}

	/// <summary>
	/// Any VO completion ends the wait whatever its id, and removing the handler stops the sound's
	/// event from holding this instance.
	/// </summary>
	private void HandleComplete(string id) {
		sound.OnVOComplete -= HandleComplete;
		isComplete = true;
	}
}

public class WaitForCuriousSoundVOChainComplete : CustomYieldInstruction {
	private CuriousSound sound;
	private bool isComplete;

	public WaitForCuriousSoundVOChainComplete(CuriousSound curiousSound) {
		sound = curiousSound;
		sound.OnVOChainComplete += HandleComplete;
		isComplete = false;
	}

	public override bool keepWaiting {
		get {
			return !isComplete;
		}
	}

	private void HandleComplete(string id) {
		sound.OnVOChainComplete -= HandleComplete;
		isComplete = true;
	}
}
