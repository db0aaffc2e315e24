/// <summary>
/// Analytics.CarnageAnalytics under the name most files call it by.
/// </summary>
public class CarnageAnalytics : Analytics.CarnageAnalytics
{
}
