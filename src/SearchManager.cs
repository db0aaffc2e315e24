/*
 * Keeps a table of offset vectors and squared distances between every pair of objects tagged for
 * either of two teams, and answers range, team and facing queries from it. Activate starts a
 * coroutine that rebuilds the team lists and pair tables every 0.1 seconds while active, so query
 * results lag real positions by up to one pass. The query methods read the tables through the same
 * chain of checks: a live CombatData, squared distance against range squared, a team tag match,
 * then CheckDirection. Most queries prune dead or destroyed targets from the caller's row and from
 * the team map as they scan.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Rules;

public class SearchManager : Singleton<SearchManager>
{
	bool active = false;
	bool buildingSearchTable;
	/// <summary>
	/// Outer key is the searcher and inner key the other object; the value is the other's position
	/// minus the searcher's at the last pass, stored both ways so directions[a][b] equals
	/// -directions[b][a].
	/// </summary>
	Dictionary<GameObject, Dictionary<GameObject, Vector3>> directions = new Dictionary<GameObject, Dictionary<GameObject, Vector3>>();
	/// <summary>
	/// Holds squared distances, which is why every range query compares against range*range instead
	/// of range.
	/// </summary>
	Dictionary<GameObject, Dictionary<GameObject, float>> distances = new Dictionary<GameObject, Dictionary<GameObject, float>>();
	/// <summary>
	/// Team tag per object, compared with the tag search string; an object missing here fails the
	/// team check in most queries.
	/// </summary>
	Dictionary<GameObject,string> objectTeam = new Dictionary<GameObject,string>();
	List<GameObject> flatObjectList = new List<GameObject>();
	
	/// <summary>
	/// Defaults until Activate reads tuning data; compared with the raw world-space y of an offset,
	/// so they are in world units.
	/// </summary>
	float _aboveThreshold = 6.0f;
	float _belowThreshold = -6.0f;
	
	
	public void Initialize()
	{
	}
	
	/// <summary>
	/// Sets the flag before starting the coroutine, so with false the coroutine ends at once, and a
	/// loop already running stops after its current wait.
	/// </summary>
	public void Activate(bool enable)
	{
		active = enable;
		StartCoroutine(BuildSearchTable());
		GameTuningData gameTuningData = RulesManager.Instance().GetByName<GameTuningData>("GlobalTuningData", true);
		
		_aboveThreshold = gameTuningData.gameplayData.AboveSearchVal;
		_belowThreshold = gameTuningData.gameplayData.BelowSearchVal;
		
		// Clearing the tables makes every query return empty, null or false until a later pass
		// refills them.
		if(!active)
		{
			directions.Clear();
			distances.Clear();
			objectTeam.Clear();	
			flatObjectList.Clear();		
		}
	}
	
	public void Update()
	{
	}
	
	/// <summary>
	/// Returns every live object within range that passes the team and direction checks, in
	/// dictionary order. Example: range 5 gives sqrRange 25, so an object stored at 16 (4 units)
	/// passes and one at 36 (6 units) fails. An empty allegiance or "ALL" passes any team, and an
	/// unknown searcher gives an empty list.
	/// </summary>
	public List<object> FindObjectsFilterRangeAllegianceDirection(object searchTarget, float range, string allegience = "", Rules.Direction searchDirection = Rules.Direction.CENTER )
	{
		GameObject _searchTarget = searchTarget as GameObject;
		List<object> objectsInRange = new List<object>();
		string tagSearchString = string.Empty;
		if(!string.IsNullOrEmpty(allegience))
		{
			tagSearchString = RulesSystemCallbacks.SearchCallbacks.GetTagSearchString(_searchTarget,allegience);
		}
		if(distances.ContainsKey(_searchTarget))
		{
			// Removals are collected and applied after the loop, because removing from a
			// dictionary while enumerating it throws InvalidOperationException.
			List<GameObject> deleteList = new List<GameObject>();
			float sqrRange = (range*range);
			foreach(KeyValuePair<GameObject,float> kvp in distances[_searchTarget])
			{
				GameObject targetObject = kvp.Key;
				// Anything failing this test is queued for removal, including a live object that
				// has no team entry.
				if(targetObject != null && targetObject.GetComponent<CombatData>() != null && targetObject.GetComponent<CombatData>().IsAlive && objectTeam.ContainsKey(targetObject))
				{
					if(kvp.Value < sqrRange 
						&& (string.IsNullOrEmpty(tagSearchString) || objectTeam[targetObject] == tagSearchString || allegience.Equals("ALL")))
					{
						Dictionary<GameObject,Vector3> directionDict = directions[_searchTarget];
						if(CheckDirection(directionDict[targetObject],searchDirection,searchTarget))
						{
						objectsInRange.Add(targetObject);
					}
				}
                }
                else
                {
                    deleteList.Add(targetObject);
                }
			}
			for(int i = 0; i < deleteList.Count; i++)
			{
				GameObject delTarget = deleteList[i];
				distances[_searchTarget].Remove(delTarget);
				directions[_searchTarget].Remove(delTarget);
				// Removing the team entry affects every searcher's checks until the next pass
				// restores it for objects still tagged.
				objectTeam.Remove(delTarget);
			}
		}	
		
		return objectsInRange;
	}
	
	/// <summary>
	/// Linear scan keeping the smallest squared distance among matches, with no range limit; on
	/// equal distances the first match found wins. Returns null when nothing matches or the
	/// searcher has no row.
	/// </summary>
	public object FindClosestObjectFilterAllegianceDirection(object searchTarget, string allegience = "", Rules.Direction searchDirection = Rules.Direction.CENTER)
	{
		GameObject _searchTarget = searchTarget as GameObject;
		object objectInRange = null;
		float dist = float.MaxValue;
		string tagSearchString = string.Empty;
		if(!string.IsNullOrEmpty(allegience))
		{
			tagSearchString = RulesSystemCallbacks.SearchCallbacks.GetTagSearchString(_searchTarget,allegience);
		}
		if(distances.ContainsKey(_searchTarget))
		{
			List<GameObject> deleteList = new List<GameObject>();
			foreach(KeyValuePair<GameObject,float> kvp in distances[_searchTarget])
			{
				GameObject targetObject = kvp.Key;
				if(targetObject != null && targetObject.GetComponent<CombatData>() != null && targetObject.GetComponent<CombatData>().IsAlive)
				{
					// dist is updated only after the team and direction checks also pass, so a
					// closer but rejected object never raises the bar.
					if(kvp.Value < dist && 
						(string.IsNullOrEmpty(tagSearchString) || objectTeam[targetObject] == tagSearchString || allegience.Equals("ALL")))
					{
						Dictionary<GameObject,Vector3> directionDict = directions[_searchTarget];
						if(CheckDirection(directionDict[targetObject],searchDirection,searchTarget))
						{
						objectInRange = targetObject;
						dist = kvp.Value;
						}
					}
				}
				else
				{
					deleteList.Add(targetObject);
				}
			}
			for(int i = 0; i < deleteList.Count; i++)
			{
				GameObject delTarget = deleteList[i];
				distances[_searchTarget].Remove(delTarget);
				directions[_searchTarget].Remove(delTarget);
				objectTeam.Remove(delTarget);
			}
		}	
		return objectInRange;
	}
	
	/// <summary>
	/// Gathers matches with their squared distances like FindObjectsFilterRangeAllegianceDirection,
	/// then returns at most numObjects of them.
	/// </summary>
	public List<object> FindClosestNumObjectsFilterRangeAllegianceDirection(object searchTarget, int numObjects, float range, string allegience = "", Rules.Direction searchDirection = Rules.Direction.CENTER)
	{
		GameObject _searchTarget = searchTarget as GameObject;
		Dictionary<GameObject,float> objectsInRange = new Dictionary<GameObject,float>();
		string tagSearchString = string.Empty;
		if(!string.IsNullOrEmpty(allegience))
		{
			tagSearchString = RulesSystemCallbacks.SearchCallbacks.GetTagSearchString(_searchTarget,allegience);
		}
		if(distances.ContainsKey(_searchTarget))
		{
			List<GameObject> deleteList = new List<GameObject>();
			float sqrRange = (range*range);
			foreach(KeyValuePair<GameObject,float> kvp in distances[_searchTarget])
			{
				GameObject targetObject = kvp.Key;
				if(targetObject != null && targetObject.GetComponent<CombatData>() != null && targetObject.GetComponent<CombatData>().IsAlive && objectTeam.ContainsKey(targetObject))
				{
					if(kvp.Value < sqrRange 
						&& (string.IsNullOrEmpty(tagSearchString) || objectTeam[targetObject] == tagSearchString || allegience.Equals("ALL")))
					{
						Dictionary<GameObject,Vector3> directionDict = directions[_searchTarget];
						if(CheckDirection(directionDict[targetObject],searchDirection,searchTarget))
						{
						objectsInRange.Add(targetObject, kvp.Value);
					}
				}
                }
                else
                {
                    deleteList.Add(targetObject);
                }
			}
			for(int i = 0; i < deleteList.Count; i++)
			{
				GameObject delTarget = deleteList[i];
				distances[_searchTarget].Remove(delTarget);
				directions[_searchTarget].Remove(delTarget);
				objectTeam.Remove(delTarget);
			}
		}	
		//sort and cull to the appropriate number
			List<object> returnedObjects = new List<object>();
			// When everything fits, the objects come back in dictionary order, not sorted by
			// distance.
			if(objectsInRange.Count <= numObjects)
			{
				foreach(GameObject go in objectsInRange.Keys)
		{
					returnedObjects.Add(go);
				}
			}
			else
			{
				// Selection by repeated minimum: each round takes the nearest remaining match and
				// removes it. Example: a=9, b=1, c=4 with numObjects 2 returns b, then c.
				for(int i = 0; i < numObjects; i++)
				{
				float minDist = float.MaxValue;
				GameObject closestObject = null;
					foreach(KeyValuePair<GameObject,float> entry in objectsInRange)
					{
					if(entry.Value < minDist)
					{
						minDist = entry.Value;
						closestObject = entry.Key;
					}
				}
				returnedObjects.Add(closestObject);
				objectsInRange.Remove(closestObject);
			}
		}
		return returnedObjects;
	}
	
	/// <summary>
	/// Stops at the first match; tagFilter further requires the target's definition tags to contain
	/// that string.
	/// </summary>
	public bool HasObjectInRangeAllegianceDirection(object searchTarget, float range, string allegience = "", Rules.Direction searchDirection = Rules.Direction.CENTER, string tagFilter = "")
	{
		GameObject _searchTarget = searchTarget as GameObject;
		bool isInRange = false;
		string tagSearchString = string.Empty;
		if(!string.IsNullOrEmpty(allegience))
		{
			tagSearchString = RulesSystemCallbacks.SearchCallbacks.GetTagSearchString(_searchTarget,allegience);
		}
		if(distances.ContainsKey(_searchTarget))
		{
			List<GameObject> deleteList = new List<GameObject>();
			float sqrRange = (range*range);
			foreach(KeyValuePair<GameObject,float> kvp in distances[_searchTarget])
			{
				GameObject targetObject = kvp.Key;
				// Null targets are skipped here rather than queued, so they stay in the row.
				if(targetObject == null)
				{
					continue;
				}
				CombatData cd = targetObject.GetComponent<CombatData>();
				if(cd != null && cd.IsAlive)
				{
					if(!string.IsNullOrEmpty(tagFilter))
					{
						if(!cd.objectDescription.ObjectDefinitionReference.tags.Contains(tagFilter))
						{
							// Objects dropped by tagFilter are skipped, not pruned, since they are
							// still alive.
							continue;
						}
					}
					if(kvp.Value < sqrRange 
						&& (string.IsNullOrEmpty(tagSearchString) || objectTeam[targetObject] == tagSearchString || allegience.Equals("ALL")))
					{
						Dictionary<GameObject,Vector3> directionDict = directions[_searchTarget];
						if(CheckDirection(directionDict[targetObject],searchDirection,searchTarget))
						{
							isInRange = true;
							// Breaking out early means only dead entries met before the match are
							// pruned.
							break;
						}
					}
				}
				else
				{
					deleteList.Add(targetObject);
				}
			}
			for(int i = 0; i < deleteList.Count; i++)
			{
				GameObject delTarget = deleteList[i];
				distances[_searchTarget].Remove(delTarget);
				directions[_searchTarget].Remove(delTarget);
				objectTeam.Remove(delTarget);
			}
		}
		
		return isInRange;	
	}
	
	/// <summary>
	/// Sorts a target into ABOVE, BELOW, FRONT or BACK relative to source, and gives CENTER when
	/// the pair has no entry. The vertical tests come first. Example with thresholds 6 and -6:
	/// offset (0,8,-3) gives ABOVE; offset (0,2,-3) with source facing +z gives a dot of -3, so
	/// BACK.
	/// </summary>
	public Rules.Direction GetDirectionBetweenObjects(GameObject source, GameObject target)
	{
		Rules.Direction searchDirection = Rules.Direction.CENTER;
		if(directions.ContainsKey(source))
		{
			Dictionary<GameObject,Vector3> directionDict = directions[source];
			if(directionDict.ContainsKey(target))
			{
				Vector3 direction = directionDict[target];
				if(direction.y > _aboveThreshold)
				{
					searchDirection = Rules.Direction.ABOVE;
				}
				else if(direction.y < _belowThreshold)
				{
					searchDirection = Rules.Direction.BELOW;
				}
				else
				{
					Vector3 forward = GetSearchDirection(Rules.Direction.FRONT, source);
					float searchVal = Vector3.Dot(forward,direction);
					// A dot of exactly 0, a target straight to the side, counts as BACK.
					if(searchVal > 0)
					{
						searchDirection = Rules.Direction.FRONT;
					}
					else
					{
						searchDirection = Rules.Direction.BACK;
					}
				}
			}
					}
		return searchDirection;
				}

	/// <summary>
	/// CENTER accepts every target. ABOVE and BELOW test only the world y of the offset against the
	/// thresholds, not the searcher's up vector. FRONT and BACK accept the half-space whose dot
	/// product with the forward or backward axis is positive.
	/// </summary>
	private bool CheckDirection(Vector3 direction, Rules.Direction searchDirection, object searchTarget)
	{
		bool checkDirection = false;
		if(searchDirection == Rules.Direction.CENTER)
		{
			checkDirection = true;
		}
		else
		{
			//get new comparison vector
			Vector3 searchVector = GetSearchDirection(searchDirection, searchTarget);
				
				GameObject searchObject = searchTarget as GameObject;
				float searchVal = Vector3.Dot(searchVector, direction);
				if(searchDirection == Rules.Direction.ABOVE)
				{
					checkDirection = direction.y > _aboveThreshold;
				}
				else if(searchDirection == Rules.Direction.BELOW)
				{
					checkDirection = direction.y < _belowThreshold;
				}
				else
				{
					checkDirection = (searchVal > 0);
				}
			
		}		
		return checkDirection;	
	}
	
	/// <summary>
	/// Maps a direction to an axis of the searcher's transform; any other value, such as CENTER,
	/// gives Vector3.zero.
	/// </summary>
	private Vector3 GetSearchDirection(Rules.Direction searchDirection, object searchTarget)
	{
		Vector3 direction = Vector3.zero;
		GameObject _searchTarget = searchTarget as GameObject;
		switch(searchDirection)
		{
		case Rules.Direction.FRONT:
			direction = _searchTarget.transform.forward;
			break;
		case Rules.Direction.BACK:	
			direction = -_searchTarget.transform.forward;
			break;
		case Rules.Direction.ABOVE:
			direction = _searchTarget.transform.up;
			break;
		case Rules.Direction.BELOW:
			direction = -_searchTarget.transform.up;
			break;
		}
		return direction;				
	}
	
	/// <summary>
	/// FindGameObjectsWithTag returns only active objects, so inactive ones drop out of the flat
	/// list on the next pass. objectTeam is overwritten, not cleared, so a stale entry stays until
	/// a query prunes it.
	/// </summary>
	private void BuildGameObjectLists()
	{
		GameObject[] team1 = GameObject.FindGameObjectsWithTag("Team1");
		GameObject[] team2 = GameObject.FindGameObjectsWithTag("Team2");
		
		
		// Clearing also drops objects added through AddToObjectLists unless they carry one of the
		// two team tags.
		flatObjectList.Clear();
		//find all GOs with the appropriate Tag
		for(int i = 0; i < team1.Length; i++)
		{
			GameObject go = team1[i];
			if(go != null)
			{
				flatObjectList.Add(go);
				objectTeam[go] = "Team1";
			}
		}
		
		for(int j = 0; j < team2.Length; j++)
		{
			GameObject go = team2[j];
			if(go != null)
			{
				flatObjectList.Add(go);
				objectTeam[go] = "Team2";
			}
		}
	}
	
	//for networking shim
	public void AddToObjectLists(GameObject go)
	{
		// Adds an object only once and uses its current tag as its team; it stays in the flat list
		// only until the next pass clears it.
		if(!flatObjectList.Contains(go))
		{
			flatObjectList.Add(go);
			objectTeam[go] = go.tag;
		}
	}
	
	/// <summary>
	/// Each pass updates every unordered pair once, since j starts at i+1: four objects give 6
	/// pairs and 12 entries. Nothing is removed here, so entries for departed objects remain until
	/// a query prunes them or Activate(false) clears everything.
	/// </summary>
	IEnumerator BuildSearchTable()
	{
		while(active)
		{
			BuildGameObjectLists();
			
			for(int i = 0; i < flatObjectList.Count; i++)
			{
				GameObject go1 = flatObjectList[i];
				Vector3 go1Position = go1.transform.position;
				for(int j = i+1; j < flatObjectList.Count; j++)
				{
					GameObject go2 = flatObjectList[j];
					Vector3 go2Position = go2.transform.position;
					// One subtraction serves both objects: the offset is stored as is for go1 and
					// negated for go2, with the same squared distance for each.
					Vector3 direction = (go2Position - go1Position);
					float distance = direction.sqrMagnitude;
					
					//Handle GO1
					Dictionary<GameObject,Vector3> directionDictionary = null;
					directions.TryGetValue(go1,out directionDictionary);
					Dictionary<GameObject,float> distanceDictionary = null;
					distances.TryGetValue(go1,out distanceDictionary);
					// A searcher's direction row and distance row are created together, so having
					// a direction row implies having a distance row.
					if(directionDictionary == null)
					{
						directionDictionary = new Dictionary<GameObject,Vector3>();
						directionDictionary.Add(go2,direction);
						directions.Add(go1,directionDictionary);
						
						distanceDictionary = new Dictionary<GameObject,float>();
						distanceDictionary.Add(go2,distance);
						distances.Add(go1,distanceDictionary);
					}
					else
					{
						if(!directionDictionary.ContainsKey(go2))
						{
							directionDictionary.Add(go2,direction);
						}
						else
						{
							directionDictionary[go2] = direction;
						}
						
						if(!distanceDictionary.ContainsKey(go2))
						{
							distanceDictionary.Add(go2,distance);
						}
						else
						{
							distanceDictionary[go2] = distance;
						}
					}
					//Check out side of loop in case object has shim network target constructed and it is in list, but not in directions
					directionDictionary = null;
					directions.TryGetValue(go2,out directionDictionary);
					distanceDictionary = null;
					distances.TryGetValue(go2,out distanceDictionary);
					if(directionDictionary == null)
					{
						directionDictionary = new Dictionary<GameObject,Vector3>();
						directionDictionary.Add(go1,-direction);
						directions.Add(go2,directionDictionary);
						
						distanceDictionary = new Dictionary<GameObject,float>();
						distanceDictionary.Add(go1,distance);
						distances.Add(go2,distanceDictionary);
					}
					else
					{
						if(!directionDictionary.ContainsKey(go1))
						{
							directionDictionary.Add(go1,-direction);
						}
						else
						{
							directionDictionary[go1] = -direction;
						}
						
						if(!distanceDictionary.ContainsKey(go1))
						{
							distanceDictionary.Add(go1,distance);
						}
						else
						{
							distanceDictionary[go1] = distance;
						}
					}				
				}
			}
			// The active flag is checked again only after this wait, so a pass always finishes
			// once it has started.
			yield return new WaitForSeconds(0.1f);
		}
		
		yield return null;
	}
}
