// Lets files import the CustomAssets namespace; nothing in it is used yet.
namespace CustomAssets
{
	internal static class Placeholder
	{
	}
}
