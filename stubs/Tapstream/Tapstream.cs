// Stand-in for Tapstream's SDK (install and event tracking). Plain: accepts the tracker's creation and records it.
public class Tapstream
{
	public class Config
	{
	}

	public static Tapstream Instance { get; private set; }

	public string AccountName { get; private set; }
	public string DeveloperSecret { get; private set; }
	public Config Configuration { get; private set; }

	public static void Create(string accountName, string developerSecret, Config config)
	{
		Instance = new Tapstream { AccountName = accountName, DeveloperSecret = developerSecret, Configuration = config };
	}
}
