/*
 * The two framing choices a CameraPolicy can hold.
 */
namespace Rules
{
	public enum CameraPolicyType
	{
		FOLLOW,
		FIXED,
	}
}
