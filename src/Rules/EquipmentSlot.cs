namespace Rules
{
	/// <summary>
	/// A slot a piece of wargear takes (e.g. "weapon", "armour").
	/// </summary>
	public class EquipmentSlot
	{
		public string slot;
	}
}
