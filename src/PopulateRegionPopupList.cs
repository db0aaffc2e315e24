/*
 * Fills the region drop-down with localized names of regionLocIDs. It keeps a map from each shown
 * name back to its ID, and the label starts on the northAmerica string.
 */
using UnityEngine;
using Rules;
using System.Collections.Generic;
using TalviNia;

public class PopulateRegionPopupList : MonoBehaviour
{
	public UILabel currentRegionLabel;
	public UIPopupList regionPopupList;
	public GameObject guildCreatePopup;
	
	public Dictionary<string, string> locIDLookup = new Dictionary<string, string>();
	public string[] regionLocIDs = new string[0]; 
	
	private void Start () {
		regionPopupList.items.Clear();

		for (int i = 0, imax = regionLocIDs.Length; i < imax; ++i)
		{
			string locID = regionLocIDs[i];
			string locString = LocManager.Instance.GetLocString(locID);
			// Add throws if two IDs localize to identical text.
			locIDLookup.Add(locString, locID);
			
			regionPopupList.items.Add(locString);
		}
		
		string value = LocManager.Instance.GetLocString("northAmerica");
		currentRegionLabel.text = value;
	}

	private void Update ()
	{
		
	}
	
	public void OnSelectionChange(string localized)
	{
	}
}
