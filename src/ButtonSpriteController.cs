using UnityEngine;

/// <summary>
/// Swaps a button's sprite between its default and "on" looks, e.g. the selected store category.
/// </summary>
public class ButtonSpriteController : MonoBehaviour
{
	public UISprite target;
	public string defaultSpriteName;
	public string onSpriteName;

	public void SetButtonSpriteState(ButtonSpriteState state)
	{
		UISprite sprite = target != null ? target : GetComponentInChildren<UISprite>();
		if (sprite != null)
		{
			sprite.spriteName = state == ButtonSpriteState.ON ? onSpriteName : defaultSpriteName;
		}
	}
}
