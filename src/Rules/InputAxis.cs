namespace Rules
{
	/// <summary>
	/// A joystick or keyboard axis bound to the actions its two directions press.
	/// </summary>
	public class InputAxis
	{
		public string binding;
		public InputButton.InputAction actionPositive;
		public InputButton.InputAction actionNegative;
	}
}
