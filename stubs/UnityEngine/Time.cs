// Stand-in for UnityEngine.Time: a simulated clock advanced by EngineHost.Step() in fixed steps, so runs repeat.
namespace UnityEngine
{
	public static class Time
	{
		internal const float Step = 1f / 30f;

		internal static int s_frameCount;
		internal static double s_time;
		internal static double s_unscaledTime;
		static float s_timeScale = 1f;

		internal static void Reset()
		{
			s_frameCount = 0;
			s_time = 0;
			s_unscaledTime = 0;
			s_timeScale = 1f;
		}

		internal static void Advance()
		{
			s_frameCount++;
			s_time += Step * s_timeScale;
			s_unscaledTime += Step;
		}

		public static float deltaTime
		{
			get { return Step * s_timeScale; }
		}

		public static float time
		{
			get { return (float)s_time; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)s_unscaledTime; }
		}

		public static int frameCount
		{
			get { return s_frameCount; }
		}

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value; }
		}
	}
}
