// Lets files import the Utilities.Gameplay namespace; nothing in it is used yet.
namespace Utilities.Gameplay
{
	internal static class Placeholder
	{
	}
}
