/*
 * Lets gear on the inventory player model be swapped by editing public slot names, such as in the
 * inspector. Start reads the model's current equipment and fills each private current and public
 * requested pair from it. It then builds the combined model and turns the model to face the
 * camera. Update then compares each requested name with its current one every frame and calls
 * SwapGear, which equips the item and rebuilds the model. Start must run first, since SwapGear
 * relies on the cached model and wargear manager.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Rules;

public class CharacterTestbed : ScreenContext
{
    private GameObject m_playerModel = null;

    /// <summary>
    /// Each slot has a private name for what is equipped and a public name for what is wanted; any
    /// difference between the two triggers a swap in Update.
    /// </summary>
    private string currentHead      = null; public string head      = null;
    private string currentUpperBody = null; public string upperBody = null;
    private string currentLowerBody = null; public string lowerBody = null;

    private string currentOffhandWeapon  = null; public string offhandWeapon  = null;
    private string currentMainhandWeapon = null; public string mainhandWeapon = null;

    private string currentAccessory      = null; public string accessory      = null;
    private string currentCompanion      = null; public string companion      = null;

    private WargearManager m_playerWargearManager = null;

    public override void Start()
    {
        base.Start();

        m_playerModel = GameManager.Instance.SessionData.InventoryPlayerObject;
        m_playerWargearManager = m_playerModel.GetComponent<WargearManager>();
        
        string[] equipment = m_playerWargearManager.EquipmentModule.GetEquipmentList();
        for (int i=0; i<equipment.Length; ++i)
        {
            // Each item is sorted by its first rule slot only. Items whose first slot matches none
            // of the cases are ignored, and a later item for the same slot overwrites an earlier
            // one.
            Wargear wargear = (Wargear)RulesManager.Instance().GetByName(equipment[i], typeof(Wargear));
            switch(wargear.slots[0].slot)
            {
                case "Mainhand":    currentMainhandWeapon = equipment[i];  mainhandWeapon = currentMainhandWeapon;  break;
                case "Offhand":     currentOffhandWeapon = equipment[i];   offhandWeapon = currentOffhandWeapon;    break;

                case "Head":        currentHead = equipment[i];            head = currentHead;                      break;
                case "ArmorUpper":  currentUpperBody = equipment[i];       upperBody = currentUpperBody;            break;
                case "ArmorLower":  currentLowerBody = equipment[i];       lowerBody = currentLowerBody;            break;

                case "Accessory":   currentAccessory = equipment[i];       accessory = currentAccessory;            break;
                case "Companion":   currentCompanion = equipment[i];       companion = currentCompanion;            break;
            }
        }

        m_playerModel.GetComponent<CharacterManager>().BuildCombinedModel();
        m_playerModel.transform.position = Vector3.zero;
        Vector3 currentOrientation = Camera.mainCamera.transform.forward;
        // Rotating the camera's forward 180 degrees about Y reverses its horizontal direction, so
        // the model's forward turns back toward the camera.
        Vector3 desiredOrientation = Quaternion.Euler(0.0f, 180.0f, 0.0f) * currentOrientation;
        m_playerModel.transform.forward = desiredOrientation;
        m_playerModel.SetActive(true);
    }

    /// <summary>
    /// Equips newgear only when it is found and, if oldgear is found, shares its first slot with it;
    /// otherwise nothing changes and the same mismatch is tried again each frame.
    /// </summary>
    public void SwapGear(ref string oldgear, string newgear)
    {
        Wargear og = (Wargear)RulesManager.Instance().GetByName(oldgear, typeof(Wargear));
        Wargear ng = (Wargear)RulesManager.Instance().GetByName(newgear, typeof(Wargear));

        // With og null, any found item is accepted, for example in a slot that had nothing
        // equipped at Start.
        if (ng != null && (og == null || ng.slots[0].slot == og.slots[0].slot))
        {
            m_playerWargearManager.EquipmentModule.Equip(ng.name, 0);
            // Writing through ref updates the matching current field, so Update stops retrying
            // this slot.
            oldgear = newgear;
            m_playerModel.GetComponent<CharacterManager>().BuildCombinedModel();
        }
    }

    private static Dictionary<string, int> aga;

    void Update()
    {
        // Empty or null requested names are skipped, so clearing a public field here never
        // unequips anything.
        if (!string.IsNullOrEmpty(head) && !head.Equals(currentHead))
        {
            SwapGear(ref currentHead, head);
        }

        if (!string.IsNullOrEmpty(upperBody) && !upperBody.Equals(currentUpperBody))
        {
            SwapGear(ref currentUpperBody, upperBody);
        }

        if (!string.IsNullOrEmpty(lowerBody) && !lowerBody.Equals(currentLowerBody))
        {
            SwapGear(ref currentLowerBody, lowerBody);
        }

        if (!string.IsNullOrEmpty(accessory) && !accessory.Equals(currentAccessory))
        {
            SwapGear(ref currentAccessory, accessory);
        }

        if (!string.IsNullOrEmpty(offhandWeapon) && !offhandWeapon.Equals(currentOffhandWeapon))
        {
            SwapGear(ref currentOffhandWeapon, offhandWeapon);
        }

        if (!string.IsNullOrEmpty(mainhandWeapon) && !mainhandWeapon.Equals(currentMainhandWeapon))
        {
            SwapGear(ref currentMainhandWeapon, mainhandWeapon);
        }
    }
}
