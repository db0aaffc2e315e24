// Stand-in for Unity's Font (a dynamic font placeholder: remembers which characters were requested; no glyphs are rasterised).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public class Font : Object
	{
		readonly HashSet<char> m_Requested = new HashSet<char>();

		public Material material;
		public bool dynamic = true;

		public void RequestCharactersInTexture(string characters) => RequestCharactersInTexture(characters, 0, FontStyle.Normal);
		public void RequestCharactersInTexture(string characters, int size) => RequestCharactersInTexture(characters, size, FontStyle.Normal);
		public void RequestCharactersInTexture(string characters, int size, FontStyle style) => m_Requested.UnionWith(characters);
		public bool HasCharacter(char c) => m_Requested.Contains(c);
	}
}
