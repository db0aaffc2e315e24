/*
 * Keeps a scene-wide pool of floating text labels that rise and fade out. Start fills the pool
 * from a prefab. AddKicker reuses the first inactive label and stores that label's options in a
 * hashtable at the same index. Update moves and fades each active label until its alpha reaches
 * zero, which deactivates it and frees the slot. ClearAllKickers hides every label and drops its
 * options.
 */
using UnityEngine;
using System.Collections;

public class TextKickerGroup : MonoBehaviour
{
	/// <summary>
	/// These are keys for the per-label option table. Callers may pass SCROLL_SPEED as a float,
	/// PRESET_POSITION as an int index into presetPositions and OFFSET_POSITION as a Vector3, while
	/// AddKicker sets START_TIME itself.
	/// </summary>
	public enum Key
	{
		SCROLL_SPEED,
		PRESET_POSITION,
		START_TIME,
		OFFSET_POSITION
	}
	
	/// <summary>
	/// This is the pool size; when every label is active, AddKicker drops the new text.
	/// </summary>
	private static int MAX_KICKERS = 80;
	
	private static float TEXT_SCROLL_SPEED = 0.1f;
	private static float TEXT_ALPHA_SPEED = 1.2f;
	/// <summary>
	/// Fading starts 0.3 s after AddKicker, and alpha drops by 1.2 per second from 1, so a label
	/// vanishes about 1.13 s after it appears.
	/// </summary>
	private static float TEXT_ALPHA_DELAY = 0.3f;
	
	private static TextKickerGroup _instance;
	
	public static TextKickerGroup Instance
	{
		get { return _instance; }
	}
	
	private GameObject[] textKickers 		= new GameObject[MAX_KICKERS];
	private Hashtable[] textData			= new Hashtable[MAX_KICKERS];
	public GameObject[] presetPositions		= new GameObject[0];
	
	/// <summary>
	/// Half-width of the random jitter applied to each axis of a new label's position.
	/// </summary>
	private float positionOffsetRange		= 0.05f;
	
	void Awake()
	{
		_instance = this;
	}
	
	void Start ()
	{
		for (int i = 0; i < MAX_KICKERS; ++i)
		{
			GameObject prefab = (GameObject)Resources.Load("Prefabs/TextKickerLabel");
			if (prefab != null)
			{
				GameObject newLabelObject = NGUITools.AddChild(gameObject, prefab);
				if (newLabelObject != null)
				{
					newLabelObject.transform.localScale = prefab.transform.localScale;
					UILabel label = newLabelObject.GetComponent<UILabel>();
					if (label != null)
					{
						label.text = string.Empty;
						newLabelObject.SetActive(false);
						textKickers[i] = newLabelObject;
					}
				}
			}
		}
	}
	
	public void Update()
	{
		for (int i = 0; i < MAX_KICKERS; ++i)
		{
			if (textKickers[i].activeSelf)
			{
				// Move it up, if it should
				Vector3 position = textKickers[i].transform.position;
				float textScrollSpeed = TEXT_SCROLL_SPEED;
				// Hashtable returns null for a missing key, so any option that was not passed
				// falls back to its default.
				object textScrollSpeedObject = textData[i][Key.SCROLL_SPEED];
				if (textScrollSpeedObject != null)
				{
					textScrollSpeed = (float)textScrollSpeedObject;
				}
				
				object positionObject = textData[i][Key.PRESET_POSITION];
				if (positionObject != null)
				{
					// A preset position replaces the label's position every frame, so the label
					// tracks that object and the upward scroll does not build up over time.
					position = presetPositions[(int)positionObject].transform.position;
				}
				
				position.y += Time.deltaTime * textScrollSpeed;
				textKickers[i].transform.position = position;
				
				// This cast relies on AddKicker having stored START_TIME for every label it
				// activates.
				float textStartTime = (float)textData[i][Key.START_TIME];
				if (Time.time >= textStartTime)
				{
					// Fade it out slowly
					UILabel label = textKickers[i].GetComponent<UILabel>();
					Color color = label.color;
					color.a -= Time.deltaTime * TEXT_ALPHA_SPEED;
					label.color = color;
					if (label.color.a <= 0)
					{
						textKickers[i].SetActive(false);
					}
				}
			}
		}
	}
	
	public void AddKicker(Vector3 pos, float scale, string text, Color color, Hashtable data = null)
	{
		// Check if there's enough room to add it
		int foundIndex = -1;
		for(int i = 0; i < MAX_KICKERS; ++i)
		{
			if (textKickers[i].activeSelf == false)
			{
				foundIndex = i;
				break;
			}
		}
		
		// Found one to use?
		if (foundIndex >= 0)
		{
			Vector3 newPosition = textKickers[foundIndex].transform.position;
			newPosition.x = UnityEngine.Random.Range(pos.x - positionOffsetRange, pos.x + positionOffsetRange);
			newPosition.y = UnityEngine.Random.Range(pos.y - positionOffsetRange, pos.y + positionOffsetRange);
			newPosition.z = UnityEngine.Random.Range(pos.z - positionOffsetRange, pos.z + positionOffsetRange);
			textKickers[foundIndex].transform.position = newPosition;
			
			// Sets z to the parent's plane while keeping the randomized x and y.
			Vector3 localPosition = textKickers[foundIndex].transform.localPosition;
			localPosition.x = textKickers[foundIndex].transform.localPosition.x;
			localPosition.y = textKickers[foundIndex].transform.localPosition.y;
			localPosition.z = 0;
			textKickers[foundIndex].transform.localPosition = localPosition;
			
			Vector3 localScale = textKickers[foundIndex].transform.localScale;
			localScale.x = scale;
			localScale.y = scale;
			localScale.z = 1;
			textKickers[foundIndex].transform.localScale = localScale;
			
			if (textData[foundIndex] == null)
			{
				textData[foundIndex] = new Hashtable();
			}
			
			// Clearing the table drops options left over from the slot's previous label.
			textData[foundIndex].Clear();
			
			// Store any data passed in
			if (data != null)
			{
				foreach (DictionaryEntry entry in data)
				{
					textData[foundIndex][entry.Key] = entry.Value;
				}
			}
			
			// Check for special positions
			object offsetPositionObject = textData[foundIndex][Key.OFFSET_POSITION];
			if (offsetPositionObject != null)
			{
				// The offset is added in world units after the random placement.
				Vector3 offsetPosition = (Vector3)offsetPositionObject;
				textKickers[foundIndex].transform.position += offsetPosition;
			}
			
			// Store start fade time
			textData[foundIndex].Add(Key.START_TIME, Time.time + TEXT_ALPHA_DELAY);
			
			// Update the text
			UILabel label = textKickers[foundIndex].GetComponent<UILabel>();
			label.text = text;
			// Alpha is forced to 1 whatever the caller's color, because Update fades down from
			// there.
			color.a = 1;
			label.color = color;
			
			// Activate it
			textKickers[foundIndex].SetActive(true);	
		}
	}
	
	public void ClearAllKickers()
	{
		for(int i = 0; i < MAX_KICKERS; ++i)
		{
			textKickers[i].SetActive(false);
			textData[i] = null;
		}
	}
}
