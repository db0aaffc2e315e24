using UnityEngine;
using System;

/// <summary>
/// My random.
/// </summary>
public class MyRandom
{
	#region Constructors
	public MyRandom()
	{
	}

	/// <summary>
	/// Constructor with a seed
	/// <param name="aSeed">value to use for the seed</param>
	/// </summary>
	public MyRandom(int aSeed)
	{
		m_Value = aSeed;
	}
	#endregion

	#region Privatedata
	private int m_Value;
	#endregion

	/// <summary>
	/// Generates a psuedo random number
	/// <returns> Return a psuedo random number</returns>
	/// </summary>
	private int Next()
	{
		// Linear congruential step. Overflow wraps silently, because unchecked int arithmetic is
		// the default. Without a seed, the first value is 0*134775813+1 = 1.
		m_Value = (m_Value * 134775813) + 1;
		// If m_Value is int.MinValue, Mathf.Abs keeps it negative, so Range can return less than
		// aMin.
		return Mathf.Abs(m_Value);
	}

	#region Publicfunctions
	/// <summary>
	/// Generates a random number.
	/// <param name="aMin">Min value to return</param>
	/// <param name="aMax">Max value to return</param>
	/// <returns> Return a psuedo random number</returns>
	/// </summary>
	public int Range(int aMin, int aMax)
	{
		// The result is in [aMin, aMax), so aMax itself is never returned. When aMin equals aMax
		// this divides by zero.
		return aMin + Next() % (aMax - aMin);
	}
	#endregion
}
