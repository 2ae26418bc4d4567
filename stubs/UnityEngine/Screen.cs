// Stands in for UnityEngine.Screen and SleepTimeout: a portrait phone screen whose size SetResolution changes.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; private set; }
		public static int height { get; private set; }
		public static float dpi { get; set; }
		public static bool fullScreen { get; set; }
		public static int sleepTimeout { get; set; }

		static Screen()
		{
			Reset();
			EngineHost.Resetting += Reset;
		}

		static void Reset()
		{
			SetResolution(640, 1136, true);
			dpi = 326f;
			sleepTimeout = SleepTimeout.SystemSetting;
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
}
