using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// How the gameplay camera frames the player.
	/// </summary>
	public class CameraPolicy : RuleObject
	{
		public CameraPolicyType policyType;
	}
}
