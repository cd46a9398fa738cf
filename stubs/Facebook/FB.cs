// Stand-in for the Facebook SDK's Facebook.Unity.FB (not the SDK): initialises at once and records app activations and logged events for tests to read.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public static class FB
	{
		public class AppEvent
		{
			public string Name;
			public float? ValueToSum;
			public Dictionary<string, object> Parameters;
		}

		public static readonly List<AppEvent> LoggedEvents = new List<AppEvent>();
		public static int ActivateAppCount;

		public static bool IsInitialized { get; private set; }

		public static void Init(InitDelegate onInitComplete)
		{
			IsInitialized = true;
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void ActivateApp()
		{
			ActivateAppCount++;
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			LoggedEvents.Add(new AppEvent { Name = logEvent, ValueToSum = valueToSum, Parameters = parameters });
		}
	}
}
