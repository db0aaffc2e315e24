using System;
using System.IO;

/// <summary>
/// The start: does the engine's part. Takes the settings, loads the first scene, then runs frames and the
/// commands read from a script or standard input until quit or the input ends.
/// </summary>
public static class Program
{
	public const string UsageLine = "usage: Host [--script FILE] [--server URL] [--data DIR] [--user NAME] [--friends A,B] | Host --serve PORT";

	public static int Main(string[] args)
	{
		int port;
		if (args.Length == 2 && args[0] == "--serve" && int.TryParse(args[1], out port))
		{
			// The server stand-in by itself, for hosts started with --server: it runs until its input ends.
			Console.Out.WriteLine("server " + GameServer.Server.Start(port));
			Console.In.ReadToEnd();
			GameServer.Server.Stop();
			return 0;
		}
		string script = null;
		for (int i = 0; i < args.Length; i++)
		{
			string value = i + 1 < args.Length ? args[i + 1] : null;
			string setting = args[i] == "--server" ? "CARNAGE_SERVER"
				: args[i] == "--data" ? "CARNAGE_DATA_DIR"
				: args[i] == "--user" ? "CARNAGE_FACEBOOK_USER"
				: args[i] == "--friends" ? "CARNAGE_FACEBOOK_FRIENDS"
				: null;
			if (value == null || (setting == null && args[i] != "--script"))
			{
				Console.Error.WriteLine(UsageLine);
				Console.Error.WriteLine("commands, one a line: " + HostCommands.Usage);
				return 2;
			}
			if (setting != null)
			{
				Environment.SetEnvironmentVariable(setting, value);
			}
			else
			{
				script = value;
			}
			i++;
		}
		bool ownServer = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CARNAGE_SERVER"));
		if (ownServer)
		{
			Environment.SetEnvironmentVariable("CARNAGE_SERVER", GameServer.Server.Start());
		}

		HostCommands commands = new HostCommands(Console.Out);
		commands.Boot();
		using (TextReader input = script != null ? File.OpenText(script) : Console.In)
		{
			string line;
			bool running = true;
			while (running && (line = input.ReadLine()) != null)
			{
				if (script != null && line.Trim().Length > 0)
				{
					Console.Out.WriteLine("> " + line);
				}
				running = commands.Run(line);
			}
			if (running)
			{
				commands.Run("quit");
			}
		}
		if (ownServer)
		{
			GameServer.Server.Stop();
		}
		return 0;
	}
}
