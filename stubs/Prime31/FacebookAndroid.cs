// Stand-in for Prime31's FacebookAndroid (Facebook sign-in). No account unless the setting CARNAGE_FACEBOOK_USER
// (environment) or a test's own call names one; that name is also the session's access token, followed by "|" and
// the account's Facebook friends when the setting CARNAGE_FACEBOOK_FRIENDS (comma-separated names) lists them.
using System;

public static class FacebookAndroid
{
	static string s_user;
	static bool s_loggedOut;

	static string User
	{
		get { return s_user ?? Environment.GetEnvironmentVariable("CARNAGE_FACEBOOK_USER"); }
	}

	/// <summary>Test hook: the signed-in Facebook account (null or empty for none).</summary>
	public static void TestSetUser(string user)
	{
		s_user = user ?? string.Empty;
		s_loggedOut = false;
	}

	public static void init(bool printDebugLogs)
	{
	}

	public static bool isSessionValid()
	{
		return !s_loggedOut && !string.IsNullOrEmpty(User);
	}

	public static void loginWithReadPermissions(string[] permissions)
	{
		if (string.IsNullOrEmpty(User))
		{
			FacebookManager.loginFailed(new Prime31.P31Error("No Facebook account is set on this device."));
			return;
		}
		s_loggedOut = false;
		FacebookManager.sessionOpened();
	}

	public static string getAccessToken()
	{
		string friends = Environment.GetEnvironmentVariable("CARNAGE_FACEBOOK_FRIENDS");
		return !isSessionValid() ? string.Empty : string.IsNullOrEmpty(friends) ? User : User + "|" + friends;
	}

	public static void logout()
	{
		s_loggedOut = true;
	}
}
