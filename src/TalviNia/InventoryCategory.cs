/*
 * Holds one inventory category's filter settings, editable in the inspector because the class is
 * serializable, plus runtime caches. InventoryComponentHandler.Start copies each state criterion
 * into stateCriteriaHashInt as an int.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNia
{
    [Serializable]
    public class InventoryCategory
    {
        public string name;
        public string[] wargearTagCriteria;
        public string[] wargearSlotCriteria;
        public CommonInventoryManager.InventoryStates[] stateCriteria;
        //Data caches
        [HideInInspector]
        public HashSet<int> stateCriteriaHashInt = new HashSet<int>();
        [HideInInspector]
        public List<Rules.Wargear> FilteredWargear = new List<Rules.Wargear>();
        public List<CommonInventoryManager.ItemStatus> FilteredItemStatuses = new List<CommonInventoryManager.ItemStatus>();

        private bool MeetsCategoryCriteria()
        {
            return false;
        }
    }
}
