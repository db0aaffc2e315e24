using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// A visual effect played when its conditions pass (on a bone when set), and the triggers under it.
	/// </summary>
	public class VFXTrigger : RuleObject
	{
		public string vfx;
		public Conditional conditions;
		public Bone bone;
		public float delay;
		public bool parent;
		public bool parentOverrideRotation;
		public bool overridePitch;
		public bool overrideYaw;
		public bool useLastCollisionOrientation;
		public bool forceStop;
		public bool resetOnStart;
		public string playType;
		public int maxInstanceCount;
		public List<VFXTrigger> vfxTriggerList = new List<VFXTrigger>();
	}
}
