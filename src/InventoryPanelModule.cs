/*
 * Locks and unlocks inventory rows named locked_row_1 to locked_row_3, where an active row covers
 * its locked slots, and routes their button messages to one target.
 */
using UnityEngine;

// Inventory Panel Module
public class InventoryPanelModule : ModuleContext
{
	public void SetLockedRowsGameObject(GameObject go)
	{
		GetElement("locked_row_1", true).GetComponent<UIButtonMessage>().target = go;
		GetElement("locked_row_2", true).GetComponent<UIButtonMessage>().target = go;
		GetElement("locked_row_3", true).GetComponent<UIButtonMessage>().target = go;
	}

	//pass a value 1,2 or 3
	public void UnlockInventorySlot(int inventorySlot)
	{
		// The row name is built from the number, and a null lookup is skipped.
		GameObject row = GetElement("locked_row_" + inventorySlot.ToString(), true);
		if(row != null)
		{
			row.SetActive(false);
		}
	}

	//pass a value 1,2,3
	public void LockInventorySlot(int inventorySlot)
	{
		GameObject row = GetElement("locked_row_" + inventorySlot.ToString(), true);
		if(row != null)
		{
			row.SetActive(true);
		}
	}
}
