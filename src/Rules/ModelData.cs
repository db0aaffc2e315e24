namespace Rules
{
	/// <summary>
	/// A model and texture that wargear puts on its wearer when the conditions pass.
	/// </summary>
	public class ModelData
	{
		public string model;
		public string texture;
		public Conditional conditions;
	}
}
