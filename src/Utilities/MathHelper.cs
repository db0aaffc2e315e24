using System;
using UnityEngine;

namespace Utilities
{
	public static class MathHelper
	{
		/// <summary>
		/// The value rounded to at most the given number of decimals: 1.23456 with 2 gives "1.23",
		/// 2.5 gives "2.5".
		/// </summary>
		public static string FormatToDecimalPlace(float value, int decimalPlaces)
		{
			return Math.Round(value, decimalPlaces).ToString("0." + new string('#', decimalPlaces));
		}

		/// <summary>
		/// Where the segment from linePoint to linePoint + lineDirection crosses the plane; false
		/// when it runs parallel to the plane or stops short of it, with the point left null.
		/// </summary>
		public static bool LinePlaneIntersection(out Vector3? intersection, Vector3 linePoint, Vector3 lineDirection, Vector3 planeNormal, Vector3 planePoint)
		{
			intersection = null;
			float denominator = Vector3.Dot(lineDirection, planeNormal);
			if (Mathf.Approximately(denominator, 0f))
			{
				return false;
			}
			float t = Vector3.Dot(planePoint - linePoint, planeNormal) / denominator;
			if (t < 0f || t > 1f)
			{
				return false;
			}
			intersection = linePoint + lineDirection * t;
			return true;
		}
	}
}
