namespace Rules
{
	/// <summary>
	/// An amount a status adds to one modifier type while it is on an object: value, plus perLevel
	/// for each level of the status.
	/// </summary>
	public class Modifier
	{
		public ModifierType type;
		public float value;
		public float perLevel;

		public float GetValue(int level)
		{
			return value + perLevel * level;
		}
	}
}
