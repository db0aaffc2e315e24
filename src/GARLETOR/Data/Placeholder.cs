// Lets files import the GARLETOR.Data namespace; nothing in it is used yet.
namespace GARLETOR.Data
{
	internal static class Placeholder
	{
	}
}
