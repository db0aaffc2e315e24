// Lets files import the PelreTor.Utils namespace; nothing in it is used yet.
namespace PelreTor.Utils
{
	internal static class Placeholder
	{
	}
}
