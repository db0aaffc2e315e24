/*
 * Updates a forging display's fill meter and countdown labels. Each element is looked up by name
 * through GetElement, and any element that is not found is left untouched.
 */
using System;
using UnityEngine;

// This class handles the forging module show/hiding

public class ForgingModule : ModuleContext
{
	// Set current meter level (0.0 - 1.0)
	public void SetMeterRemaining(float timeRemaining)
	{
		GameObject sprite = GetElement("forging_sprite", true);
		if(sprite != null)
		{
			// fill sprite
			UISprite uis = sprite.GetComponent<UISprite>();
			uis.fillAmount = timeRemaining;

		}
	}
	
	// Set time remaining until forge finished
	public void SetTimeRemaining(TimeSpan timeRemaining)
	{
		GameObject forgingTime = GetElement("forging_time", true);
		if(forgingTime != null)
		{
			UILabel forgeLabel = forgingTime.GetComponent<UILabel>();

            TimeSpan oneSecond = TimeSpan.FromSeconds(1);

            // Adding one second makes the countdown round up: 4.3 seconds left shows 00:00:05, and
            // zero shows 00:00:01. Only the hours part of the span is shown, so whole days do not
            // appear.
            TimeSpan displayTime = timeRemaining.Add(oneSecond);

			forgeLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", displayTime.Hours, displayTime.Minutes, displayTime.Seconds);
		}

        GameObject upgradeNowTime = GetElement("upgrade_now_button_forging_time", true);
        if (upgradeNowTime != null)
        {
            UILabel forgeLabel = upgradeNowTime.GetComponent<UILabel>();

            TimeSpan oneSecond = TimeSpan.FromSeconds(1);

            TimeSpan displayTime = timeRemaining.Add(oneSecond);

            forgeLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", displayTime.Hours, displayTime.Minutes, displayTime.Seconds);
        }
	}
}
