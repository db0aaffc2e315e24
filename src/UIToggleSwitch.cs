/*
 * Drives a two-state switch drawn as a fill bar with a sliding thumb. A tap flips the state, while
 * a drag moves the bar with the pointer and the side of the bounds center decides the state on
 * release. Toggle shows onObject or offObject, sets the bar full or empty, and raises OnSwitch.
 * onstyle picks whether on is the right or left end.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIToggleSwitch : MonoBehaviour
{
	#region Var
	public UIWidget thumb;
	public UISprite foreground;
	public delegate void OnValueChange(bool on);
	public OnValueChange OnSwitch;
	public float barValue;
	public GameObject onObject;
	public GameObject offObject;
	Transform _transform;
	Bounds _bounds;
	Bounds _thumbBounds;
	Vector3 _thumbPos;
	bool _bOn;
	bool _bDragged;
	public OnStyle onstyle = OnStyle.Right;
	public enum OnStyle
	{
		Left,
		Right,
	}

	public bool On
	{
		get
		{
			return _bOn;
		}
	}
	#endregion
	
	public void Start ()
	{
		Initialize();
		// OnDrag and OnPress use _transform, so Start must run before input arrives.
		_transform = transform;
		Toggle(_bOn); // refresh display object in case it was changed prior
	}
	
	#region OnAction
	
	public void Toggle(bool on)
	{
		_bOn = on;
		if(onObject)
		{
			onObject.SetActive(_bOn);
		}
		if(offObject)
		{
			offObject.SetActive(!_bOn);
		}
		
		// With Right style, on gives 1 and off gives 0. Left style reverses this.
		barValue = (on == (onstyle == OnStyle.Right)) ? 1f : 0f;
		UpdateVisuals();
		if(OnSwitch != null) OnSwitch(_bOn);
	}
	
	public void OnDrag(Vector2 drag)
	{
		Vector3 point = _transform.InverseTransformPoint(UICamera.lastHit.point);
		// Turns the pointer x into a fraction of the foreground width. For example, bounds min -50
		// and size 100 with a point at 25 give 0.75, and points outside are clamped.
		barValue = (point.x - _bounds.min.x)/_bounds.size.x;
		barValue = Mathf.Clamp(barValue, 0f, 1f);
		UpdateVisuals ();
		
		_bDragged = true;
	}
	
	public void OnPress (bool isDown) 
	{
		if(!isDown)
		{
			if(_bDragged)
			{
				// using the bounds center handle this like a slider
				Vector3 point = _transform.InverseTransformPoint(UICamera.lastHit.point);
				// Left of center means on here, and Right style inverts that.
				bool on = point.x < _bounds.center.x;
				if(onstyle == OnStyle.Right)
				{
					on = !on;
				}
				Toggle(on);
			}
			else
			{
				Toggle(!_bOn);
			}
			_bDragged = false;
		}
		else
		{
			// switch components on touch down instantly
			if(onObject)
			{
				// Both objects stay hidden while pressed, and Toggle shows one again on release.
				onObject.gameObject.SetActive(false);
			}
			if(offObject)
			{
				offObject.gameObject.SetActive(false);
			}
		}
	}

	#endregion
	void Initialize ()
	{
		if(foreground != null)
		{
			_bounds = NGUIMath.CalculateRelativeWidgetBounds(transform, foreground.transform);
		}
		if(thumb != null)
		{
			_thumbPos = thumb.transform.localPosition;
			_thumbBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, thumb.transform);
		}
	}
	
	void UpdateVisuals ()
	{
		if(foreground)
		{
			foreground.fillAmount = barValue;
			if(thumb)
			{
				// The thumb center travels inside the bar. For example, with bar min -50 and width
				// 100 and a thumb 20 wide, value 0 gives x -40 and value 1 gives x 40.
				_thumbPos.x = _bounds.min.x + _thumbBounds.extents.x  + (_bounds.size.x - _thumbBounds.size.x) * barValue;
				thumb.transform.localPosition = _thumbPos;
			}
		}
	}
}
