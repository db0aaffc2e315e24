// Lets files import the CustomAssets.CommandFramework namespace; nothing in it is used yet.
namespace CustomAssets.CommandFramework
{
	internal static class Placeholder
	{
	}
}
