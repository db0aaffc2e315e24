// Stand-in for the TextGizmo editor helper (draws text as a scene-view gizmo): editor drawing, nothing to draw here.
public static class TextGizmo
{
	public static void Draw(UnityEngine.Vector3 position, string text)
	{
	}
}
