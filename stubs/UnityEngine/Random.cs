// Stand-in for Unity's Random (seeded pseudo-random numbers, real values).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Rng = new System.Random();

		/// <summary>Float in [min, max] (inclusive).</summary>
		public static float Range(float min, float max) => min + (max - min) * value;
		/// <summary>Int in [min, max) (exclusive); min when max &lt;= min.</summary>
		public static int Range(int min, int max) => max <= min ? min : s_Rng.Next(min, max);
		public static float RandomRange(float min, float max) => Range(min, max);

		public static float value => (float)(s_Rng.Next(0, 16777217) / 16777216.0);
	}
}
