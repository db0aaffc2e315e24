/*
 * Lets a game object supply the contents of one inventory component. Start caches each category's
 * state criteria as ints. Update registers this handler under its name with the screen's inventory
 * manager once that manager exists. PopulateComponent then asks a callback, set by other code, to
 * build the objects for the current category, and the returned list is kept for later reading,
 * replacing or clearing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Helper class that can be attached to game objects
/// to fill in and populate an inventory component
/// </summary>
/// 
namespace TalviNia
{
	public class InventoryComponentHandler : MonoBehaviour {
        public string name;
		public CommonInventoryCallbacks InventoryScreenContext;
        public delegate List<GameObject> PopulateComponentCallback(InventoryCategory currentCategory);
        public PopulateComponentCallback populateComponentCallback;
		public InventoryCategory[] categories;
        /// <summary>
        /// Index into categories with no range check, so CurrentCategory throws if it is set
        /// outside 0 to categories.Length - 1.
        /// </summary>
        private int m_currentCategory = 0;
        /// <summary>
        /// Becomes true after the first successful registration, so Update registers only once.
        /// While GetInventoryManager returns null, registration is retried every frame.
        /// </summary>
        bool m_registered = false;
        private CommonInventoryManager m_manager;
		[HideInInspector] private List<GameObject> ichObjects;

        public void SetCurrentCategoryIndex(int category)
        {
            m_currentCategory = category;
        }
        
        public InventoryCategory CurrentCategory()
        {
            return categories[m_currentCategory];
        }

		// Use this for initialization
		void Start () {
			for( int categoryIndex = 0; categoryIndex < categories.Length; ++categoryIndex ){
				InventoryCategory category = categories[categoryIndex];
                for (int tagIndex = 0; tagIndex < category.wargearTagCriteria.Length; ++tagIndex)
                {
                    if (!Rules.RulesManager.Instance().RegisteredTags.Contains(category.wargearTagCriteria[tagIndex]))
					{
						continue;
					}
                }
                for (int stateIndex = 0, stateTotal = category.stateCriteria.Length; stateIndex < stateTotal; ++stateIndex)
                {
                    // Running Start again adds to the same set, and the HashSet ignores duplicate
                    // states.
                    category.stateCriteriaHashInt.Add((int)category.stateCriteria[stateIndex]);
                }
			}
			
			// The list exists only after Start, so PopulateComponent and ClearGameObjects called
			// before Start find it null.
			ichObjects = new List<GameObject>();
		}
		
		// Update is called once per frame
		void Update () {
            //register
            if (!m_registered && InventoryScreenContext.GetInventoryManager() != null)
            {
                m_manager = InventoryScreenContext.GetInventoryManager();
                m_manager.RegisterInventoryHandler(name, this);
                m_registered = true;
            }
		}
		
		public void PopulateComponent()
		{
			// With no callback set, the previous list is kept unchanged.
			if( populateComponentCallback == null )
			{
				return;
			}

			// Clearing empties the old list in place, so a caller still holding it from
			// GetListOfICHObjects sees it empty. The callback's result, which may be null, then
			// replaces it.
			ichObjects.Clear();
			ichObjects = populateComponentCallback(CurrentCategory());
		}
		
		public List<GameObject> GetListOfICHObjects(){
			return ichObjects;
		}

		/// <summary>
		/// Updates the game objects.
		/// </summary>
		/// <param name="newGameObjects">New game objects.</param>
		public void UpdateGameObjects(List<GameObject> newGameObjects){
			// Stores the caller's list itself, so later changes made through either reference are
			// shared.
			ichObjects = newGameObjects;
		}
		
		/// <summary>
		/// Clears the game objects.
		/// </summary>
		public void ClearGameObjects(){
			ichObjects.Clear ();
		}
	}
}
