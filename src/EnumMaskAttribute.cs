using UnityEngine;

/// <summary>
/// Marks an enum field to be edited as a bit mask by a custom property drawer; has no settings.
/// </summary>
public class EnumMaskAttribute : PropertyAttribute
{
	public EnumMaskAttribute() { }
}
