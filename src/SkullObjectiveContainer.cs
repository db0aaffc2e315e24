/*
 * Fills one objective row on the results screen from a rules condition and the level results, and
 * returns whether the objective passed. The condition type picks the matching level statistic, and
 * the goal is scaled by mission level. The value is shown as a percentage of that goal only for a
 * completed level. The pass or fail icon and label colour follow the condition's own Evaluate,
 * which counts only when the level was completed.
 */
using TalviNia;


using UnityEngine;

public class SkullObjectiveContainer : MonoBehaviour
{
	public UISprite objectiveIcon;
	public UILabel objectiveValueLabel;
	public UILabel objectiveGoalLabel;
	public UILabel objectiveDescriptionLabel;
	public SpriteController objectiveResultIcon;
	
	//returns 1 if condition passes, 0 if it fails
	public int DisplayObjectiveResults(Rules.Condition condition, SessionData.LevelResultsData levelResults)
	{
		if(!string.IsNullOrEmpty(condition.value) && objectiveIcon != null)
		{
			objectiveIcon.spriteName = condition.value;
		}
		
		float conditionValue = 0.0f;
		// An unrecognised type leaves the value at 0.
		if(condition.type.Equals("LevelScore"))
		{
			conditionValue += levelResults.levelScore;
		}
		else if(condition.type.Equals("LevelTime"))
		{
			conditionValue += levelResults.levelTime;
		}
		else if(condition.type.Equals("LevelKills"))
		{
			conditionValue += levelResults.levelKills;
		}
		else if(condition.type.Equals("LevelDamageDone"))
		{
			conditionValue += levelResults.levelDamageDone;
		}
		else if(condition.type.Equals("LevelDamageTaken"))
		{
			conditionValue += levelResults.levelDamageTaken;
		}
		else if(condition.type.Equals("LevelMeleeDamage"))
		{
			conditionValue += levelResults.levelMeleeDamage;
		}
		else if(condition.type.Equals("LevelRangeDamage"))
		{
			conditionValue += levelResults.levelRangeDamage;
		}
		
		float levelScale = 0.0f;
		// A missing or unparseable LevelScale leaves the scale at 0, so the goal stays unscaled.
		float.TryParse(condition.datas.GetMaybe("LevelScale"), out levelScale);
		
		float conditionGoalValue = condition.comparisonValue;
		// Example: goal 1000, LevelScale 0.1 and mission level 3 give 1000 + 1000 × 0.1 × 3 =
		// 1300.
		conditionGoalValue += conditionGoalValue * levelScale * GameManager.Instance.SessionData.levelResultsData.missionLevel;
		
		if(levelResults.isLevelCompleted)
		{
			// The ratio is kept in truncated tenths of a percent: 650 of 1300 gives 500, shown as
			// 50%.
			int percent = (int)((conditionValue/ conditionGoalValue) * 1000);
			objectiveValueLabel.text = (percent * 0.1).ToString() + "%";
			objectiveGoalLabel.text = " of " + conditionGoalValue.ToString();
		}
		else
		{
			objectiveValueLabel.text = string.Empty;
			objectiveGoalLabel.text = string.Empty;
		}
		
		objectiveDescriptionLabel.text = TalviNia.LocManager.Instance.GetLocString(condition.locName.id);

		// A pass needs both a completed level and a true Evaluate; the shown percentage does not
		// decide it.
		if(levelResults.isLevelCompleted && condition.Evaluate("SkullObjectiveContainer.DisplayObjectiveResults", GameManager.Instance.SessionData.currentMission, GameManager.Instance.SessionData.currentMission))
		{
			objectiveResultIcon.SetSprite("PASS");
			objectiveValueLabel.color = Color.black;
			return 1;
		}
		else
		{
			objectiveResultIcon.SetSprite("FAIL");
			objectiveValueLabel.color = new Color(0.45f, 0.0f, 0.0f);
			return 0;
		}
	}
}
