using System;
using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// One thing that happens on an event: for each target (the event's target, or what search
	/// finds from the source) whose conditions pass, the named affect runs, the status is added,
	/// the object is spawned and the game plays the rule's effects and popups.
	/// </summary>
	public class Rule : RuleObject
	{
		public string eventName = string.Empty;
		public Conditional conditions;
		public Search search;
		public string affect;
		public float affectValue;
		public string valueStr = string.Empty;
		public KeyValueData data = new KeyValueData();
		public float radius;
		public AnimationVar deathAnimation;
		public Status status;
		public Object spawn;
		public List<AnimationVar> animationVars = new List<AnimationVar>();
		public List<VFXTrigger> vfxtriggers = new List<VFXTrigger>();
		public List<SFXTrigger> sfxtriggers = new List<SFXTrigger>();
		public List<Popup> popups = new List<Popup>();

		public void Execute(object source, object target)
		{
			Execute(source, target, new RuleContext(name, source));
		}

		public void Execute(object source, object target, RuleContext context)
		{
			IGameCallbacks callbacks = RulesManager.instance.callbacks;
			callbacks.OnStartCall(id, context);

			List<object> targets = (search != null) ? search.Execute(source) : new List<object> { target };
			for (int i = 0; i < targets.Count; ++i)
			{
				object affected = targets[i];
				List<StatusInstance> found = null;
				if (conditions != null && !conditions.Evaluate(context, affected, source, ref found))
					continue;

				if (!string.IsNullOrEmpty(affect))
				{
					IAffectCallback callback = RulesManager.instance.RulesAffectCallbacks[affect];
					if (callback == null)
						throw new Exception("No affect callback named " + affect);
					callback.Execute(source, affected, affectValue, context, this);
				}
				if (status != null)
					RulesManager.GetRulesMixin(affected).AddStatus(status, source, affected);
				if (spawn != null)
					callbacks.SpawnObject(source, affected, affectValue, context, this, spawn);
				if (affected != null)
					callbacks.TriggerAffect(source, affected, affectValue, context, this);
			}

			callbacks.OnEndCall(id, context.statusInstance != null);
		}
	}
}
