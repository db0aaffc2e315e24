/*
 * Names the layer a prefab group's pieces go on; a scene lays out each layer on its own, and
 * groups default to GAMEPLAY.
 */
namespace Rules
{
	public enum PrefabGroupLayer
	{
		NONE,
		BACKGROUND,
		GAMEPLAY,
		FOREGROUND,
	}
}
