// Stands in for UnityEngine.Input, Touch, Gyroscope and KeyCode: input state that the host sets (nothing pressed by default).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Space = 32
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	public class Gyroscope
	{
		public bool enabled { get; set; }
		public Quaternion attitude { get; set; } = Quaternion.identity;
	}

	public static class Input
	{
		// A press is reported by GetMouseButtonDown and GetKeyDown during the first frame
		// (by Time.frameCount) in which the game asks for it.
		class Edge
		{
			public int seenFrame = -1;

			public bool Check()
			{
				if (seenFrame < 0)
					seenFrame = Time.frameCount;
				return seenFrame == Time.frameCount;
			}
		}

		static Input()
		{
			EngineHost.Resetting += () =>
			{
				buttonsHeld.Clear();
				buttonsDown.Clear();
				keysHeld.Clear();
				keysDown.Clear();
				touchList = new Touch[0];
				mousePosition = Vector3.zero;
				acceleration = Vector3.zero;
				gyro.enabled = false;
				gyro.attitude = Quaternion.identity;
			};
		}

		static readonly HashSet<int> buttonsHeld = new HashSet<int>();
		static readonly Dictionary<int, Edge> buttonsDown = new Dictionary<int, Edge>();
		static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
		static readonly Dictionary<KeyCode, Edge> keysDown = new Dictionary<KeyCode, Edge>();
		static Touch[] touchList = new Touch[0];

		public static Vector3 mousePosition { get; set; }
		public static Vector3 acceleration { get; set; }
		public static Gyroscope gyro { get; } = new Gyroscope();
		public static bool multiTouchEnabled { get; set; } = true;

		// Host side: press (true) or release (false) a mouse button.
		public static void SetMouseButton(int button, bool pressed)
		{
			if (pressed && buttonsHeld.Add(button))
				buttonsDown[button] = new Edge();
			else if (!pressed)
				buttonsHeld.Remove(button);
		}

		// Host side: press (true) or release (false) a key.
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed && keysHeld.Add(key))
				keysDown[key] = new Edge();
			else if (!pressed)
				keysHeld.Remove(key);
		}

		// Host side: the touches of the current frame.
		public static void SetTouches(params Touch[] touches)
		{
			touchList = touches ?? new Touch[0];
		}

		public static bool GetMouseButton(int button) { return buttonsHeld.Contains(button); }
		public static bool GetMouseButtonDown(int button) { return buttonsDown.TryGetValue(button, out Edge e) && e.Check(); }
		public static bool GetKeyDown(KeyCode key) { return keysDown.TryGetValue(key, out Edge e) && e.Check(); }

		public static int touchCount { get { return touchList.Length; } }
		public static Touch GetTouch(int index) { return touchList[index]; }
	}
}
