namespace Rules
{
	/// <summary>
	/// A named Conditional that spawners, markers and missions refer to by name.
	/// </summary>
	public class ConditionList : Conditional
	{
	}
}
