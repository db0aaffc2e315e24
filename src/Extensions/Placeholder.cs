// Lets files import the Extensions namespace; nothing in it is used yet.
namespace Extensions
{
	internal static class Placeholder
	{
	}
}
