/// <summary>
/// Holds seven public static strings, each equal to the suffix of its own field name, for other
/// code to share as fixed text values.
/// </summary>
public class EntityEventData{
	public static string ENTITY_DATA_TARGET="TARGET";
	public static string ENTITY_DATA_ANGLE="ANGLE";
	public static string ENTITY_DATA_KILLER="KILLER";
	public static string ENTITY_DATA_ATTACKER="ATTACKER";
	public static string ENTITY_DATA_COLLISION_MESSAGE="COLLISION_MESSAGE";
	public static string ENTITY_DATA_CREATOR="CREATOR";
	public static string ENTITY_DATA_UPPERBODY="UPPERBODY";
}
