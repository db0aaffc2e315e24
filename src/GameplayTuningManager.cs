/*
 * Singleton whose Initialize does nothing.
 */
using Rules;
using UnityEngine;
using TalviNia;
using Utilities;

public class GameplayTuningManager : Singleton<GameplayTuningManager> 
{
	public void Initialize()
	{
	}
}
