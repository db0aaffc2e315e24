// Stand-in for NGUI's UISprite (a sprite picked by name from an atlas).
public class UISprite : UIBasicSprite
{
	public UIAtlas atlas { get; set; }
	public string spriteName { get; set; }
}
