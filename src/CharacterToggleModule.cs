using UnityEngine;

/// <summary>
/// A button that switches the inventory to another character; it can only be used while that
/// character is available.
/// </summary>
public class CharacterToggleModule : ModuleContext
{
	public void SetCharacterToggleAvailable(bool available)
	{
		UIButton button = GetComponent<UIButton>();
		if (button != null)
		{
			button.isEnabled = available;
		}
		GameObject locked = GetElement("locked_sprite", true);
		if (locked != null)
		{
			locked.SetActive(!available);
		}
	}
}
