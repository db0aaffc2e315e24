namespace Utilities
{
	public static class TimeHelper
	{
		/// <summary>
		/// Splits a number of seconds into whole days, hours, minutes and seconds; negative times
		/// give zeros.
		/// </summary>
		public static void GetTimeFormat(float totalSeconds, out int days, out int hours, out int mins, out int seconds)
		{
			int remaining = totalSeconds > 0f ? (int)totalSeconds : 0;
			days = remaining / 86400;
			remaining %= 86400;
			hours = remaining / 3600;
			remaining %= 3600;
			mins = remaining / 60;
			seconds = remaining % 60;
		}
	}
}
