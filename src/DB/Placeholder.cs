// Lets files import the DB namespace; nothing in it is used yet.
namespace DB
{
	internal static class Placeholder
	{
	}
}
