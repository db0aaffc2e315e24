/*
 * Shows star progress between the last collected reward threshold and the next target.
 */
using UnityEngine;

public class StarRewardsInProgress : MonoBehaviour
{
	public UILabel totalStarsLabel;
	public UILabel previousTargetLabel;
	public UILabel currentTargetLabel;
	public UISlider starProgressSlider;

	public void PrepareDisplay(int currentStars, int targetStars, int previousTargetStars)
	{
		totalStarsLabel.text = currentStars.ToString();
		previousTargetLabel.text = previousTargetStars.ToString();
		currentTargetLabel.text = targetStars.ToString();

		// Example: previous 10, target 20, current 15 gives (15-10)/(20-10) = 0.5. Otherwise the
		// slider falls back to current/target, for example 0/20 = 0.
		if(previousTargetStars < currentStars && previousTargetStars < targetStars)
		{
			starProgressSlider.sliderValue = (float)(currentStars-previousTargetStars)/(float)(targetStars-previousTargetStars);
		}
		else
		{
			starProgressSlider.sliderValue = (float)currentStars/(float)targetStars;
		}
	}
}
