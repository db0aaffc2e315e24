// Lets files import the UI.Helpers.Tweening namespace; nothing in it is used yet.
namespace UI.Helpers.Tweening
{
	internal static class Placeholder
	{
	}
}
