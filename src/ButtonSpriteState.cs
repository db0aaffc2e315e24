/// <summary>
/// The looks a ButtonSpriteController can give its button.
/// </summary>
public enum ButtonSpriteState
{
	DEFAULT,
	ON,
}
