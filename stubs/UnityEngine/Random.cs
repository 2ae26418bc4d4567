// Stands in for UnityEngine.Random: a seedable xorshift128 generator with Unity's range rules.
namespace UnityEngine
{
	public static class Random
	{
		static uint s0, s1, s2, s3;

		// The same default seed at every start (and EngineHost.Reset).
		static Random()
		{
			InitState(0);
			EngineHost.Resetting += () => InitState(0);
		}

		public static void InitState(int seed)
		{
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1;
			s1 = s2;
			s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		// 0.0 to 1.0, both inclusive.
		public static float value
		{
			get { return (Next() & 0x7FFFFFu) / 8388607f; }
		}

		// min inclusive, max inclusive.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// min inclusive, max exclusive; returns min when max == min.
		public static int Range(int min, int max)
		{
			if (min == max)
				return min;
			if (min < max)
				return min + (int)(Next() % (uint)(max - min));
			return min - (int)(Next() % (uint)(min - max));
		}
	}
}
