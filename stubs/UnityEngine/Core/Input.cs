// Stand-in for Unity's UnityEngine.Input (not the engine): pointer and keys set by the host; Down/Up last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		// For each button or key: held, and the frame its last press and release show.
		class State
		{
			public bool held;
			public int downFrame = -1;
			public int upFrame = -1;
		}

		static Vector3 mouse;
		static readonly Dictionary<int, State> buttons = new Dictionary<int, State>();
		static readonly Dictionary<KeyCode, State> keys = new Dictionary<KeyCode, State>();

		public static Vector3 mousePosition { get { return mouse; } }
		/// <summary>
		/// Always zero here, where Unity reads the device's accelerometer.
		/// </summary>
		public static Vector3 acceleration { get { return Vector3.zero; } }

		public static void SetMousePosition(Vector3 p)
		{
			mouse = p;
		}

		public static void SetMouseButton(int button, bool down)
		{
			Set(Get(buttons, button), down);
		}

		public static void SetKey(KeyCode key, bool down)
		{
			Set(Get(keys, key), down);
		}

		static State Get<K>(Dictionary<K, State> map, K key)
		{
			State s;
			if (!map.TryGetValue(key, out s))
				map[key] = s = new State();
			return s;
		}

		static void Set(State s, bool down)
		{
			if (s.held == down)
				return;
			s.held = down;
			if (down)
				s.downFrame = Time.frameCount + 1;
			else
				s.upFrame = Time.frameCount + 1;
		}

		public static bool GetMouseButton(int button) { return Get(buttons, button).held; }
		public static bool GetMouseButtonDown(int button) { return Get(buttons, button).downFrame == Time.frameCount; }
		public static bool GetMouseButtonUp(int button) { return Get(buttons, button).upFrame == Time.frameCount; }
		public static bool GetKey(KeyCode key) { return Get(keys, key).held; }
		public static bool GetKeyDown(KeyCode key) { return Get(keys, key).downFrame == Time.frameCount; }

		internal static void Clear()
		{
			mouse = Vector3.zero;
			buttons.Clear();
			keys.Clear();
		}
	}
}
