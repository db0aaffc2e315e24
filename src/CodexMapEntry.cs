using UnityEngine;

/// <summary>
/// One entry of the codex popup, named like the codex it shows ("<object>_codex"); it describes
/// the rules object of the name before "_codex". Locked entries show greyed out.
/// </summary>
public class CodexMapEntry : MonoBehaviour
{
	public string codexName;
	public bool unLocked;
	public Rules.Object codexObjectDefinition;

	void Awake()
	{
		if (string.IsNullOrEmpty(codexName))
		{
			codexName = gameObject.name;
		}
		string objectName = codexName.EndsWith("_codex") ? codexName.Substring(0, codexName.Length - "_codex".Length) : codexName;
		codexObjectDefinition = Rules.RulesManager.Instance().GetByName<Rules.Object>(objectName, false);
		unLocked = Singleton<OnboardingManager>.Instance.IsCodexUnlocked(codexName);
	}

	void OnClick()
	{
		if (unLocked)
		{
			CodexManager.Instance.ShowEntry(this);
		}
	}
}
