/// <summary>
/// One local notification to schedule: shown secondsFromNow seconds after scheduling.
/// </summary>
public class LocalNotificationData
{
	public int secondsFromNow;
	public string title = string.Empty;
	public string subtitle = string.Empty;
	public string tickerText = string.Empty;
}
