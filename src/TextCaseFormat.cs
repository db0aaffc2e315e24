/// <summary>
/// How SetTextLocID cases a localized string before showing it.
/// </summary>
public enum TextCaseFormat
{
	None,
	Upper,
	Lower
}
