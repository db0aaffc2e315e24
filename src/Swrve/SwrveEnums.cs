/*
 * Enumerations for message actions, app stores, screen orientations and deduced web request
 * outcomes.
 */
namespace Swrve
{
	public enum SwrveActionType
	{
		Install = 0,
		Dismiss,
		Custom
	}

	public enum SwrveAppStore
	{
		AppleAppStore = 0,
		GooglePlay,
		AmazonAppStore,
		SelectYourAppStore
	}

	public enum SwrveOrientation
	{
		Portrait = 0,
		Landscape,
		Both
	}

	public enum WwwDeducedError
	{
		/// <summary>
		/// Zero is NoError, so an unassigned value of this enum reads as no error.
		/// </summary>
		NoError = 0,
		NetworkError,
		ApplicationErrorHeader,
		ApplicationErrorBody
	}

	public enum WwwExpectedResponse
	{
		BodyExpected = 0,
		NoBodyExpected
	}
}
