// Stand-in for Tapstream's SDK (install and event tracking). Plain: accepts the tracker's creation.
public class Tapstream
{
	public class Config
	{
	}

	public static void Create(string accountName, string developerSecret, Config config)
	{
	}
}
