using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns ordered control points into an iTween curve and samples it every 0.01 of the path
/// parameter, so a moving point can be matched to its nearest sample.
/// </summary>
public class Spline : MonoBehaviour
{
    private const float DIST_CALC_GRANULARITY = 0.01f;
    public Transform[] m_controlPoints = new Transform[0];
    public string generatedName;
    public bool m_draw = true;
    public bool m_findControlPointsByChildren;
    public Color m_controlPointColour = Color.blue;
    protected float m_pathLength;
    protected float m_startToEndNodeDistance;
    protected float m_pathDistanceSqr;
    protected Vector3 m_splineDirection = Vector3.zero;
    private int m_maxNumSplinePointsTravelledPerFrame;

    // Fields to be cached and expire once per frame
    private Vector3 frameCachedPoint = Vector3.zero;
    private Vector3 frameCachedClosest = Vector3.zero;
    private int frameCachedClosestIndex = -1;
    private float frameCachedPercent;

    // Points along the path that are used to calculate percentages. IE.
    // How far along the path is a given point. Careful! The closest point in this collection
    // might not be the closest point on the actual spline since this is an approximation used
    // for performance. Use this only if optimization is needed.
    protected List<Vector3> m_cachedDistancePoints;

    /// <summary>
    /// Gets the points along the path that are used to calculate percentages. IE.
    /// How far along the path is a given point. Careful! The closest point in this collection
    /// might not be the closest point on the actual spline since this is an approximation.
    /// </summary>
    /// <returns>
    /// A list of cached distance points.
    /// </returns>
    public List<Vector3> GetCachedDistancePoints()
    {
        // If we haven't run initialize yet then run this now
        if (m_cachedDistancePoints == null)
            CalculateCachedDistancePoints();
        return m_cachedDistancePoints;
    }

    public float PathLength
    {
        get
        {
            // In the editor the length is recomputed on every read so moved control points show
            // up; in a player it is computed once and kept while non-zero.
            if (Application.isEditor)
            {
                if (m_controlPoints.Length >= 2)
                    m_pathLength = iTween.PathLength(m_controlPoints);
            }
            else
            {
                if (m_pathLength == 0 && m_controlPoints.Length >= 2)
                    m_pathLength = iTween.PathLength(m_controlPoints);
            }

            return m_pathLength;
        }
    }

    public float StartToEndNodeDistance { get { return m_startToEndNodeDistance; } }
    public float StartToEndNodeDistanceSqr { get { return m_pathDistanceSqr; } }

    public Vector3 PathDirection { get { return m_splineDirection; } }

    public void Start()
    {
        Initialize();
    }

    public void Initialize()
    {
        if (m_controlPoints.Length <= 0)
            return;

        generatedName = " " + m_controlPoints[0].transform.position.x + m_controlPoints[0].transform.position.y;
        if (m_controlPoints.Length >= 2)
            generatedName += "" + m_controlPoints[1].transform.position.x + m_controlPoints[1].transform.position.y;
        m_splineDirection = m_controlPoints[m_controlPoints.Length - 1].position - m_controlPoints[0].position;

        if (m_controlPoints.Length >= 2)
            m_pathLength = iTween.PathLength(m_controlPoints);
        else
            m_pathLength = m_splineDirection.magnitude;

        m_startToEndNodeDistance = m_splineDirection.magnitude;
        m_pathDistanceSqr = m_splineDirection.sqrMagnitude;

        // Normalise only after the magnitude and squared magnitude have been taken from the raw
        // start-to-end vector.
        m_splineDirection.Normalize();

        // Samples are built once only, so control points moved after this do not refresh them.
        if (m_cachedDistancePoints == null)
            CalculateCachedDistancePoints();

        // Caps how many samples one search may look ahead: a length of 100 gives ceil(1.85 / 1) =
        // 2 and a length of 10 gives ceil(18.5) = 19.
        m_maxNumSplinePointsTravelledPerFrame = Mathf.CeilToInt(1.85f / (m_pathLength * DIST_CALC_GRANULARITY));
    }

    private void CalculateCachedDistancePoints()
    {
        Vector3[] controlPoints = new Vector3[m_controlPoints.Length];
        for (int i = 0; i < m_controlPoints.Length; ++i)
            controlPoints[i] = m_controlPoints[i].position;

        m_cachedDistancePoints = new List<Vector3>();
        // Accumulated float steps give about 100 samples, and sample i sits near parameter i *
        // 0.01.
        for (float p = 0; p <= 1; p += DIST_CALC_GRANULARITY)
            m_cachedDistancePoints.Add(iTween.PointOnPath(controlPoints, p));
    }

    /// <summary>
    /// Searches only from splineIndex up to the per-frame cap, so callers pass the last returned
    /// index. Returns -1 when splineIndex is past the last sample. pathPercent is a 0 to 1
    /// parameter fraction, e.g. index 40 gives 0.4.
    /// </summary>
    public int GetClosestPointOnPath(Vector3 point, int splineIndex, out Vector3 closestPoint, out float pathPercent)
    {
        closestPoint = Vector3.zero;
        pathPercent = 0;
        float closestDist = float.MaxValue;
        int retIndex = -1;

        // If we haven't run initialize yet then run this now
        if (m_cachedDistancePoints == null)
            CalculateCachedDistancePoints();

        // The cache is keyed on the point alone, so a repeated point returns the earlier result
        // whatever splineIndex is. Before any search, the origin matches the initial cache.
        if (point.Equals(frameCachedPoint))
        {
            closestPoint = frameCachedClosest;
            pathPercent = frameCachedPercent;
            return frameCachedClosestIndex;
        }

        float pathCount = splineIndex * DIST_CALC_GRANULARITY;
        int upperLimit = Mathf.Min(splineIndex + m_maxNumSplinePointsTravelledPerFrame, m_cachedDistancePoints.Count - 1);

        for (int j = splineIndex; j <= upperLimit; ++j)
        {
            Vector3 p = m_cachedDistancePoints[j];
            float sqrDist = (p - point).sqrMagnitude;
            // Strict comparison keeps the earliest index when distances tie.
            if (sqrDist < closestDist)
            {
                closestDist = sqrDist;
                closestPoint = p;
                pathPercent = pathCount;
                retIndex = j;
            }

            pathCount += DIST_CALC_GRANULARITY;
        }

        // Update the frame cache
        frameCachedPoint = point;
        frameCachedClosest = closestPoint;
        frameCachedPercent = pathPercent;
        frameCachedClosestIndex = retIndex;

        return retIndex;
    }

    /// <summary>
    /// Reads the stored length rather than PathLength. 25 of 100 gives 0.25, and any distance past
    /// the end gives 100.
    /// </summary>
    public float GetPercentage(float distance)
    {
        if (distance > m_pathLength)
            return 100;

        return distance / m_pathLength;
    }

    public virtual void OnDrawGizmos()
    {
        // This code is only here because I don't want to write an editor for these guys
        // to have their children as control points in order. Hack for the win.
        if (!Application.isPlaying)
        {
            if (m_findControlPointsByChildren)
            {
                List<Transform> childrenControlPoints = new List<Transform>();
                foreach (Transform child in transform)
                    childrenControlPoints.Add(child);

                // Child names must parse as floats or Convert.ToSingle throws. Children are then
                // renamed 0..n-1 and the flag cleared, so this runs once.
                childrenControlPoints.Sort((t1, t2) =>
                {
                    float t1F = System.Convert.ToSingle(t1.name);
                    float t2F = System.Convert.ToSingle(t2.name);

                    if (t1F < t2F)
                        return -1;
                    else if (t1F > t2F)
                        return 1;
                    else
                        return 0;
                });

                m_controlPoints = childrenControlPoints.ToArray();
                for (int i = 0; i < m_controlPoints.Length; ++i)
                    m_controlPoints[i].gameObject.name = i.ToString();

                m_findControlPointsByChildren = false;
            }
        }

        bool draw = m_draw;
        // If we're playing the game with a game manager see if we want to draw the splines
        if (Application.isPlaying && Singleton<GameManager>.Instance != null && !Singleton<GameManager>.Instance.Debug.debugDrawSplines)
            draw = false;

        if (draw)
            iTween.DrawPath(m_controlPoints, m_controlPointColour);
    }
}
