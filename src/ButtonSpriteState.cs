public enum ButtonSpriteState
{
}
