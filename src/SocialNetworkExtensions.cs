/// <summary>
/// OnlineManager keeps its user factory as OnlineUser's delegate type, while the networks take
/// SocialWrapper's delegate of the same shape; this passes the one on as the other.
/// </summary>
public static class SocialNetworkExtensions
{
	public static void Initialize(this SocialWrapper.ISocialNetwork network, WWWCallHelper callHelper, OnlineUser.OnlineUserFactory onlineUserFactory)
	{
		network.Initialize(callHelper, new SocialWrapper.OnlineUserFactory(onlineUserFactory));
	}
}
