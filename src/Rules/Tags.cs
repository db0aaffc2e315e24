using System;
using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// A set of tag names, written in the data as a comma separated list.
	/// </summary>
	public class Tags : HashSet<string>
	{
		public Tags()
		{
		}

		public Tags(string list)
		{
			foreach (string tag in list.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				Add(tag.Trim());
			}
		}
	}
}
