using System;

namespace Rules
{
	/// <summary>
	/// Marks a string field that names a rules object, and the type of object it must name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class RuleDefinitionAttribute : Attribute
	{
		public Type TypeFilter { get; set; }
	}
}
