/*
 * Shows the star total and the reached target for a reward that can be collected now.
 */
using UnityEngine;

public class StarRewardsReadyToCollect : MonoBehaviour
{
	public UILabel totalStarsLabel;
	public UILabel previousTargetLabel;
	public UILabel currentTargetLabel;
	public UISlider starProgressSlider;

	public void PrepareDisplay(int currentStars, int targetStars, int previousTargetStars)
	{
		totalStarsLabel.text = currentStars.ToString();
		previousTargetLabel.text = targetStars.ToString();
		currentTargetLabel.text = targetStars.ToString();

		// Here current is at least the target, for example previous 10, target 20, current 25
		// gives (25-10)/(20-10) = 1.5.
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
