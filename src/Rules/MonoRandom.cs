namespace System
{
	/// <summary>
	/// Seeded subtractive random generator (Knuth's method, as Mono's System.Random uses), so that a
	/// seed gives the same sequence on every platform. Loot draws, scenes and spawners use it.
	/// </summary>
	public class MonoRandom
	{
		const int MBIG = int.MaxValue;
		const int MSEED = 161803398;

		int m_inext;
		int m_inextp;
		int[] m_seedArray = new int[56];

		public MonoRandom() : this(Environment.TickCount)
		{
		}

		public MonoRandom(int seed)
		{
			int subtraction = (seed == int.MinValue) ? int.MaxValue : Math.Abs(seed);
			int mj = MSEED - subtraction;
			m_seedArray[55] = mj;
			int mk = 1;
			for (int i = 1; i < 55; i++)
			{
				int ii = (21 * i) % 55;
				m_seedArray[ii] = mk;
				mk = mj - mk;
				if (mk < 0)
					mk += MBIG;
				mj = m_seedArray[ii];
			}
			for (int k = 1; k < 5; k++)
			{
				for (int i = 1; i < 56; i++)
				{
					m_seedArray[i] -= m_seedArray[1 + (i + 30) % 55];
					if (m_seedArray[i] < 0)
						m_seedArray[i] += MBIG;
				}
			}
			m_inext = 0;
			m_inextp = 31;
		}

		public int Next()
		{
			if (++m_inext >= 56)
				m_inext = 1;
			if (++m_inextp >= 56)
				m_inextp = 1;
			int result = m_seedArray[m_inext] - m_seedArray[m_inextp];
			if (result == MBIG)
				result--;
			if (result < 0)
				result += MBIG;
			m_seedArray[m_inext] = result;
			return result;
		}

		public double NextDouble()
		{
			return Next() * (1.0 / MBIG);
		}

		/// <summary>
		/// An int in [minValue, maxValue); minValue when the range is empty.
		/// </summary>
		public int Next(int minValue, int maxValue)
		{
			if (maxValue <= minValue)
				return minValue;
			return minValue + (int)(NextDouble() * ((long)maxValue - minValue));
		}

		/// <summary>
		/// A float in [min, max].
		/// </summary>
		public float Range(float min, float max)
		{
			return min + (float)NextDouble() * (max - min);
		}
	}
}
