/*
 * Fills and shows the title and value labels of one item attribute row.
 */
using UnityEngine;

public class ItemAttributeModule : ModuleContext {

	public void SetAttributes(string title, string value)
	{
		UILabel label = GetLabel("title");
		label.gameObject.SetActive(true);
		if(label != null)
		{
			label.text = title;
		}
		UILabel valueLbl = GetLabel("value");
		valueLbl.gameObject.SetActive(true);
		if(valueLbl != null)
		{
			valueLbl.text = value;
		}
	}
}
