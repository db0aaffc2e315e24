using UnityEngine;

/// <summary>
/// Add this to a button to make it run rules with the button's info from the XML
/// </summary>
[RequireComponent(typeof(RulesHandle))]
public class RulesButton : MonoBehaviour {

	// how do we want to trigger the rules?
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease
	}
	public Trigger trigger = Trigger.OnClick;

	// what button object do we want to use?
	public string rulesObjectName;
	/// <summary>
	/// Null when no rules object matches the name, in which case the component is disabled.
	/// </summary>
	private Rules.ObjectDesc rulesObject;

	// cached rules handle
	private RulesHandle rulesHandle;

	// Use this for initialization
	public void Awake () {
		// find our button object
		SetRulesObjectName(rulesObjectName);

		// cache handle component
		if (rulesHandle == null)
		{
			// Guaranteed present by RequireComponent.
			rulesHandle = gameObject.GetComponent<RulesHandle>();
		}
	}

	public void SetRulesObjectName(string rulesObjectName)
	{
		// Called from Awake with the inspector name, and it can be called again at runtime to
		// rebind. A miss disables the component, but a later successful call does not re-enable
		// it.
		rulesObject = Rules.RulesManager.instance.GetByName<Rules.ObjectDesc>(rulesObjectName, true);

		// disable if no rules object found
		if (rulesObject == null)
		{
			this.enabled = false;
		}
	}
	
	// called when hovering over the button
	private void OnHover (bool isOver)
	{
		// don't do anything unless we are enabled (NGUI doesn't enable and disable properly)
		if (this.enabled)
		{
			// check trigger
			if ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut))
			{
				// fire event
				rulesHandle.FireEventOnRuleList("button_hover", rulesObject.ruleList);
			}
		}
	}

	// called when button is pressed
	private void OnPress (bool isPressed)
	{
		// don't do anything unless we are enabled (NGUI doesn't enable and disable properly)
		if (this.enabled)
		{
			// check trigger
			if (isPressed && trigger == Trigger.OnPress)
			{
				// fire event
				rulesHandle.FireEventOnRuleList("button_pressed", rulesObject.ruleList);
			}
			else if (!isPressed && trigger == Trigger.OnRelease)
			{
				// fire event
				rulesHandle.FireEventOnRuleList("button_released", rulesObject.ruleList);
			}
		}
	}

	// called when button is clicked
	private void OnClick() {
		// don't do anything unless we are enabled (NGUI doesn't enable and disable properly)
		if (this.enabled)
		{
			// check trigger
			if (trigger == Trigger.OnClick)
			{
				// fire event
				rulesHandle.FireEventOnRuleList("button_clicked", rulesObject.ruleList);
			}
		}
	}

}
