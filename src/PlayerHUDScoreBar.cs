/*
 * Fills a challenge score bar in four equal quarters, one per star band, while a label shows the
 * player's kill plus combo score. Without a current challenge the object deactivates itself in
 * Start.
 */
using UnityEngine;
using Rules;

public class PlayerHUDScoreBar : MonoBehaviour
{
	public UISprite scoreBar;
	public UILabel scoreBarLabel;

	private GameplayStatTracker gst;
	private float star1Threshold;
	private float star2Threshold;
	private float star3Threshold;
	private float maxScore = 1;

	// Use this for initialization
	void Start()
	{
		if (Singleton<GameManager>.Instance.SessionData.currentChallenge == null)
		{
			gameObject.SetActive(false);
		}
		else
		{
			scoreBar.fillAmount = 0;
			scoreBarLabel.text = (0).ToString();

			gst = LevelManager.Instance.MainPlayer.GetComponent<GameplayStatTracker>();
			// Thresholds are read as percentages of the best possible mission score; a value that
			// fails to parse becomes 0.
			float.TryParse(Singleton<GameManager>.Instance.SessionData.currentChallenge.data.Get("OneStarThreshold"), out star1Threshold);
			float.TryParse(Singleton<GameManager>.Instance.SessionData.currentChallenge.data.Get("TwoStarThreshold"), out star2Threshold);
			float.TryParse(Singleton<GameManager>.Instance.SessionData.currentChallenge.data.Get("ThreeStarThreshold"), out star3Threshold);

			//Convert threshold values into values based on the max score
			float maxScore = Singleton<GameManager>.Instance.SessionData.BestPossibleMissionScore();

			float star1Value = star1Threshold * maxScore * .01f;
			// Each threshold is rounded to a multiple of 5: 40% of 1230 is 492, which becomes 490.
			star1Threshold = Mathf.Round(star1Value / 5) * 5;
			float star2Value = star2Threshold * maxScore * .01f;
			star2Threshold = Mathf.Round(star2Value / 5) * 5;
			float star3Value = star3Threshold * maxScore * .01f;
			star3Threshold = Mathf.Round(star3Value / 5) * 5;

			this.maxScore = Singleton<GameManager>.Instance.SessionData.BestPossibleMissionScore();
		}
	}

	// Update is called once per frame
	void Update()
	{
		float score = gst.KillScore + gst.ComboScore;

		scoreBarLabel.text = ((int)score).ToString();

		float scorePercent = 0;

		if (score > 0)
		{
			// Each band maps linearly onto its quarter: with thresholds 490, 800 and 1000 and
			// maxScore 1230, a score of 645 is halfway through the second band and fills 0.375.
			if (score <= star1Threshold)
			{
				float value = score / star1Threshold;
				scorePercent = value * .25f;
			}
			else if (score <= star2Threshold)
			{
				float scoreDifference = score - star1Threshold;
				float minMaxDiff = star2Threshold - star1Threshold;
				scorePercent = .25f + ((scoreDifference / minMaxDiff) * .25f);
			}
			else if (score <= star3Threshold)
			{
				float scoreDifference = score - star2Threshold;
				float minMaxDiff = star3Threshold - star2Threshold;
				scorePercent = .50f + ((scoreDifference / minMaxDiff) * .25f);
			}
			else
			{
				float scoreDifference = score - star3Threshold;
				float minMaxDiff = maxScore - star3Threshold;
				scorePercent = .75f + ((scoreDifference / minMaxDiff) * .25f);
			}
		}

		if (scorePercent > 1)
		{
			scorePercent = 1;
		}
		scoreBar.fillAmount = scorePercent;

		// This replaces the integer text set above, so the label ends up with the float's default
		// formatting.
		scoreBarLabel.text = score.ToString();
	}
}
