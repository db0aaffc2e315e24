using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// The campaign map: its mission nodes.
	/// </summary>
	public class Campaign : RuleObject
	{
		public List<Node> nodeList = new List<Node>();
	}
}
