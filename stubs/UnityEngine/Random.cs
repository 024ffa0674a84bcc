// Stand-in for UnityEngine.Random, backed by System.Random (StandIn.Reset(seed) reseeds it).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random _random = new System.Random();

		internal static void Seed(int seed)
		{
			_random = new System.Random(seed);
		}

		/// <summary>A float in [0, 1].</summary>
		public static float value
		{
			get { return (float)_random.NextDouble(); }
		}

		/// <summary>An int in [min, max), or min when max is not above it.</summary>
		public static int Range(int min, int max)
		{
			return max <= min ? min : _random.Next(min, max);
		}

		/// <summary>A float in [min, max].</summary>
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}
	}
}
