using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class AnimatedFill : MonoBehaviour 
{
	private UISprite					m_sprite;
	public	float 						fillAmount;
	public	bool						invert;

	// Use this for initialization
	void Start () 
	{
		m_sprite						= GetComponent<UISprite>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Both fields are copied to the sprite every frame, so they can be driven by animation or
		// other scripts.
		m_sprite.fillAmount				= fillAmount;
		m_sprite.invert					= invert;
	}
}
