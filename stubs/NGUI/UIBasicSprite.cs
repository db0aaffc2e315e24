// Stand-in for NGUI's UIBasicSprite (sprite draw type and fill of sprites and textures).
public class UIBasicSprite : UIWidget
{
	public enum Type { Simple, Filled }

	public Type type { get; set; }
	public float fillAmount { get; set; } = 1f;
	public bool invert { get; set; }
}
