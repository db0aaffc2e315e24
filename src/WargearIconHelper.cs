/// <summary>
/// Puts wargear icons and their rarity frames on sprites. An icon the sprite's atlas lacks shows
/// the blank gear background instead.
/// </summary>
public static class WargearIconHelper
{
	public const string DEFAULT_ICON = "icon_gear_bg";
	public const string FRAME_SPRITE_PREFIX = "icon_frame_rarity";

	public static void SetIcon(UISprite sprite, string iconName)
	{
		if (sprite == null)
		{
			return;
		}
		if (sprite.atlas != null && sprite.atlas.GetSprite(iconName) == null)
		{
			iconName = DEFAULT_ICON;
		}
		sprite.spriteName = iconName;
	}

	/// <summary>
	/// rarity counts from 0, as the colour tables do.
	/// </summary>
	public static void SetFrameBorder(UISprite frame, int rarity)
	{
		if (frame != null)
		{
			frame.spriteName = FRAME_SPRITE_PREFIX + rarity;
		}
	}
}
