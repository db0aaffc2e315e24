// Stand-in for NGUI's UILabel (a text widget).
using UnityEngine;

public class UILabel : UIWidget
{
	public string text { get; set; } = "";
	public int fontSize { get; set; } = 16;

	// Printed size in units of the font size: x the widest line, y the number of lines once the
	// text is wrapped to the widget's width (each glyph taken as half the font size wide).
	public Vector2 relativeSize
	{
		get
		{
			float glyph = fontSize * 0.5f;
			int perLine = Mathf.Max(1, Mathf.FloorToInt(width / glyph));
			int lines = 0, widest = 0;
			foreach (string line in (text ?? "").Split('\n'))
			{
				int n = 0;
				foreach (string word in line.Split(' '))
				{
					int len = word.Length + (n > 0 ? 1 : 0);
					if (n > 0 && n + len > perLine) { widest = Mathf.Max(widest, n); ++lines; n = word.Length; }
					else n += len;
				}
				widest = Mathf.Max(widest, n);
				++lines;
			}
			return new Vector2(widest * 0.5f, lines);
		}
	}
}
