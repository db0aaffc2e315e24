/*
 * A campaign map node button that shows one of several sprite states. Start fills in missing
 * sprites with fallbacks and registers the button with the CampaignManager; clicks are forwarded
 * to that manager with this GameObject. Each state setter calls SetupButtonForEnable, which
 * activates the button and related objects and shows only the chosen sprite set. The setter then
 * adjusts the returned UIButton's clickability for the mission. activeSprite and isSelected record
 * the applied look, so repeating the same state skips the sprite toggling.
 */
using System;
using System.Collections.Generic;
using GARLETOR.Data;
using TalviNia;
using Rules;
using UnityEngine;

public class NodeButton : INodeButton
{
	/// <summary>
	/// Any of these may be unassigned; SetEnabled ignores null entries.
	/// </summary>
	public Transform disabledSprite;
	public Transform inprogressSprite;
	public Transform completeSprite;
	public Transform selectedCompleteSprite;
	public Transform selectedInProgressSprite;
	public Transform collectSprite;
	public Transform cooldownSprite;

	public UILabel descriptionText;

	/// <summary>
	/// Last applied base state; its default is undefined (0), so the first enable call always
	/// toggles the sprites.
	/// </summary>
	public BaseSprite activeSprite;

	/// <summary>
	/// Activated and deactivated together with the button itself.
	/// </summary>
	public List<GameObject> relatedGameObjects = new List<GameObject>();

	public enum BaseSprite
	{
		undefined =0,
		disabledSprite=1,
		inprogressSprite=2,
		completeSprite=3,
		collectSprite=4,
		cooldownSprite=5
	}
	/*
	 * Data layer for the NodeButton.  
	 * This is optional for any specific node button setup
	 */ 
	public Rules.Node node
	{
		// Looks up the Node by nodeName on every access; nothing is cached.
		get
		{
			return RulesManager.Instance().GetByName<Node>(nodeName, true);
		}
	}


	#region MonoBehaviour functions

	void Start()
	{
        if (cooldownSprite == null)
        {
            // With the fallbacks the same Transform can appear twice in the sprite list;
            // SetupButtonForEnable's set membership then enables it for both entries instead of
            // hiding it again.
            cooldownSprite = disabledSprite;
        }
        
        if (completeSprite == null)
        {
            // if you don't have a completesprite, reuse the inprogress
            completeSprite = inprogressSprite;
        }

       	CampaignManager cm = Singleton<CampaignManager>.Instance;
		if (cm == null)
		{
			// Throwing here aborts Start, so the button is never registered.
			throw new System.Exception("CampaignManager.Instance == null");
		}

		cm.RegisterNodeButton(this);
			
	}

	#endregion
	
	public void OnClick()
	{
        Singleton<CampaignManager>.Instance.NodeButtonPressed(gameObject);
	}
	
	#region INodeButton 
	public UnityEngine.Transform GetTransform()
	{
		return disabledSprite.transform;
	}
	
	public override UnityEngine.Vector3 GetPosition()
	{
		// Falls back to the world origin when no disabled sprite is assigned.
		if(disabledSprite != null)
		{
			return disabledSprite.transform.position;
		}
				
		return UnityEngine.Vector3.zero;
    }

    /// <summary>
    /// Always reactivates the button and re-enables its UIButton, so callers disable clicks
    /// afterwards where needed. An undefined state throws only after that activation. Sprite and
    /// description visibility change only when the state or selection differs from the last call:
    /// going from SetInProgress to SetSelectedInProgress keeps the base but flips selection, and
    /// adds the selected overlay.
    /// </summary>
    private UIButton SetupButtonForEnable(BaseSprite baseSprite, bool isSelected, bool showDescription)
    {
        NGUITools.SetActive(gameObject, true);
        UIButton returnUB = gameObject.GetComponent<UIButton>();
        if (returnUB != null)
        {         
            returnUB.isEnabled = true;
        }
        RelatedObjectsSetEnabled(true);

        if (baseSprite == BaseSprite.undefined)
        {
            throw new System.Exception("SetupButtonForEnable, transition to undefined is illegal");
        }

        if (activeSprite != baseSprite || this.isSelected != isSelected)
        {
            HashSet<Transform> setTransforms = new HashSet<Transform>();
            List<Transform> spritesToIterate = new List<Transform> { disabledSprite, completeSprite, selectedCompleteSprite, collectSprite, cooldownSprite, inprogressSprite, selectedInProgressSprite };

            activeSprite = baseSprite;
            this.isSelected = isSelected;

            if (baseSprite == BaseSprite.disabledSprite)
            {
                setTransforms.Add(disabledSprite);
            }

            if (baseSprite == BaseSprite.completeSprite)
            {
                setTransforms.Add(completeSprite);
            }
            // The selected overlay is shown on top of the base sprite, and only when one is
            // assigned.
            if (baseSprite == BaseSprite.completeSprite && isSelected && selectedCompleteSprite != null)
            {
                setTransforms.Add(selectedCompleteSprite);
            }

            if (baseSprite == BaseSprite.collectSprite)
            {
                setTransforms.Add(collectSprite);
            }

            if (baseSprite == BaseSprite.cooldownSprite)
            {
                setTransforms.Add(cooldownSprite);
            }

            if (baseSprite == BaseSprite.inprogressSprite)
            {
                setTransforms.Add(inprogressSprite);
            }
            if (baseSprite == BaseSprite.inprogressSprite && isSelected && selectedInProgressSprite != null)
            {
                setTransforms.Add(selectedInProgressSprite);
            }


            // Every sprite not chosen for the new state is deactivated.
            foreach (Transform t in spritesToIterate)
            {
                if (setTransforms.Contains(t))
                {
                    SetEnabled(t, true);
                }
                else
                {
                    SetEnabled(t, false);
                }
            }

            if (descriptionText != null)
            {
                // Toggles the label component itself, not its GameObject.
                SetEnabled(descriptionText, showDescription);
            }
        }

        return returnUB;
    }



    public override void SetComplete(Mission mission)
	{

        UIButton returnUB = SetupButtonForEnable(NodeButton.BaseSprite.completeSprite, false, false);

        if (returnUB != null)
        {
            // A null mission or a repeatable one leaves the completed button clickable.
            if (mission != null && !mission.repeatable)
            {
                // Disable completed missions that are not repeatable
                returnUB.isEnabled = false;
            }
        }
	}
	
	public override void SetInProgress(Mission mission)
	{
        // In-progress is the only state besides cooldown that shows the description.
        SetupButtonForEnable(NodeButton.BaseSprite.inprogressSprite, false, true);
    }
	
	public override void SetCollect(Mission mission)
	{
        SetupButtonForEnable(NodeButton.BaseSprite.collectSprite, false, false);
	}


    public override void SetSelectedComplete(Mission mission)
    {
        UIButton returnUB = SetupButtonForEnable(NodeButton.BaseSprite.completeSprite, true, false);

        if (returnUB != null)
        {
            if (mission != null && !mission.repeatable)
            {
                // Disable completed missions that are not repeatable
                returnUB.isEnabled = false;
            }
        }
    }

    public override void SetSelectedInProgress(Mission mission)
    {
        SetupButtonForEnable(NodeButton.BaseSprite.inprogressSprite, true, true);
    }

    public override void SetDisabled(Mission mission)
	{
        UIButton returnUB = SetupButtonForEnable(NodeButton.BaseSprite.disabledSprite, false, false);

        if (returnUB != null)
        {
            // disable the click action on the nodebutton
            returnUB.isEnabled = false;
        }
    }
	
	public override void SetCooldown(Mission mission)
    {
        UIButton returnUB = SetupButtonForEnable(NodeButton.BaseSprite.cooldownSprite, false, true);

        if (returnUB != null)
        {
           
            // Clickability on cooldown comes from the mission's own setting.
            if (mission.enableClickOnCooldown)
            {
                returnUB.isEnabled = true;
            }
            else
            {
                returnUB.isEnabled = false;
            }
        }
    }

    private void SetEnabled(UnityEngine.Transform element, bool enabled)
    {
        if(element != null)
        {
            // Transforms are toggled through their GameObject's active state.
            element.gameObject.SetActive(enabled);
        }
	}
	private void SetEnabled(UnityEngine.MonoBehaviour element, bool enabled)
	{
        if (element != null)
		{
            element.enabled = enabled;
		}
	}

    public override void SetHidden(Mission mission)
    {
        // activeSprite and isSelected are left as they were, so a later call with the same state
        // keeps the current sprite visibility.
        NGUITools.SetActive(gameObject, false);
        RelatedObjectsSetEnabled(false);
    }

    public override void SetDescription(string desc)
    {
        if (descriptionText != null)
        {
            // Only the text changes; visibility is set by SetupButtonForEnable.
            descriptionText.text = desc;
        }
    }
	#endregion

    protected void RelatedObjectsSetEnabled(bool isEnabled)
    {
        foreach(GameObject go in relatedGameObjects)
        {
            // Null entries in the list are skipped.
            if (go != null)
            {
                NGUITools.SetActive(go, isEnabled);
            }
        }
    }


    /*
    * Some additional stuff so that non-mission nodebuttons can also function. for instance, parent groups
    */
    virtual public void SetMissionsCompleted(List<Mission> missions, List<Mission> missionsCompleted)
    {
        
    }
    

    /// <summary>
    /// Paired with activeSprite as the last applied look; set by SetupButtonForEnable.
    /// </summary>
    public bool isSelected;
}
