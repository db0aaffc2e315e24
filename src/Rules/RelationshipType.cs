/*
 * Names how two objects stand to each other: no relationship, ally or enemy.
 */
namespace Rules
{
	public enum RelationshipType
	{
		NONE,
		ALLY,
		ENEMY,
	}
}
