using System.Collections;

namespace Rules
{
	/// <summary>
	/// The game's side of the rules: what the engine and the game's rule code ask of the game
	/// (levels, ownership, spawning, effects, popups, status changes).
	/// </summary>
	public interface IGameCallbacks
	{
		void Error(string s);
		bool IsMissionComplete(object target, string name);
		string GetDisplayNumber(float number);
		int GetLevel(object target);
		int GetCurrentMissionLevel();
		int GetPremiumLevel();
		bool DoesContainerHaveSpace(object target, string containerName);
		int GetNumberAquired(object target, string name);
		object GetCreator(object target);
		object FindChildWithName(object obj, string name);
		RulesMixin GetRulesMixin(object gameObject);
		string GetLocalizedStringByLocID(string locID);
		object SpawnObject(object source, object target, float value, RuleContext context, Rule rule, Object spawnObject);
		void TriggerAffect(object source, object target, float value, RuleContext context, Rule rule);
		void OnStartCall(int index, object contextData);
		void OnEndCall(int index, bool triggeredByStatus);
		void OnStatusAdded(RulesMixin rm, StatusInstance si);
		void OnStatusRemoved(RulesMixin rm, StatusInstance si);
		void OnStatusUpdated(RulesMixin rm, StatusInstance si);
		void RequestPopup(Hashtable popupData);
	}
}
