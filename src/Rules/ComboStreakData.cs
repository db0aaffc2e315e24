namespace Rules
{
	/// <summary>
	/// A combo streak step: reached at maxRange kills, its bonuses, text and popup size.
	/// </summary>
	public class ComboStreakData
	{
		public int maxRange;
		public float damageBonus;
		public float speedBonus;
		public float scoreBonus;
		public float popupScale = 1f;
		public string locID;
	}
}
