using UnityEngine;

namespace Rules
{
	/// <summary>
	/// A child object (bone) of a character, found by name.
	/// </summary>
	public class Bone
	{
		public string name;

		public GameObject Execute(GameObject target)
		{
			return RulesManager.instance.callbacks.FindChildWithName(target, name) as GameObject;
		}
	}
}
