/*
 * Drives the graphics quality setting from a slider. Start places the slider at the current
 * quality level and subscribes OnSliderChange, which maps the slider position to a level, updates
 * the label and marks a change as pending. Update applies the pending level only once the mouse
 * button or the first touch is released, keeping the current anti-aliasing value. OnDestroy saves
 * PlayerPrefs.
 */
using UnityEngine;

[RequireComponent(typeof(UISlider))]
public class GraphicsOptionsSlider : MonoBehaviour 
{
	public string soundOnRelease = string.Empty;

	private bool 			bValueChanging;
	private UISlider 		slider;
	public UILabel			qualityLabel;
	private bool			doChangeQuality = false;
	private int				newQualitySetting = 0;
	
	/// <summary>
	/// Convert percent [0,1] to the granular quality levels
	/// </summary>
	private int PercentToQualityLevel( float percent )
	{
		// Scales by the step count minus one and rounds to the nearest level. For example, with 6
		// steps a value of 0.6 gives 0.6 × 5 = 3.0, which is level 3.
		float continuousLevel = percent * (slider.numberOfSteps-1);
		int qualityLevel = Mathf.RoundToInt( continuousLevel );
		return qualityLevel;
	}
	// Use this for initialization
	void Start () 
	{
		
		slider = GetComponent( typeof( UISlider )  ) as UISlider;
		
		// This is the inverse of PercentToQualityLevel: with 6 steps, quality level 2 becomes 2 /
		// 5 = 0.4.
		float sliderPercent = QualitySettings.GetQualityLevel() / (float)(slider.numberOfSteps-1);
		slider.sliderValue = sliderPercent;
		
		if (qualityLabel != null)
		{
			int qualityLevel = PercentToQualityLevel(slider.sliderValue);
			qualityLabel.text = QualitySettings.names[qualityLevel];			
		}
		
		EventDelegate.Add(slider.onChange ,OnSliderChange);
	}
	
	void OnDestroy()
	{
		PlayerPrefs.Save();
	}
	
	void Update()
	{
		if (doChangeQuality)
		{
			if (Input.GetMouseButtonUp(0))
            {
				// SetQualityLevel would otherwise replace anti-aliasing with the new level's
				// value, so the current setting is saved before the call and restored after it.
				int currentAA = QualitySettings.antiAliasing;
				QualitySettings.SetQualityLevel( newQualitySetting, false );
				doChangeQuality = false;
				QualitySettings.antiAliasing = currentAA;
			}
			else if ( Input.touchCount > 0 )
			{
				Touch t = Input.GetTouch(0);
				if ( t.phase == TouchPhase.Ended )
				{

					int currentAA = QualitySettings.antiAliasing;
					QualitySettings.SetQualityLevel( newQualitySetting, false );
					QualitySettings.antiAliasing = currentAA;
					doChangeQuality = false;
				}
			}
		}
	}
	
	private void OnSliderChange()
	{		
		float sliderPercent = UIProgressBar.current.value;
		int qualityLevel = PercentToQualityLevel(sliderPercent);	
		if ( qualityLevel < QualitySettings.names.Length )
		{
			if ( qualityLabel != null )
				qualityLabel.text = QualitySettings.names[qualityLevel];	
			newQualitySetting = qualityLevel;
			doChangeQuality = true;
		}	
		
		if (!string.IsNullOrEmpty(soundOnRelease))
		{
			// The pending sound is cancelled on every change and rescheduled only while the
			// pointer is held, so it plays once, 0.25 seconds after the last change.
			CancelInvoke("PlayReleaseSound");
			if ( Input.GetMouseButton(0) || Input.touchCount > 0)
			{
				Invoke("PlayReleaseSound", 1.0f * 0.25f);
			}
		}
	}
	
	private void PlayReleaseSound()
	{
		if ( SingletonMonoBehaviour<AudioController>.DoesInstanceExist() && !string.IsNullOrEmpty(soundOnRelease))
		{
			AudioController.Play(soundOnRelease);
		}
	}

}
