/*
 * Marks a point that spawns characters for one or more teams. At Start it registers with the
 * BattleManager. When asked, it spawns a character at its own position with the given allegiance
 * and level and applies the "active" status.
 */
using Rules;
using UnityEngine;
using Utilities;

public class BattleSpawnMarker: MonoBehaviour
{
    public enum TeamAffected
    {
        Team1 = 1,
        Team2 = 2,
        Team3 = 4,
        Team4 = 8,
        Team5 = 16,
        Team6 = 32,
        Team7 = 64,
        Team8 = 128,
    }

    [EnumMask]
    public TeamAffected teams;

    private Status activeStatus = RulesManager.Instance().GetByName<Status>("active");

    private void Start()
    {
        BattleManager.Instance.RegisterTeamSpawner((uint)teams, this);
    }

    public GameObject Spawn(Rules.Object description, uint allegiance, int level)
    {
        var character = WorldObjectHelpers.SpawnCharacter(gameObject, description, gameObject, allegiance, level, level);
        var combatData = character.GetComponent<CombatData>();
        combatData.rulesMixin.AddStatus(activeStatus, character, character);
        return character;
    }
}
