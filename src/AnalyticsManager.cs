/*
 * Logs app activation and events to the Facebook SDK through a lazily created singleton that
 * persists across scenes. Unity calls Load once after the first scene loads, which creates the
 * instance and starts SDK setup. Resuming from pause activates the app again.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

public class AnalyticsManager : MonoBehaviour {
	#region Singleton
	static AnalyticsManager _instance = null;
	public static AnalyticsManager instance {
		get {
			// The first access creates a GameObject that survives scene loads, so later accesses
			// reuse this one component.
			if(_instance == null) {
				GameObject cont = new GameObject("Analytics Manager");
				GameObject.DontDestroyOnLoad(cont);
				_instance = cont.AddComponent<AnalyticsManager>();
			}
			return _instance;
		}
	}
	#endregion
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	static void Load() {
		instance.Setup();
	}
	public void Setup() {
		InitFacebookAnalytics();
	}
	public void OnApplicationPause(bool pauseStatus) {
		// Only when the app resumes (false), so each return from background is logged as an
		// activation.
		if(!pauseStatus) {
			InitFacebookAnalytics();
		}
	}
	public void InitFacebookAnalytics() {
		if(FB.IsInitialized) {
			FB.ActivateApp();
		} else {
			// ActivateApp runs only after Init completes, so it waits in this callback.
			InitDelegate onInitComplete = delegate {
				FB.ActivateApp();
			};
			FB.Init(onInitComplete);
		}
	}
	public void TagEvent( string eventName ) {
		FB.LogAppEvent(eventName);
	}
	public void TagEvent( string eventName, Dictionary<string,object> parms ) {
		FB.LogAppEvent(eventName, null, parms);
	}
	public void TagScreen( string screen ) {
		var quickParams = new Dictionary<string, object>();{
			quickParams.Add("Screen", screen);
		}
		FB.LogAppEvent("Viewed Screen",null,quickParams);
	}
	/// <summary>
	/// Returns the label for the first threshold that value is below. For example, value 5 with
	/// values {3,10} and labels {"low","mid","high"} gives "mid". A value of 10 or more falls
	/// through to "high", the last label.
	/// </summary>
	public string GetBucketString( float value, float[] values, string[] bucketValues ) {
		for(int i = 0; i < values.Length; i++) {
			float max = values[i];
			if(value < max) {
				return bucketValues[i];
			}
		}
		return bucketValues[bucketValues.Length-1];
	}
}
