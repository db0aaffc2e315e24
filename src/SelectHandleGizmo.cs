/*
 * Draws an editor gizmo at the object's position in the chosen shape and colour, so the object can
 * be seen and picked in the Scene view.
 */
using UnityEngine;

public class SelectHandleGizmo : MonoBehaviour {
    public enum HandleType
    {
        Cube,
        Sphere,
        WireCube,
        WireSphere
    }
    public Color handleColor = Color.yellow;
    public float handleRadius = 0.5f;
    public HandleType handleType = HandleType.Sphere;
    public bool drawSelectionHandle = true;

    public void OnDrawGizmos()
    {
        Gizmos.color = handleColor;

        if (handleType == HandleType.Sphere)
        {
            Gizmos.DrawSphere(transform.position, handleRadius);
        }
        else if (handleType == HandleType.Cube)
        {
            // Each cube side is 2 × handleRadius, matching the sphere's diameter; radius 0.5 gives
            // a 1-unit cube.
            Gizmos.DrawCube(transform.position, new Vector3(handleRadius * 2f, handleRadius * 2f, handleRadius * 2f));
        }
        else if (handleType == HandleType.WireSphere)
        {
            // drawSelectionHandle affects only the wire shapes, adding a solid marker at a quarter
            // of the size, e.g. radius 0.125 for radius 0.5.
            if (drawSelectionHandle)
            {
                Gizmos.DrawSphere(transform.position, handleRadius * 0.25f);
            }
            Gizmos.DrawWireSphere(transform.position, handleRadius);
        }
        else if (handleType == HandleType.WireCube)
        {
            if (drawSelectionHandle)
            {
                Gizmos.DrawCube(transform.position, new Vector3(handleRadius * 2f * 0.25f, handleRadius * 2f * 0.25f, handleRadius * 2f * 0.25f));
            }
            Gizmos.DrawWireCube(transform.position, new Vector3(handleRadius * 2f, handleRadius * 2f, handleRadius * 2f));
        }
    }
}
