using System;
using System.Diagnostics;
using System.IO;
using Rules;
using UnityEngine;

namespace Carnage.Tests
{
	/// <summary>
	/// The program started as the host starts it (HostCommands.Boot: the first scene through the engine's scene
	/// loading), in a clean engine with what a fresh process holds, against a server address, a sign-in
	/// identity (none by default) and a save folder of its own. Frames then run as the host's "frames" runs them.
	/// </summary>
	sealed class GameStart : IDisposable
	{
		public readonly HostCommands Host = new HostCommands(TextWriter.Null);
		readonly string m_data = Path.Combine(Path.GetTempPath(), "carnage-test-" + Guid.NewGuid().ToString("N"));

		public GameStart(string server, string facebookUser = null)
		{
			FacebookAndroid.TestSetUser(facebookUser);
			Environment.SetEnvironmentVariable("CARNAGE_DATA_DIR", m_data);
			Launch(server);
		}

		/// <summary>
		/// Starts the program against the server; called again, it is the next launch on the same save folder.
		/// </summary>
		public void Launch(string server)
		{
			EngineLoop.Reset();
			RulesManager.instance = new RulesManager();
			WWWCallHelper.m_bIsDownloading = false;
			Environment.SetEnvironmentVariable("CARNAGE_SERVER", server);
			Host.Boot();
		}

		/// <summary>
		/// Runs frames until done holds or the wall-clock limit passes (the transition screen times its
		/// minimum showing with the wall clock); returns done.
		/// </summary>
		public bool RunUntil(Func<bool> done, double seconds = 30)
		{
			Stopwatch wall = Stopwatch.StartNew();
			while (!done() && wall.Elapsed.TotalSeconds < seconds)
			{
				EngineLoop.Frame(HostCommands.FrameTime);
			}
			return done();
		}

		public void Dispose()
		{
			EngineLoop.Reset();
			GoogleIAB.TestReset();
			FacebookAndroid.TestSetUser(null);
			Environment.SetEnvironmentVariable("CARNAGE_SERVER", null);
			Environment.SetEnvironmentVariable("CARNAGE_DATA_DIR", null);
			if (Directory.Exists(m_data))
			{
				Directory.Delete(m_data, true);
			}
		}
	}
}
