namespace Rules.Objects
{
	/// <summary>
	/// Base of every object read from the rules data: found by name and by id in the RulesManager.
	/// An object written in the data as a reference (ref="name") stands in for the named one until
	/// loading resolves it.
	/// </summary>
	public class RuleObject
	{
		public string name;
		public int id;
		public Tags tags = new Tags();

		internal string refName;

		public override string ToString()
		{
			return GetType().Name + " " + name;
		}
	}
}
