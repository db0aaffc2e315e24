using UnityEngine;

namespace Utilities
{
	public static class PlatformHelpers
	{
		/// <summary>
		/// Screens with a diagonal of at least this many inches count as tablets.
		/// </summary>
		public const float TABLET_DIAGONAL_INCHES = 6.5f;

		/// <summary>
		/// True in the paid build, which is compiled with PREMIUM defined.
		/// </summary>
		public static bool IsPremiumCarnage()
		{
#if PREMIUM
			return true;
#else
			return false;
#endif
		}

		/// <summary>
		/// False when the screen reports no dpi.
		/// </summary>
		public static bool IsTabletScreenDevice()
		{
			if (Screen.dpi <= 0f)
			{
				return false;
			}
			float widthInches = Screen.width / Screen.dpi;
			float heightInches = Screen.height / Screen.dpi;
			return Mathf.Sqrt(widthInches * widthInches + heightInches * heightInches) >= TABLET_DIAGONAL_INCHES;
		}
	}
}
