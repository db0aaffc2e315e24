/*
 * Editor gizmo that draws a coloured marker and a text label, either at a fixed point or at a
 * fractional position along a spline. Each static Create makes a new GameObject, attaches this
 * component and calls the matching Initialize. OnDrawGizmos takes the spline form whenever a
 * spline was set.
 */
using UnityEngine;

/// <summary>
/// Ceates a TextGizmo for a given spline position.
/// </summary>
class SplineGizmoHelper : MonoBehaviour
{
    private Vector3 m_explicitPosition;

    private float m_percent;
    private Spline m_spline;

    private string m_text;
    private Color m_color;

    public void Initialize(Vector3 position, string text, Color color)
    {
        m_explicitPosition = position;
        m_text = text;
        m_color = color;
    }

    public void Initialize(Spline spline, float percent, string text, Color color)
    {
        m_spline = spline;
        m_percent = percent;
        m_text = text;
        m_color = color;
    }

    public static GameObject Create(Vector3 position, string text, Color color)
    {
        GameObject huh = new GameObject("SplineGizmo " + text);
        SplineGizmoHelper comp = huh.AddComponent<SplineGizmoHelper>();
        comp.Initialize(position, text, color);
        return huh;
    }

    public static GameObject Create(Spline spline, float percent, string text, Color color)
    {
        GameObject huh = new GameObject("SplineGizmo " + text);
        SplineGizmoHelper comp = huh.AddComponent<SplineGizmoHelper>();
        comp.Initialize(spline, percent, text, color);
        return huh;
    }

    void OnDrawGizmos()
    {
        Vector3 left, right;
        if (m_spline != null)
        {
            // The percent is clamped to 0..1, and a second sample 0.1 further along gives the
            // local path direction. Its cross product with world up is a horizontal perpendicular,
            // used to draw a 4-unit tick across the path with the label at one end.
            m_percent = Mathf.Clamp(m_percent, 0.0f, 1.0f);
            left = iTween.PointOnPath(m_spline.m_controlPoints, m_percent);
            Vector3 yipeer = iTween.PointOnPath(m_spline.m_controlPoints, m_percent + 0.1f);
            Vector3 dir = (yipeer - left).normalized;
            Vector3 ahead = left;
            right = left;

            Vector3 cross = Vector3.Cross(dir, Vector3.up);

            ahead += cross * 2.0f;
            right -= cross * 2.0f;
            Gizmos.DrawLine(left, ahead);
        }
        else
        {
            // Without a spline the marker is a one-unit vertical line rising from the point, with
            // the label at its top.
            left = m_explicitPosition;
            right = left;
            right.y++;
        }

        Gizmos.color = m_color;
        Gizmos.DrawLine(left, right);

        TextGizmo.Draw(right, m_text);
    }
}
