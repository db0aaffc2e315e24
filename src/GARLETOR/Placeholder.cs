// Lets files import the GARLETOR namespace; nothing in it is used yet.
namespace GARLETOR
{
	internal static class Placeholder
	{
	}
}
