// Stand-in for MobileAppTracking's (HasOffers) SDK binding. Plain: accepts the calls.
namespace MatWp8
{
	public static class MATBinding
	{
		public static void Init(string advertiserId, string conversionKey)
		{
		}

		public static void SetUserId(string userId)
		{
		}

		public static void MeasureSession()
		{
		}
	}
}
