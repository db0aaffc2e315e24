using UnityEngine;

namespace Rules
{
	/// <summary>
	/// A key bound to the action it presses.
	/// </summary>
	public class InputButton
	{
		public enum InputAction
		{
			HORIZONTAL_RIGHT,
			HORIZONTAL_LEFT,
			BUTTON_FIRE_RANGED,
			BUTTON_FIRE_MELEE,
			BUTTON_USE_RAGE,
			BUTTON_USE_GRENADE,
			BUTTON_USE_HEALTH_PACK,
			BUTTON_JUMP,
			BUTTON_BLOCK,
		}

		public KeyCode binding;
		public InputAction action;
	}
}
