using System.Collections;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// A popup the game shows: which dialog (popupType), its text as loc ids, its look and buttons,
	/// and rules run on its events ("yes", "no"...). Execute hands it to the game's popup queue.
	/// </summary>
	public class Popup : RuleObject
	{
		public string popupType = string.Empty;
		public string locTitle = string.Empty;
		public string locDescription = string.Empty;
		public string extraInfo = string.Empty;
		public string icon = string.Empty;
		public string sfxName = string.Empty;
		public int width = -1;
		public int pageLength = -1;
		public bool typeText;
		public bool trackHistory;
		public bool isOverlay;
		public float lifetime = 1f;
		public float delay;
		public float scale = -1f;
		public int buttons;
		public EventRules rulesList = new EventRules();

		public void Execute()
		{
			Execute(null, null, null);
		}

		public void Execute(string title, string description)
		{
			Execute(title, description, null);
		}

		/// <summary>
		/// Queues the popup; a null text takes the popup's own (localised) one.
		/// </summary>
		public void Execute(string title, string description, string extra)
		{
			IGameCallbacks callbacks = RulesManager.instance.callbacks;
			Hashtable data = new Hashtable();
			data["pi_name"] = popupType;
			data["pi_title"] = title ?? Localize(locTitle);
			data["pi_description"] = description ?? Localize(locDescription);
			data["pi_extraInfo"] = extra ?? extraInfo;
			data["pi_locTitleId"] = locTitle;
			data["pi_width"] = width;
			data["pi_pageLength"] = pageLength;
			data["pi_typeText"] = typeText;
			data["pi_trackHistory"] = trackHistory;
			data["pi_isOverlay"] = isOverlay;
			data["pi_lifetime"] = lifetime;
			data["pi_delay"] = delay;
			data["pi_sfxName"] = sfxName;
			data["pi_enabledButtons"] = buttons;
			data["pi_icon"] = icon;
			data["pi_popupDefinition"] = this;
			data["pi_scale"] = scale;
			callbacks.RequestPopup(data);
		}

		static string Localize(string locId)
		{
			return string.IsNullOrEmpty(locId) ? string.Empty : RulesManager.instance.callbacks.GetLocalizedStringByLocID(locId);
		}
	}
}
