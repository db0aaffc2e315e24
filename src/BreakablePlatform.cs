/*
 * Decides whether a GameObject's position falls inside an axis-aligned trigger box centred at this
 * object's position plus TriggerBoxOffset, and draws the pivot and that box in the editor.
 */
using UnityEngine;

public class BreakablePlatform: MonoBehaviour
{
    public Vector3 TriggerBoxSize = new Vector3(8.0f,7.0f,8.06f);
    public Vector3 TriggerBoxOffset = new Vector3(-0.5f,1.8f,-3.7f);

    void Start()
    {
    }

    void Update()
    {
    }

    /// <summary>
    /// A position passes when its distance from the box centre, on each axis, is at most half the
    /// box size, edges included. With the default x size of 8, any x offset up to 4 passes. A null
    /// object returns false.
    /// </summary>
    public bool ObjectAboveBreakablePlatform(GameObject testObject)
    {
        if ( testObject == null )
        {
		    return false;
	    }

        Vector3 boxPosition = transform.position + TriggerBoxOffset;

        Vector3 playerToBox = boxPosition - testObject.transform.position;

        if ( Mathf.Abs(playerToBox.x) <= TriggerBoxSize.x/2 && Mathf.Abs(playerToBox.y)<= TriggerBoxSize.y/2 && Mathf.Abs(playerToBox.z) <= TriggerBoxSize.z/2 )
        {
		    return true;
	    }

		return false;
	}

    /// <summary>
    /// The yellow sphere marks the pivot. The red cube is the same box the test uses.
    /// </summary>
    public void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(transform.position, 0.5f);

        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(transform.position + TriggerBoxOffset, TriggerBoxSize);
    }
}
