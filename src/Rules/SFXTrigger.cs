using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// A sound played when its conditions pass, with sound alters, and the triggers under it.
	/// </summary>
	public class SFXTrigger : RuleObject
	{
		public string sfx;
		public Conditional conditions;
		public bool parent;
		public bool killOnDeath;
		public List<SoundAlter> sfxAlterList = new List<SoundAlter>();
		public List<SFXTrigger> sfxTriggerList = new List<SFXTrigger>();
	}
}
