using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// A state an object can be in: while on, it adds its modifiers, answers events with its rules
	/// and the game plays its effects. A duration above 0 makes it expire after that many seconds.
	/// Adding a status the object already has renews it instead of stacking.
	/// </summary>
	public class Status : RuleObject
	{
		public float duration;
		public int maxLevel;
		public bool persistDeath;
		public List<Modifier> modifierList = new List<Modifier>();
		public EventRules ruleList = new EventRules();
		public List<VFXTrigger> vfxtriggers = new List<VFXTrigger>();
		public List<SFXTrigger> sfxtriggers = new List<SFXTrigger>();
		public List<AnimationVar> animationVars = new List<AnimationVar>();
		public CameraPolicy cameraPolicy;
		public MusicTrigger musicTrigger;
		public SoundAlter sfxAlter;
		public LocString locDescription;

		/// <summary>
		/// The localised description with the modifier amounts at that level put in ({0}, {1}...),
		/// or null when the status has none.
		/// </summary>
		public string GetLocDescription(int level)
		{
			if (locDescription == null)
				return null;

			object[] amounts = modifierList.ConvertAll(m => (object)m.GetValue(level)).ToArray();
			return string.Format(RulesManager.instance.callbacks.GetLocalizedStringByLocID(locDescription.id), amounts);
		}

		/// <summary>
		/// The descriptions of the statuses that have one, at level (the target's own below 0).
		/// </summary>
		public static List<string> GetLocDescriptions(IEnumerable<Status> statuses, object target, int level)
		{
			if (level < 0)
				level = RulesManager.instance.callbacks.GetLevel(target);

			List<string> descriptions = new List<string>();
			foreach (Status status in statuses)
			{
				string description = status.GetLocDescription(level);
				if (description != null)
					descriptions.Add(description);
			}
			return descriptions;
		}
	}
}
