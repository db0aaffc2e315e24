/*
 * Shows only the current star total; the target arguments are not used.
 */
using UnityEngine;

public class StarRewardsCollectedAll : MonoBehaviour
{
	public UILabel starLabel;

	public void PrepareDisplay(int currentStars, int targetStars, int previousTargetStars)
	{
		starLabel.text = currentStars.ToString();
	}
}
