using System;
using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// The rules side of one object: the statuses on it, the modifiers they add up to, and the
	/// events that run their rules (those of its object definitions and statuses). Equipped wargear
	/// works through the statuses it adds.
	/// </summary>
	public class RulesMixin
	{
		public List<Object> ObjectDefinitions = new List<Object>();
		public List<StatusInstance> statuses = new List<StatusInstance>();

		Dictionary<ModifierType, float> m_baseModifiers;

		/// <summary>
		/// baseModifiers are the object's own amounts, before any status.
		/// </summary>
		public RulesMixin(Dictionary<ModifierType, float> baseModifiers)
		{
			m_baseModifiers = baseModifiers;
		}

		/// <summary>
		/// Puts the status on target, or renews it when it is already there. A level below 0 takes
		/// the target's own level; maxLevel, when set, caps it. The status's "added" rules run.
		/// </summary>
		public StatusInstance AddStatus(Status status, object caster, object target, int level = -1)
		{
			IGameCallbacks callbacks = RulesManager.instance.callbacks;
			if (level < 0)
				level = callbacks.GetLevel(target);
			if (status.maxLevel > 0 && level > status.maxLevel)
				level = status.maxLevel;

			StatusInstance si = statuses.Find(s => s.status == status);
			if (si != null)
			{
				si.caster = caster;
				si.level = level;
				si.durationRemaining = status.duration;
				callbacks.OnStatusUpdated(this, si);
				return si;
			}

			si = new StatusInstance(status, caster, target, level);
			statuses.Add(si);
			callbacks.OnStatusAdded(this, si);
			status.ruleList.Fire("added", caster, target, new RuleContext(new RuleContext("added", caster), si));
			return si;
		}

		/// <summary>
		/// Takes the status off. A silent removal (one about to be added again) skips its "removed"
		/// rules; the game still hears of it.
		/// </summary>
		public void RemoveStatus(StatusInstance si, bool silent = false)
		{
			if (!statuses.Remove(si))
				return;

			si.isRemoved = true;
			if (!silent)
				si.status.ruleList.Fire("removed", si.caster, si.target, new RuleContext(new RuleContext("removed", si.caster), si));
			RulesManager.instance.callbacks.OnStatusRemoved(this, si);
		}

		public bool HasStatusWithTag(string tag)
		{
			List<StatusInstance> found = null;
			return HasStatusWithTag(tag, ref found);
		}

		/// <summary>
		/// Adds every status with the tag to found (made when null).
		/// </summary>
		public bool HasStatusWithTag(string tag, ref List<StatusInstance> found)
		{
			bool has = false;
			for (int i = 0; i < statuses.Count; ++i)
			{
				if (statuses[i].status.tags.Contains(tag))
				{
					if (found == null)
						found = new List<StatusInstance>();
					found.Add(statuses[i]);
					has = true;
				}
			}
			return has;
		}

		public bool HasModifier(ModifierType type)
		{
			foreach (StatusInstance si in statuses)
			{
				if (si.status.modifierList.Exists(m => m.type == type))
					return true;
			}
			return false;
		}

		/// <summary>
		/// The object's own amount of that modifier plus every status's, each at its own level,
		/// to the nearest whole amount.
		/// </summary>
		public int GetModifier(ModifierType type)
		{
			float total;
			m_baseModifiers.TryGetValue(type, out total);
			foreach (StatusInstance si in statuses)
			{
				foreach (Modifier modifier in si.status.modifierList)
				{
					if (modifier.type == type)
						total += modifier.GetValue(si.level);
				}
			}
			return (int)Math.Round(total);
		}

		/// <summary>
		/// Runs the rules the object's definitions and every status on it have for the event, with
		/// self as their source and selected as their target.
		/// </summary>
		public void OnEvent(string eventName, object self, object selected, RuleContext context = null)
		{
			if (context == null)
				context = new RuleContext(eventName, self);

			foreach (Object definition in ObjectDefinitions.ToArray())
			{
				definition.ruleList.Fire(eventName, self, selected, context);
			}
			foreach (StatusInstance si in statuses.ToArray())
			{
				if (!si.isRemoved)
					si.status.ruleList.Fire(eventName, self, selected, new RuleContext(context, si));
			}
		}

		/// <summary>
		/// OnEvent with one named variable the rules can read from their context.
		/// </summary>
		public void OnEventArg(string eventName, object self, object selected, string variable, object value)
		{
			RuleContext context = new RuleContext(eventName, self);
			context.SetVariable(variable, value);
			OnEvent(eventName, self, selected, context);
		}

		/// <summary>
		/// Counts down the statuses that have a duration and takes off those that run out.
		/// </summary>
		public void Update(float deltaTime)
		{
			foreach (StatusInstance si in statuses.ToArray())
			{
				if (si.status.duration > 0f)
				{
					si.durationRemaining -= deltaTime;
					if (si.durationRemaining <= 0f)
						RemoveStatus(si);
				}
			}
		}
	}
}
