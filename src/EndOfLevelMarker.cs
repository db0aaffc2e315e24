/*
 * Ends the mission when any player comes within distance of this object. Each frame Update
 * compares squared distances. On the first hit it switches that player's movement to
 * MovementAdvance and marks it as at the end of the level. It also starts a coroutine that waits
 * Delay seconds and then calls DoEndMission with the main player and overrideMissionName. A flag
 * stops further checks after that.
 */
using UnityEngine;
using Cinematic;
using Rules;
using System.Collections;

/// <summary>
/// Forces the player to advance the arena and mark the level as ended.
/// </summary>
public class EndOfLevelMarker : MonoBehaviour 
{
    public string overrideMissionName;
    private static float Delay = 1.0f;
	public float distance = 2.5f;
    
    private float distanceSqr;

	// internal-only
    private bool _triggered = false;

	private void Start()
	{
        // Squared once so that Update can compare it with sqrMagnitude; the default 2.5 gives a
        // threshold of 6.25.
        distanceSqr = distance * distance;
	}

    private IEnumerator EndLevel()
    {
        yield return new WaitForSeconds(Delay);

        RulesAffectCallbacks.DoEndMission( Singleton<LevelManager>.Instance.MainPlayer, Singleton<LevelManager>.Instance.MainPlayer, 0, null, null, this.overrideMissionName );
    }

	private void Update()
	{
		// find dist to player
		if (!_triggered && LevelManager.Exists)
		{
			for (int i = 0; i < LevelManager.Instance.Players.Count; i++)
			{
				var distSqr = (LevelManager.Instance.Players[i].transform.position - transform.position).sqrMagnitude;
				if (distSqr <= distanceSqr)
				{
                    MovementController movementController = LevelManager.Instance.Players[i].GetComponent<MovementController>();
                    movementController.SetMovementBehaviour<MovementAdvance>();
                    movementController.m_endOfLevel = true;
					StartCoroutine( EndLevel() );
					_triggered = true;
					break;
				}
			}
		}
	}

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(transform.position, 0.5f);
		
		Gizmos.color = Color.magenta;
		Gizmos.DrawSphere(transform.position, distance);
		Gizmos.DrawWireSphere(transform.position, distance);
    }
}
