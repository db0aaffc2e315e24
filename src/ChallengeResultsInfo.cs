/*
 * Holds the UI widgets that make up one row of challenge results.
 */
using UnityEngine;

public class ChallengeResultsInfo : MonoBehaviour
{
	public UILabel challengerName;
	public UILabel score;
	public UILabel rank;
	public UITexture portrait;
	public GameObject medalWin;
	public GameObject medalLose;
}
