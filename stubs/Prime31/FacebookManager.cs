// Stand-in for Prime31's FacebookManager (Facebook session events).
using System;

public class FacebookManager : Prime31.AbstractManager
{
	public static event Action sessionOpenedEvent;
	public static event Action<Prime31.P31Error> loginFailedEvent;

	internal static void sessionOpened() { sessionOpenedEvent?.Invoke(); }
	internal static void loginFailed(Prime31.P31Error error) { loginFailedEvent?.Invoke(error); }
}
