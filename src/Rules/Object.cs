using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// The definition of a thing in the game (character, enemy, projectile, hazard, reward...):
	/// what it is made of, its stats and how they grow with level, its statuses and rules, and the
	/// loot it starts with, sells and drops.
	/// </summary>
	public class Object : RuleObject
	{
		public string gameObjectName;
		public string model;
		public string icon;
		public string layer;
		public string unityTag = string.Empty;
		public string spawnFromChildGameObject;
		public LocString locName;
		public LocString locDescription;
		public int level;
		public float value;
		public float valueLevel;
		public float health;
		public float healthLevel;
		public float power;
		public float speed;
		public float maxDistance;
		public float angleOffset;
		public int penetration;
		public float recycleDelay;
		public bool resetOnDeath;
		public float expForLevel;
		public float expLevelModifier;
		public float expRewardValueRatio;
		public Graph expLevelGraph;
		public MovementType movementType;
		public bool lockPosition;
		public Collider collider;
		public CombineMeshMode combineMesh;
		public int equipmentTextureAtlasSize;
		public List<EquipmentAtlasLayout> EquipmentAtlasLayouts = new List<EquipmentAtlasLayout>();
		public List<string> componentList = new List<string>();
		public List<string> collisionRelationships = new List<string>();
		public List<string> distanceExpiredEvents = new List<string>();
		public KeyValueData data = new KeyValueData();
		public ConditionList conditions = new ConditionList();
		public List<Status> statusList = new List<Status>();
		public EventRules ruleList = new EventRules();
		public Loot lootOnCreation;
		public Loot lootOnDeath;
		public Loot lootForStore;
		public Loot lootForGuild;

		/// <summary>
		/// The descriptions of its statuses, at the target's level.
		/// </summary>
		public List<string> GetRulesLocDescriptions(object target)
		{
			return Status.GetLocDescriptions(statusList, target, -1);
		}
	}
}
