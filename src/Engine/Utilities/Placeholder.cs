// Lets files import the Engine.Utilities namespace; nothing in it is used yet.
namespace Engine.Utilities
{
	internal static class Placeholder
	{
	}
}
