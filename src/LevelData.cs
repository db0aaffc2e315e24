using UnityEngine;

/// <summary>
/// One level of an experience curve and the experience it starts at. Each level needs
/// expToLevel plus expToLevel * expLevelModifier per level below it, as characters level in
/// CombatData; the next levels are worked out as they are asked for.
/// </summary>
public class LevelData
{
	public int Level;
	public int Experience;

	private float m_expToLevel;
	private float m_expLevelModifier;
	private LevelData m_nextLevel;

	public LevelData(int level, int experience, float expToLevel, float expLevelModifier)
	{
		Level = level;
		Experience = experience;
		m_expToLevel = expToLevel;
		m_expLevelModifier = expLevelModifier;
	}

	public LevelData NextLevel
	{
		get
		{
			if (m_nextLevel == null)
			{
				int required = Mathf.Max(1, (int)(m_expToLevel + m_expToLevel * m_expLevelModifier * Level));
				m_nextLevel = new LevelData(Level + 1, Experience + required, m_expToLevel, m_expLevelModifier);
			}
			return m_nextLevel;
		}
	}

	/// <summary>
	/// The level, from this one on, that the given total experience reaches.
	/// </summary>
	public LevelData GetLevelFromExperience(int experience)
	{
		LevelData level = this;
		while (experience >= level.NextLevel.Experience)
		{
			level = level.NextLevel;
		}
		return level;
	}
}
