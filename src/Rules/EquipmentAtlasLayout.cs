namespace Rules
{
	/// <summary>
	/// Where a slot's textures go in a character's combined texture atlas.
	/// </summary>
	public class EquipmentAtlasLayout
	{
		public string equipmentSlot;
		public int x;
		public int y;
		public int width;
		public int height;
	}
}
