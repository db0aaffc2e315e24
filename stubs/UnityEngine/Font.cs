// Stand-in for Unity's Font (a dynamic font placeholder: no glyphs are rasterised).
namespace UnityEngine
{
	public enum FontStyle { Normal }

	public class Font : Object
	{
		public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
	}
}
