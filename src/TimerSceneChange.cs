/*
 * Waits a set time after Start, then asks the GameManager singleton to transition to the named
 * scene.
 */
using UnityEngine;
using System.Collections;

public class TimerSceneChange : MonoBehaviour {

	public float 		TimerDuration;
	public string 		SceneChangeTarget = string.Empty;
	
	public bool			DestroyCurrentSceneOnLoad = true;


	void Start () {
		StartCoroutine(ChangeSceneAfterTime());	
	}
	
	IEnumerator ChangeSceneAfterTime()
	{
		// The wait uses scaled time, so it stretches while Time.timeScale is below 1 and stalls at
		// 0.
		yield return new WaitForSeconds(TimerDuration);
		
		if (DestroyCurrentSceneOnLoad) { 
			Singleton<GameManager>.Instance.TransitionScene(SceneChangeTarget, false);
		} else { 
			Singleton<GameManager>.Instance.TransitionScene(SceneChangeTarget, false);
		}
	}
}
