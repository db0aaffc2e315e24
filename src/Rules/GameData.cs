using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// The root of a rules data file: every object written at its top level.
	/// </summary>
	public class GameData
	{
		public List<RuleObject> objects = new List<RuleObject>();
	}
}
