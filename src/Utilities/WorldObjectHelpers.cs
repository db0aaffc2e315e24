using UnityEngine;

namespace Utilities
{
	/// <summary>
	/// Spawning rules objects into the world and placing world positions on the screen and the UI.
	/// </summary>
	public static class WorldObjectHelpers
	{
		/// <summary>
		/// Makes a GameObject called name at the position, describes it with the definition and
		/// runs its setup, which adds the definition's components and statuses. source becomes the
		/// object's creator.
		/// </summary>
		public static GameObject SpawnObject(GameObject source, string name, Rules.Object definition, Vector3 position, Quaternion rotation)
		{
			return Spawn(source, name, definition, position, rotation, -1);
		}

		/// <summary>
		/// Spawns the character at the spawn location on the given team, its statuses applied at
		/// statusLevel and its combat level set to level.
		/// </summary>
		public static GameObject SpawnCharacter(GameObject spawnLocation, Rules.Object definition, GameObject creator, uint allegiance, int level, int statusLevel)
		{
			GameObject character = Spawn(creator, definition.gameObjectName, definition, spawnLocation.transform.position, spawnLocation.transform.rotation, statusLevel);
			CombatData combatData = character.GetComponent<CombatData>();
			combatData.SetAllegiance(allegiance);
			combatData.LevelSet(level);
			return character;
		}

		private static GameObject Spawn(GameObject creator, string name, Rules.Object definition, Vector3 position, Quaternion rotation, int statusLevel)
		{
			GameObject obj = new GameObject(name);
			obj.transform.position = position;
			obj.transform.rotation = rotation;

			ObjectDescription description = obj.AddComponent<ObjectDescription>();
			description.ObjectDefinitionReference = definition;
			description.Creator = creator;
			description.Setup(statusLevel);
			return obj;
		}

		/// <summary>
		/// The point on the UI camera's plane that covers the world position.
		/// </summary>
		public static Vector3 ConvertWorldPosToUIPos(Vector3 worldPos)
		{
			Vector3 viewportPos = Camera.main.WorldToViewportPoint(worldPos);
			Vector3 uiPos = UICamera.mainCamera.ViewportToWorldPoint(viewportPos);
			uiPos.z = 0f;
			return uiPos;
		}

		/// <summary>
		/// In front of the main camera and inside the screen.
		/// </summary>
		public static bool IsObjectOnScreen(Vector3 worldPos)
		{
			Vector3 viewportPos = Camera.main.WorldToViewportPoint(worldPos);
			return viewportPos.z > 0f && viewportPos.x >= 0f && viewportPos.x <= 1f && viewportPos.y >= 0f && viewportPos.y <= 1f;
		}

		/// <summary>
		/// Between the left and right screen edges, whatever the height.
		/// </summary>
		public static bool IsObjectInScreenFrame(Vector3 worldPos)
		{
			Vector3 viewportPos = Camera.main.WorldToViewportPoint(worldPos);
			return viewportPos.x >= 0f && viewportPos.x <= 1f;
		}

		/// <summary>
		/// At or past the left edge of the screen.
		/// </summary>
		public static bool IsOnLeftEdgeOfScreen(Vector3 worldPos)
		{
			return Camera.main.WorldToViewportPoint(worldPos).x <= 0f;
		}

		public static bool IsOnRightEdgeOfScreen(Vector3 worldPos)
		{
			return Camera.main.WorldToViewportPoint(worldPos).x >= 1f;
		}
	}
}
