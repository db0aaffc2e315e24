namespace Rules
{
	/// <summary>
	/// One track of a playlist.
	/// </summary>
	public class MusicItem
	{
		public string audioFile;
		public bool loop;
	}
}
