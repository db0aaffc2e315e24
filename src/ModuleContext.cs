using System.Collections.Generic;
using UnityEngine;
using Utilities.Objects;

/// <summary>
/// A reusable part of a screen (player bar, medal, item tile...). Each registers under its
/// GameObject's name when it wakes, so any screen can reach it with GetModule.
/// </summary>
public class ModuleContext : ElementsDefinition
{
	private static Dictionary<string, ModuleContext> s_modules = new Dictionary<string, ModuleContext>();

	public virtual void Awake()
	{
		s_modules[gameObject.name] = this;
	}

	/// <summary>
	/// The live module registered under name, or null; a missing one is reported when required.
	/// </summary>
	public static ModuleContext GetModule(string name, bool required = false)
	{
		ModuleContext module;
		if (!s_modules.TryGetValue(name, out module) || module == null)
		{
			module = null;
			if (required)
			{
				Debug.LogError("[ModuleContext] No module " + name);
			}
		}
		return module;
	}

	public static T GetModule<T>(string name, bool required = false) where T : class
	{
		return GetModule(name, required) as T;
	}

	/// <summary>
	/// Sets the text of the optional element's label, when there is one.
	/// </summary>
	protected void SetLabel(string elementName, string text)
	{
		GameObject element = GetElement(elementName, true);
		UILabel label = element != null ? element.GetComponent<UILabel>() : null;
		if (label != null)
		{
			label.text = text;
		}
	}

	protected void SetElementActive(string elementName, bool active)
	{
		GameObject element = GetElement(elementName, true);
		if (element != null)
		{
			element.SetActive(active);
		}
	}
}
