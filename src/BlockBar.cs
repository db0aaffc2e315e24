/*
 * Shows a small block bar above a character while its Block modifier is active, and hides the
 * character's green health bar for that time. Start loads the widget, parents it under the
 * HealthBarManager and finds a head or centre-root bone to follow. Update reads the Block and
 * BlockValue modifiers each frame and shows or hides the widget. While the widget is visible,
 * Update sets the slider to the share of block value still left and places the widget over the
 * bone.
 */
using UnityEngine;
using Rules;
using Utilities.Objects;
using Utilities.Gameplay;
using Elements = Utilities.Objects.ElementsDefinition.Elements;

public class BlockBar : MonoBehaviour {	
	public GameObject blockBarPrefab;
	public GameObject blockBarWidget;
	private UISlider blockBarSlider;
	public Vector3 positionOffset = new Vector3(-1.1f, 1.5f, 0);
	private HealthBar healthBar;
	private GameObject headBone;
	private CombatData combatData;
	private bool blockActive = false;
	private float blockValue = 1;
	
	// Use this for initialization
	void Start () {
		if(HealthBarManager.Instance != null){
			blockBarPrefab = (GameObject) Resources.Load("Prefabs/BlockBarSmall");
			blockBarWidget = Instantiate(blockBarPrefab) as GameObject;
			blockBarSlider = blockBarWidget.GetComponent<UISlider>();
			blockBarWidget.SetActive(false);
			
			blockBarWidget.transform.parent = HealthBarManager.Instance.transform;
			blockBarWidget.transform.localScale = blockBarPrefab.transform.localScale;
			
			headBone = GetComponent<CharacterManager>().FindBoneGameObject("Head_joint");
			if(headBone == null){
				headBone = GetComponent<CharacterManager>().FindBoneGameObject("CenterRoot_joint");
			}
		
			combatData = GetComponent<CombatData>();
			
			healthBar = GetComponent<HealthBarGreen>();
		}else{
			// Without a HealthBarManager no widget is created, so disabling the component keeps
			// Update from touching a null widget.
			enabled = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Missing combat data or rules disables the component for good, since nothing here turns
		// it back on.
		if(combatData == null || combatData.rulesMixin == null){
			enabled = false;
			return;
		}
		
		blockActive = combatData.rulesMixin.GetModifier(ModifierType.Block) > 0;
		blockValue = combatData.rulesMixin.GetModifier(ModifierType.BlockValue);
		
		if(!blockBarWidget.activeSelf){
			// The bar appears only while block value exceeds the damage taken while blocking. For
			// example, with value 50 and damage 20 it shows, and once damage reaches 50 it hides.
			if(combatData.IsAlive && blockActive && blockValue > combatData.m_damageWhileBlocking){
				blockBarWidget.SetActive(true);
			
				if(healthBar != null){
					healthBar.isHidden = true;
				}
			}
		}else{
			if(!combatData.IsAlive || !blockActive || blockValue <= combatData.m_damageWhileBlocking){
				blockBarWidget.SetActive(false);
			
				if(healthBar != null){
					healthBar.isHidden = false;
				}
			}else{
				// The slider shows the fraction of block left. For example, (50 - 20) / 50 = 0.6.
				blockBarSlider.sliderValue = ((float)blockValue - combatData.m_damageWhileBlocking)/((float)blockValue);
				blockBarWidget.transform.position = Utilities.WorldObjectHelpers.ConvertWorldPosToUIPos(headBone.transform.position + positionOffset);
				// Z is zeroed after the world-to-UI conversion so the widget stays in the UI
				// plane.
				blockBarWidget.transform.localPosition = new Vector3(blockBarWidget.transform.localPosition.x, blockBarWidget.transform.localPosition.y, 0);
			}
		}
	}
}
