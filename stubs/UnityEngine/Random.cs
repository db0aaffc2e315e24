// Stand-in for Unity's Random (seeded pseudo-random numbers, real values).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Rng = new System.Random();
		static int s_Seed;

		public static int seed { get => s_Seed; set { s_Seed = value; s_Rng = new System.Random(value); } }
		public static void InitState(int value) => seed = value;

		/// <summary>Float in [min, max] (inclusive).</summary>
		public static float Range(float min, float max) => min + (max - min) * value;
		/// <summary>Int in [min, max) (exclusive); min when max &lt;= min.</summary>
		public static int Range(int min, int max) => max <= min ? min : s_Rng.Next(min, max);
		public static float RandomRange(float min, float max) => Range(min, max);
		public static int RandomRange(int min, int max) => Range(min, max);

		public static float value => (float)(s_Rng.Next(0, 16777217) / 16777216.0);

		public static Vector3 insideUnitSphere
		{
			get { Vector3 v; do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f); return v; }
		}
		public static Vector2 insideUnitCircle
		{
			get { Vector2 v; do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f); return v; }
		}
		public static Vector3 onUnitSphere
		{
			get { Vector3 v; do v = insideUnitSphere; while (v.sqrMagnitude < 1e-6f); return v.normalized; }
		}
		public static Quaternion rotation => Quaternion.Normalize(new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)));
	}
}
