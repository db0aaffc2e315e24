/// <summary>
/// Keeps which UI elements sparkle (to draw the player's eye) and tells each element's UISparkle
/// when that changes. Reached through GameManager.GetInterface.
/// </summary>
public interface ISparkleManager
{
	void RegisterUISparkleDelegate(string name, UISparkle.OnUISparkleDelegate updateDelegate);
	void DeregisterUISparkleDelegate(string name, UISparkle.OnUISparkleDelegate function);
	bool SparkleTest(string name);
}
