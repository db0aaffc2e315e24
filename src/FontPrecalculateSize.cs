using UnityEngine;

using System.Collections.Generic;
 
// This script ensures all the necessary fonts are cached to the font texture and no recalculation is done while the game is running

public class FontPrecalculateSize : MonoBehaviour {
		// this is the complete list of fonts for setup; the reason it's not just searching the Resources folder is to allow for a variety
		// of fonts to be loaded into Resources but only a subset being used in labels
	public List<UIFont> m_fontList = new List<UIFont> ();
	public string m_initialText = "abcdefghijklmnopqrstuvwxyz ABCDEFGHIJKLMNOPQRSTUVWXYZ,.1234567890-=!@#$%^&*()_+;:'\\/?<>\"";
	
	// Use this for initialization
	void Start () {
		foreach (UIFont fontLoop in m_fontList) {
			if (fontLoop != null) {
				Font dynamicFont = fontLoop.dynamicFont;
				if (dynamicFont != null) {
					// Requesting the glyphs up front at the font's size and style fills the
					// dynamic font texture, so labels avoid rebuilding it during play.
					dynamicFont.RequestCharactersInTexture (m_initialText, fontLoop.size, fontLoop.dynamicFontStyle);
				}
			}
		}
	}
}
