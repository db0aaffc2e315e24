/*
 * Unity PropertyAttribute with no fields or parameters; it only tags a field.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
	public EnumFlagsAttribute() { }
}
