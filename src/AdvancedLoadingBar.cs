/*
 * Animates a UI sprite's fill as a loading indicator and slides a glow object along the fill edge.
 * OnEnable starts a coroutine that runs while the object is active. On each step, when fillAmount
 * is -1, the fill rises by a fixed rate and flips direction each time it reaches full. Otherwise
 * the coroutine copies fillAmount to the sprite. OnDisable returns the sprite to an uninverted,
 * empty fill.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdvancedLoadingBar : MonoBehaviour {
	public UISprite spriteToChange = null;
	public GameObject GlowSpark = null;
	public GameObject GS_LeftPos = null;
	public GameObject GS_RightPos = null;
	public float LoadingIndicatorRateChange = 0.07f;

	/// <summary>
	/// A value of -1 selects the looping animation. Any other value is copied to the sprite on each
	/// step, so setting it takes manual control of the bar.
	/// </summary>
	[HideInInspector]
	public float fillAmount = -1;
		
	public void Start () { }

    public void OnEnable()
    {
        StartCoroutine(IndicateLoading());
    }

    public void OnDisable()
    {
        if (spriteToChange != null)
        {
            spriteToChange.invert = false;
            spriteToChange.fillAmount = 0f;
        }
    }

	public IEnumerator IndicateLoading()
	{
		if(spriteToChange != null)
        {
			while(gameObject.activeSelf)
            {
				if (fillAmount == -1)
				{
					// Once full, the fill restarts from zero with its direction flipped, so the
					// next pass fills from the opposite side.
					if (spriteToChange.fillAmount >= 1)
					{
						spriteToChange.invert = !spriteToChange.invert;
						spriteToChange.fillAmount = 0;
					}
					spriteToChange.fillAmount += LoadingIndicatorRateChange;
				}
				else
				{
					spriteToChange.fillAmount = fillAmount;
				}


				if(GlowSpark != null && GS_LeftPos != null && GS_RightPos != null)
                {
					if(spriteToChange.invert == true)
                    {
						// When inverted, the glow moves from the right anchor toward the left one.
						// For example, with left x = -100, right x = 100 and fill 0.25, x = 100 -
						// 200 * 0.25 = 50.
						float newXPos = GS_RightPos.transform.localPosition.x - ((GS_RightPos.transform.localPosition.x - GS_LeftPos.transform.localPosition.x) * spriteToChange.fillAmount);
						GlowSpark.transform.localPosition = new Vector3(newXPos, GlowSpark.transform.localPosition.y, GlowSpark.transform.localPosition.z);
					}
					else
                    {
						float newXPos = GS_LeftPos.transform.localPosition.x + ((GS_RightPos.transform.localPosition.x - GS_LeftPos.transform.localPosition.x) * spriteToChange.fillAmount);
						GlowSpark.transform.localPosition = new Vector3(newXPos, GlowSpark.transform.localPosition.y, GlowSpark.transform.localPosition.z);
					}
				}

				// A wait this short resumes on the next frame, so the bar advances about one step
				// per frame.
				yield return new WaitForSeconds(0.001f);
			}
		}
		
		yield return null;
    }
}
