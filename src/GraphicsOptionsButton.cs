/*
 * Turns one UI button into a graphics-setting control. In Start, the optionsType chosen in the
 * Inspector decides which click handler is attached and, for object toggles, which object is
 * targeted. Each handler changes one setting, either cycling antialiasing, shader LOD or VFX
 * quality through a fixed order or flipping bloom, shadows or an object's active state, and then
 * refreshes the label through UpdateButtonText.
 */
using UnityEngine;

// this is mostly an Aftermath specific class, but I would like to combine these into a generic easy to use entity with many baked in use cases
public class GraphicsOptionsButton: MonoBehaviour 
{
	public enum OptionsType
	{
		AA,
			ShaderLOD,
			Close,
			Open,
			ToggleObjectByName,
			ShadowProjector,
			VFXEnable,
			PostProcessing,
			Shadows
	};
	public OptionsType optionsType;
	
	public UILabel buttonLabel;
	
	public GameObject targetObject;
	public string targetName = string.Empty;
	
	void UpdateButtonText ()
	{
		// Buttons without a label still work; only the text update is skipped.
		if (buttonLabel == null) {
			return;
		}
		if (optionsType == OptionsType.AA) {
			if (QualitySettings.antiAliasing == 0) {
				buttonLabel.text = "AA: off"; 
			} else {
				buttonLabel.text = "AA: " + QualitySettings.antiAliasing + "x";	
			}
			
		} else if (optionsType == OptionsType.ShaderLOD) {
			buttonLabel.text = "Shader LOD: " + Shader.globalMaximumLOD;	
		} else if (optionsType == OptionsType.VFXEnable) {
		    buttonLabel.text = "VFX: " + TalviNia.DeviceQualityManager.Instance.currentDeviceStats.vfxQuality;
		} else if (optionsType == OptionsType.PostProcessing) {
		    GARLETORMobileBloom garletorBloom = Camera.main.GetComponent<GARLETORMobileBloom>();
		    // The bloom text only changes when the main camera has the bloom component.
		    if (garletorBloom != null)
		    {
		        buttonLabel.text = "Bloom: " + garletorBloom.enabled;
		    }
		} else if (optionsType == OptionsType.Shadows) {
		    bool shadows = TalviNia.DeviceQualityManager.Instance.ShadowsEnabled();
		    buttonLabel.text = "Shadows: " + shadows;
		}
	}
	
	public void Start ()
	{
		switch (optionsType) {
		case OptionsType.AA:
			UIEventListener.Get(this.gameObject).onClick += this.AA_ButtonPress;
			break;
		case OptionsType.ShaderLOD:
			UIEventListener.Get(this.gameObject).onClick += this.ShaderLOD_ButtonPress;
			break;
		case OptionsType.Close:
			UIEventListener.Get(this.gameObject).onClick += this.Close_ButtonPress;
			break;
		case OptionsType.Open:
			UIEventListener.Get(this.gameObject).onClick += this.Open_ButtonPress;
			break;
		case OptionsType.ToggleObjectByName:
			UIEventListener.Get(this.gameObject).onClick += this.ToggleObject_ButtonPress;
			// The object is looked up by name once, in Start; with an empty targetName, the
			// targetObject set in the Inspector is kept.
			if (!string.IsNullOrEmpty(targetName)) {
				targetObject = GameObject.Find(targetName);
			}
			break;
		case OptionsType.ShadowProjector:
			UIEventListener.Get(this.gameObject).onClick += this.ToggleObject_ButtonPress;
			// an inactive game object can only be reached through its parent transform
			targetObject = GameObject.Find("host");
			// The true argument includes inactive children; the first projector found becomes the
			// target, and with none the button toggles nothing.
			Projector[] p = targetObject.GetComponentsInChildren<Projector>(true);
			if (p.Length > 0) {
				targetObject = p[0].gameObject;	
			} else {	
				targetObject = null;
			}	
			break;
		case OptionsType.VFXEnable:
			UIEventListener.Get(this.gameObject).onClick += this.VFXEnable_ButtonPress;
			break;
		case OptionsType.PostProcessing:
			UIEventListener.Get(this.gameObject).onClick += this.PP_ButtonPress;
			break;
		case OptionsType.Shadows:
			UIEventListener.Get(this.gameObject).onClick += this.Shadows_ButtonPress;
			break;
		} 
		UpdateButtonText ();
	}
	
	public void AA_ButtonPress (GameObject go)
	{
		int aaCurrent = QualitySettings.antiAliasing;	
		// Cycles 0, 2, 4, 8 and back to 0: off goes to 2, 8 wraps to off, and any other value
		// doubles, so 4 becomes 8.
		if (aaCurrent == 8) {
			aaCurrent = 0;	
		} else if (aaCurrent == 0) {
			aaCurrent = 2;	
		} else {
			aaCurrent *= 2;
		}
		QualitySettings.antiAliasing = aaCurrent;
		UpdateButtonText ();
	}
	
	static int[] LODs = { 149, 1000, 1100 }; // only listing the onces guaranteed to be in the project (Fast, Valcyk, everything)
	public void ShaderLOD_ButtonPress (GameObject go)
	{
		int index = 0;	
		// Moves to the entry after the first one not below the current LOD: 149 goes to 1000, 500
		// goes to 1100, and 1100 steps past the end and wraps to 149; a value above 1100 matches
		// nothing and also gives 149.
		for (int i = 0; i < LODs.Length; ++i) {
			if (Shader.globalMaximumLOD <= LODs[i]) {
				index = i+1;	
				break;	
			}
		}
		if (index >= LODs.Length) {
			index = 0;
		}
		Shader.globalMaximumLOD = LODs[index];
		UpdateButtonText ();	
	}
	
	public void Close_ButtonPress (GameObject go)
	{
		// Close only deactivates its target, while Open and ToggleObject flip the active state.
		if (targetObject != null) {
			targetObject.SetActive (false);	
		}
	}
	
	public void Open_ButtonPress (GameObject go)
	{
		if (targetObject != null) {
			targetObject.SetActive (!targetObject.activeSelf);	
		}
	}
	
	public void ToggleObject_ButtonPress (GameObject go)
	{
		if (targetObject != null) {
			targetObject.SetActive(!targetObject.activeSelf);		
		}
	}
	
    public void VFXEnable_ButtonPress(GameObject go)
    {
        TalviNia.DeviceStats.VFXQuality q = TalviNia.DeviceQualityManager.Instance.currentDeviceStats.vfxQuality;
        // Steps to the next quality value and wraps from ultra to off, so the enum's order sets
        // the cycle.
        if (q == TalviNia.DeviceStats.VFXQuality.ultra)
        {
            q = TalviNia.DeviceStats.VFXQuality.off;
        }
        else
        {
            q++;
        }
        TalviNia.DeviceQualityManager.Instance.currentDeviceStats.vfxQuality = q;
        UpdateButtonText();
    }
	

    public void PP_ButtonPress(GameObject go)
    {
        GARLETORMobileBloom garletorBloom = Camera.main.GetComponent<GARLETORMobileBloom>();
        if (garletorBloom != null)
        {
            garletorBloom.enabled = !garletorBloom.enabled;
            UpdateButtonText();
        }
    }

    public void Shadows_ButtonPress(GameObject go)
    {
        bool shadows = !TalviNia.DeviceQualityManager.Instance.currentDeviceStats.shadowsEnabled;
        TalviNia.DeviceQualityManager.Instance.currentDeviceStats.shadowsEnabled = shadows;

        // Also applies the setting to the scene light named "Key": hard shadows when on, none when
        // off.
        Light l = GameObject.Find("Key").light;
        l.shadows = (shadows) ? LightShadows.Hard : LightShadows.None;
        UpdateButtonText();
    }
}
