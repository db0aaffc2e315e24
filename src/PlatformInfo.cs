using UnityEngine;

/// <summary>
/// The build's version, read from the "version" text file in Resources. A version holding
/// DEVELOPER_BUILD marks a developer build, which skips the client version checks.
/// </summary>
public class PlatformInfo
{
	public const string DEVELOPER_BUILD = "DeveloperBuild";
	public const string VERSION_FILE = "version";

	/// <summary>
	/// The trimmed file text, or null when the build has no version file.
	/// </summary>
	public static string GetVersionFromFile()
	{
		TextAsset versionFile = Resources.Load<TextAsset>(VERSION_FILE);
		if (versionFile == null)
		{
			return null;
		}
		return versionFile.text.Trim();
	}

	public static string GetVersion()
	{
		string version = GetVersionFromFile();
		return string.IsNullOrEmpty(version) ? DEVELOPER_BUILD : version;
	}
}
