// Stand-in for NGUI's UITexture (a widget drawing a whole texture).
using UnityEngine;

public class UITexture : UIBasicSprite
{
	public Texture mainTexture { get; set; }
}
