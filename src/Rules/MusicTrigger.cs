using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// A music playlist to play.
	/// </summary>
	public class MusicTrigger : RuleObject
	{
		public List<MusicItem> playList = new List<MusicItem>();
		public bool shouldPlayAutomatically;
		public bool persistWithoutStatus;
	}
}
