/// <summary>
/// The tracks (challenge variants) a friend challenge can be played on; a friend challenge keeps
/// the one selected for it.
/// </summary>
public class ChallengeTracks
{
	public class TrackData
	{
	}
}
