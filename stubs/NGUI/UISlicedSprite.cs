// Stand-in for NGUI's UISlicedSprite (legacy nine-sliced sprite).
public class UISlicedSprite : UISprite
{
}
