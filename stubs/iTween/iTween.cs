// Stand-in for iTween (tweens and Catmull-Rom path helpers). Tweens run frame by frame as a component on their target,
// easing as iTween does by default (easeOutExpo) and landing exactly on the end value.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	enum Kind { Value, Scale }

	Kind m_kind;
	float m_time = 1f;
	float m_elapsed;
	float m_fromValue;
	float m_toValue;
	Vector3 m_fromScale;
	Vector3 m_toScale;
	GameObject m_updateTarget;
	string m_onUpdate;
	GameObject m_completeTarget;
	string m_onComplete;
	object m_completeParams;

	/// <summary>Tweens a float from "from" to "to" over "time", sending "onupdate" with each value to "onupdatetarget"
	/// and then "oncomplete" with "oncompleteparams" to "oncompletetarget" (both targets default to this one).</summary>
	public static void ValueTo(GameObject target, Hashtable args)
	{
		iTween tween = Launch(target, Kind.Value);
		tween.m_fromValue = Convert.ToSingle(args["from"]);
		tween.m_toValue = Convert.ToSingle(args["to"]);
		if (args.Contains("time"))
		{
			tween.m_time = Convert.ToSingle(args["time"]);
		}
		tween.m_updateTarget = args.Contains("onupdatetarget") ? (GameObject)args["onupdatetarget"] : target;
		tween.m_onUpdate = args["onupdate"] as string;
		tween.m_completeTarget = args.Contains("oncompletetarget") ? (GameObject)args["oncompletetarget"] : target;
		tween.m_onComplete = args["oncomplete"] as string;
		tween.m_completeParams = args["oncompleteparams"];
	}

	public static void ScaleTo(GameObject target, Vector3 scale, float time)
	{
		iTween tween = Launch(target, Kind.Scale);
		tween.m_fromScale = target.transform.localScale;
		tween.m_toScale = scale;
		tween.m_time = time;
	}

	// A new scale tween replaces one still running on the target, as iTween's conflict check does; value tweens
	// never conflict, so several run side by side.
	static iTween Launch(GameObject target, Kind kind)
	{
		foreach (iTween running in target.GetComponents<iTween>())
		{
			if (kind == Kind.Scale && running.m_kind == kind)
			{
				Destroy(running);
				running.enabled = false;
			}
		}
		iTween tween = target.AddComponent<iTween>();
		tween.m_kind = kind;
		return tween;
	}

	void Update()
	{
		m_elapsed += Time.deltaTime;
		bool done = m_time <= 0f || m_elapsed >= m_time;
		float eased = done ? 1f : 1f - Mathf.Pow(2f, -10f * m_elapsed / m_time);
		if (m_kind == Kind.Scale)
		{
			transform.localScale = m_fromScale + (m_toScale - m_fromScale) * eased;
		}
		else if (m_onUpdate != null && m_updateTarget != null)
		{
			m_updateTarget.SendMessage(m_onUpdate, m_fromValue + (m_toValue - m_fromValue) * eased, SendMessageOptions.DontRequireReceiver);
		}
		if (done)
		{
			enabled = false;
			if (m_onComplete != null && m_completeTarget != null)
			{
				m_completeTarget.SendMessage(m_onComplete, m_completeParams, SendMessageOptions.DontRequireReceiver);
			}
			Destroy(this);
		}
	}

	public static Vector3 PointOnPath(Transform[] path, float percent)
	{
		return PointOnPath(Positions(path), percent);
	}

	public static Vector3 PointOnPath(Vector3[] path, float percent)
	{
		return Interpolate(ControlPoints(path), percent);
	}

	/// <summary>The length of the smoothed path, summed over 20 steps per control point.</summary>
	public static float PathLength(Transform[] path)
	{
		Vector3[] points = ControlPoints(Positions(path));
		int steps = path.Length * 20;
		float length = 0f;
		Vector3 previous = Interpolate(points, 0f);
		for (int i = 1; i <= steps; i++)
		{
			Vector3 current = Interpolate(points, (float)i / steps);
			length += Vector3.Distance(previous, current);
			previous = current;
		}
		return length;
	}

	/// <summary>Editor gizmo drawing: nothing to draw here.</summary>
	public static void DrawPath(Transform[] path, Color color)
	{
	}

	static Vector3[] Positions(Transform[] path)
	{
		var points = new Vector3[path.Length];
		for (int i = 0; i < path.Length; i++)
		{
			points[i] = path[i].position;
		}
		return points;
	}

	// The path with a mirrored extra point at each end; a path ending where it starts wraps round instead.
	static Vector3[] ControlPoints(Vector3[] path)
	{
		var points = new Vector3[path.Length + 2];
		Array.Copy(path, 0, points, 1, path.Length);
		int last = points.Length - 1;
		points[0] = points[1] + (points[1] - points[2]);
		points[last] = points[last - 1] + (points[last - 1] - points[last - 2]);
		if (points[1] == points[last - 1])
		{
			points[0] = points[last - 2];
			points[last] = points[2];
		}
		return points;
	}

	// Catmull-Rom over the section that percent falls in.
	static Vector3 Interpolate(Vector3[] points, float percent)
	{
		int sections = points.Length - 3;
		int section = Math.Min((int)Math.Floor(percent * sections), sections - 1);
		float u = percent * sections - section;
		Vector3 a = points[section];
		Vector3 b = points[section + 1];
		Vector3 c = points[section + 2];
		Vector3 d = points[section + 3];
		return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u)
			+ (2f * a - 5f * b + 4f * c - d) * (u * u)
			+ (-a + c) * u
			+ 2f * b);
	}
}
