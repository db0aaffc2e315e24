// Lets files import the Cinematic namespace; nothing in it is used yet.
namespace Cinematic
{
	internal static class Placeholder
	{
	}
}
