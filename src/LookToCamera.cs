/*
 * Turns this object each frame to face the main camera found at Start; without one it stays put.
 */
using UnityEngine;

public class LookToCamera : MonoBehaviour {

    private Camera m_target;

    private void Start()
    {
        m_target = Camera.main;
    }

    private void Update()
    {
        if( m_target != null )
        {
            this.gameObject.transform.LookAt( m_target.transform );
        }
    }	
}
