namespace Rules
{
	/// <summary>
	/// How a character's equipment models are put together: kept as separate child models, or merged
	/// into one skinned mesh with one submesh per source model or per distinct source material.
	/// </summary>
	public enum CombineMeshMode
	{
		COMPOSITE_NONE,
		BY_SOURCE_MATERIALS,
		BY_UNIQUE_SOURCE_MATERIALS
	}
}
