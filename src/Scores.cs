/*
 * Keeps a running score total and the size of the most recent addition. The two display fields are
 * public and are not updated here.
 */
using UnityEngine;

public class Scores : Singleton<Scores>
{
	public int Score{get{return m_score;}}
	public int LastScore{get{return m_lastScore;}}
	
	private int m_score;
	public int comboScoreForDisplay;
	public int comboStreakValueForDisplay;
	
	private int m_lastScore;
	
	
	public void Initialize(){
	}
	
	public void AddScorePoints(int points){
		m_lastScore = points;
		m_score += points;		
	}
	
	public void WriteLeaderboardScore(){
	}
}
