/*
 * Toggles a popup's visuals for the inventory while the first category's filtered list is empty.
 * In that state Update hooks ButtonClicked once onto the press trigger of a child inventory item.
 * A press sets makeActive, the next Update shows the visuals, and a later left mouse press hides
 * them. Once the filtered list has items, the popup hides, unhooks and disables itself.
 */
using System.Collections.Generic;

using UnityEngine;
using TalviNia;

public class CompanionPopup : MonoBehaviour
{
    public InventoryComponentHandler componentHandler;
    public GameObject visuals;
    public BoxCollider compainionDescriptionButtonCollider;
    EventDelegate buttonClickedDelegate;
    bool buttonEventAdded;

    UIEventTrigger itemUIEventTrigger;
    bool makeActive;

    void Start()
    {
        visuals.SetActive(false);
        buttonClickedDelegate = new EventDelegate(ButtonClicked);
    }

    void Update()
    {
        if (componentHandler.categories[0].FilteredItemStatuses.Count > 0)
        {
            visuals.SetActive(false);
            // Disabling the component stops Update, so this teardown runs once unless it is
            // enabled again.
            this.enabled = false;
            makeActive = false;
            compainionDescriptionButtonCollider.enabled = false;
            if (buttonEventAdded)
            {
                itemUIEventTrigger.onPress.Remove(buttonClickedDelegate);
                buttonEventAdded = false;
            }
        }
        else
        {
            InventoryItemModule inventoryItemModule = gameObject.GetComponentInChildren<InventoryItemModule>();
            if (null != inventoryItemModule)
            {
                itemUIEventTrigger = inventoryItemModule.gameObject.GetComponent<UIEventTrigger>();
                if (null != itemUIEventTrigger && !buttonEventAdded)
                {
                    itemUIEventTrigger.onPress.Add(buttonClickedDelegate);
                    buttonEventAdded = true;
                }
            }

        }

        // Showing waits for Update and uses up makeActive; the else-if keeps a mouse press in the
        // showing frame from hiding it at once.
        if (makeActive && !visuals.activeInHierarchy)
        {
            visuals.SetActive(true);
            makeActive = false;
        }
        else if (Input.GetMouseButtonDown(0))
        {
            visuals.SetActive(false);

        }
    }

    public void ButtonClicked()
    {
        if (!visuals.activeInHierarchy)
        {
            makeActive = true;
        }
    }
}
