// Stand-in for Unity's UnityEngine.Debug (not the engine): log lines go to Engine.Log (and the console when Engine.Echo).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static void Write(string line)
		{
			Engine.Log.Add(line);
			if (Engine.Echo)
				Console.WriteLine(line);
		}

		public static void Log(object message)
		{
			Write(message == null ? "Null" : message.ToString());
		}

		public static void LogWarning(object message)
		{
			Write("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Write("Error: " + message);
		}

		public static void LogException(Exception exception)
		{
			Write("Exception: " + exception);
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
		{
		}
	}
}
