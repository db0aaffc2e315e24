namespace Rules
{
	/// <summary>
	/// A level piece to place, and the prefab group it was picked from.
	/// </summary>
	public class SceneNodeDescription
	{
		public string prefabName;
		public PrefabGroup prefabGroupPointer;
	}
}
