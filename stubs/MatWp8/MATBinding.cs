// Stand-in for MobileAppTracking's (HasOffers) SDK binding. Plain: accepts the calls and records them.
namespace MatWp8
{
	public static class MATBinding
	{
		public static string AdvertiserId { get; private set; }
		public static string ConversionKey { get; private set; }
		public static string UserId { get; private set; }
		public static int SessionsMeasured { get; private set; }

		public static void Init(string advertiserId, string conversionKey)
		{
			AdvertiserId = advertiserId;
			ConversionKey = conversionKey;
		}

		public static void SetUserId(string userId)
		{
			UserId = userId;
		}

		public static void MeasureSession()
		{
			SessionsMeasured++;
		}
	}
}
