namespace Rules
{
	/// <summary>
	/// The texture a scene's sky uses.
	/// </summary>
	public class SceneSkybox
	{
		public string texture;
	}
}
