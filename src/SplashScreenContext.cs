/*
 * Runs the base screen setup, then immediately loads LandingScreen.
 */
using TalviNia;
using Rules;
using UnityEngine;

public class SplashScreenContext : ScreenContext
{
	public override void Start()
	{
		base.Start();
		Singleton<GameManager>.Instance.TransitionScene("LandingScreen", true);
	}
}
