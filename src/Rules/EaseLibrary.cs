using System;
using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// Easing curves by name, each mapping 0..1 to 0..1; graphs use them between their points.
	/// </summary>
	public class EaseLibrary
	{
		Dictionary<string, Func<float, float>> m_functions = new Dictionary<string, Func<float, float>>()
		{
			{ "Linear", t => t },
			{ "Step", t => t < 1f ? 0f : 1f },
			{ "EaseInQuad", t => t * t },
			{ "EaseOutQuad", t => t * (2f - t) },
			{ "EaseInOutQuad", t => t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t },
			{ "EaseInCubic", t => t * t * t },
			{ "EaseOutCubic", t => 1f - (1f - t) * (1f - t) * (1f - t) },
			{ "SmoothStep", t => t * t * (3f - 2f * t) },
		};

		/// <summary>
		/// The eased value of t; an unknown name eases linearly.
		/// </summary>
		public float Evaluate(string name, float t)
		{
			Func<float, float> function;
			if (string.IsNullOrEmpty(name) || !m_functions.TryGetValue(name, out function))
				return t;
			return function(t);
		}
	}
}
