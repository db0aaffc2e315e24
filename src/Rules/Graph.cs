using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// A curve through points (x[i], y[i]), x ascending, eased between neighbours by the named
	/// ease; flat before the first point and after the last.
	/// </summary>
	public class Graph : RuleObject
	{
		public List<float> x = new List<float>();
		public List<float> y = new List<float>();
		public string ease = "Linear";

		public float Evaluate(float level, object obj)
		{
			if (x.Count == 0)
				return 0f;
			if (level <= x[0])
				return y[0];

			for (int i = 1; i < x.Count; ++i)
			{
				if (level <= x[i])
				{
					float t = (level - x[i - 1]) / (x[i] - x[i - 1]);
					t = RulesManager.instance.EaseFunctionCallbacks.Evaluate(ease, t);
					return y[i - 1] + (y[i] - y[i - 1]) * t;
				}
			}
			return y[y.Count - 1];
		}
	}
}
