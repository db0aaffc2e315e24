namespace Rules
{
	/// <summary>
	/// A status on one object: who put it there, at what level, and the time it has left.
	/// </summary>
	public class StatusInstance
	{
		static int s_nextId;

		public int id;
		public Status status;
		public object caster;
		public object target;
		public int level;
		public float durationRemaining;
		public bool isRemoved;

		public StatusInstance(Status status, object caster, object target, int level)
		{
			id = ++s_nextId;
			this.status = status;
			this.caster = caster;
			this.target = target;
			this.level = level;
			durationRemaining = status.duration;
		}
	}
}
