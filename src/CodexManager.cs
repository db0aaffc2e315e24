using System.Collections.Generic;
using UnityEngine;
using TalviNia;

/// <summary>
/// The codex of the campaign map: a popup listing an entry for every codex the player can
/// unlock, and the codex button, which shows its "new" art while an unlocked entry is unread.
/// </summary>
public class CodexManager : Singleton<CodexManager>
{
	public GameObject CodexPopup;
	public UISprite codexButtonSprite;
	public string codexButtonSpriteName = "ui_campaignUI_codex";
	public string codexButtonNewEntriesSpriteName = "ui_campaignUI_codex_new";
	public UILabel entryTitle;
	public UILabel entryDescription;

	private Dictionary<string, CodexMapEntry> m_entries;

	private Dictionary<string, CodexMapEntry> Entries
	{
		get
		{
			if (m_entries == null)
			{
				m_entries = new Dictionary<string, CodexMapEntry>();
				foreach (CodexMapEntry entry in GetComponentsInChildren<CodexMapEntry>(true))
				{
					m_entries[string.IsNullOrEmpty(entry.codexName) ? entry.gameObject.name : entry.codexName] = entry;
				}
			}
			return m_entries;
		}
	}

	void Start()
	{
		SetCodexButtonNewEntriesArt();
	}

	public CodexMapEntry FindCodexMapEntry(string codexName)
	{
		CodexMapEntry entry;
		Entries.TryGetValue(codexName, out entry);
		return entry;
	}

	public void SetCodexButtonNewEntriesArt()
	{
		if (codexButtonSprite == null)
		{
			return;
		}
		bool newEntries = false;
		foreach (CodexMapEntry entry in Entries.Values)
		{
			if (entry.unLocked && !Singleton<OnboardingManager>.Instance.ViewedCodex.Contains(entry.codexName))
			{
				newEntries = true;
				break;
			}
		}
		codexButtonSprite.spriteName = newEntries ? codexButtonNewEntriesSpriteName : codexButtonSpriteName;
	}

	/// <summary>
	/// The DisplayCodex affect: opens the codex on the named entries (comma separated), or on the
	/// entry of the object that ran it; each is unlocked and the first shown.
	/// </summary>
	public void AddCodexEntries(string codexNames, Rules.Object userObject)
	{
		List<string> names = new List<string>();
		if (!string.IsNullOrEmpty(codexNames))
		{
			foreach (string name in codexNames.Split(','))
			{
				names.Add(name.Trim());
			}
		}
		else if (userObject != null)
		{
			names.Add(userObject.name + "_codex");
		}

		CodexMapEntry shown = null;
		foreach (string name in names)
		{
			Singleton<OnboardingManager>.Instance.UnlockCodex(name);
			CodexMapEntry entry = FindCodexMapEntry(name);
			if (entry != null && shown == null)
			{
				shown = entry;
			}
		}

		if (shown != null)
		{
			CodexPopup.SetActive(true);
			ShowEntry(shown);
		}
	}

	/// <summary>
	/// Shows an entry's object name and description, and marks it read.
	/// </summary>
	public void ShowEntry(CodexMapEntry entry)
	{
		Rules.Object definition = entry.codexObjectDefinition;
		if (definition != null)
		{
			if (entryTitle != null && definition.locName != null)
			{
				entryTitle.text = LocManager.Instance.GetLocString(definition.locName.id);
			}
			if (entryDescription != null && definition.locDescription != null)
			{
				entryDescription.text = LocManager.Instance.GetLocString(definition.locDescription.id);
			}
		}
		Singleton<OnboardingManager>.Instance.ViewCodex(entry.codexName);
		SetCodexButtonNewEntriesArt();
	}
}
