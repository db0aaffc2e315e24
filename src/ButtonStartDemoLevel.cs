/*
 * When clicked, stores the chosen scene definition and host character in session data, equips that
 * character definition's creation loot on the inventory player, then moves to the prototype scene.
 */
using UnityEngine;

public class ButtonStartDemoLevel : MonoBehaviour {
	public string levelName = "level01";
	public string ObjectDefinition = "ultraMarine";
	
	void Start(){
		UIEventListener.Get(gameObject).onClick += ButtonClick;
	}
	
	private void ButtonClick(GameObject go){
		Singleton<GameManager>.Instance.SessionData.sceneDefinitionName = levelName;
		Singleton<GameManager>.Instance.SessionData.characterData["host"] = ObjectDefinition;
		
		System.Collections.Generic.List<string> definitions;
		System.Collections.Generic.List<Rules.ComplexLootResult> results;
		Rules.Object objectDefinition = Rules.RulesManager.Instance().GetByName<Rules.Object>(ObjectDefinition, true);
		WargearManager wargear = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject.GetComponent<WargearManager>();
		// The loot is rolled once for the character definition. The out lists of definitions and
		// results are not used here.
		wargear.EquipWargear(objectDefinition.lootOnCreation.Execute(1, objectDefinition, out definitions, out results), null);
		
		Singleton<GameManager>.Instance.TransitionScene("1. prototype_level");
	}
}
