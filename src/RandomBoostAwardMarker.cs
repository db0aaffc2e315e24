/*
 * Hides four boost objects at start. The first time any player from LevelManager comes within
 * distance of the marker, it reveals boosts chosen by ForceDrop. Forced Rage, Grenade and
 * HealthPack choices show their object only when the main player's container has room. The other
 * choices roll a loot table and show each boost the loot spawns, or a currency boost whose value
 * scales with the mission level. The check runs once, since _triggered stays set.
 */
using UnityEngine;
using Rules;
using TalviNia;
using System.Collections.Generic;

public class RandomBoostAwardMarker : MonoBehaviour
{
    /// <summary>
    /// Squared range set in Start, so Update can compare squared distances without a square root.
    /// </summary>
    float distanceSqr;
    public float distance = 60.0f;
    public GameObject GrenadeBoost;
    public GameObject RageBoost;
    public GameObject HealthPackBoost;
    public GameObject CurrencyBoost;

    public enum ForceDropItem
    {
        None,
        Rage,
        Grenade,
        HealthPack,
        RollNoEnrage,
        Currency,
    }

    public ForceDropItem ForceDrop;

    bool _triggered = false;
    string defaultLootTable = "boostDrop";
    string LootTable = "boostDrop";

    void Start()
    {
        distanceSqr = distance * distance;
        GrenadeBoost.SetActive(false);
        RageBoost.SetActive(false);
        HealthPackBoost.SetActive(false);
        CurrencyBoost.SetActive(false);
    }

    void Update()
    {
        // Reveal the boost once a player comes within range of the marker.
        if (!_triggered && Singleton<LevelManager>.Exists)
        {
            // Example: with distance 60 the limit is 3600; a player offset by (30, 0, 40) is at
            // 900 + 1600 = 2500, so the marker triggers.
            for (int i = 0; i < Singleton<LevelManager>.Instance.Players.Count; i++)
            {
                var dSqr = (Singleton<LevelManager>.Instance.Players[i].transform.position - transform.position).sqrMagnitude;
                if (dSqr <= distanceSqr)
                {
                    SelectBoost();
                    _triggered = true;
                    break; // Must break from the loop here.
                }
            }
        }
    }

    void SelectBoost()
    {
        // None, RollNoEnrage and Currency differ only in which loot table they roll.
        if (ForceDrop == ForceDropItem.None)
        {
            LootTable = defaultLootTable;
            RollForBoost();
        }
        else if (ForceDrop == ForceDropItem.Rage)
        {
            if (Rules.RulesManager.Instance().callbacks.DoesContainerHaveSpace(LevelManager.Instance.MainPlayer, "r"))
            {
                RageBoost.SetActive(true);
            }
        }
        else if (ForceDrop == ForceDropItem.Grenade)
        {
            if (Rules.RulesManager.Instance().callbacks.DoesContainerHaveSpace(LevelManager.Instance.MainPlayer, "g"))
            {
                GrenadeBoost.SetActive(true);
            }
        }
        else if (ForceDrop == ForceDropItem.HealthPack)
        {
            if (Rules.RulesManager.Instance().callbacks.DoesContainerHaveSpace(LevelManager.Instance.MainPlayer, "hp"))
            {
                HealthPackBoost.SetActive(true);
            }
        }
        else if (ForceDrop == ForceDropItem.RollNoEnrage)
        {
            LootTable = "boostDrop_noEnrage";
            RollForBoost();
        }
        else if( ForceDrop == ForceDropItem.Currency )
        {
            LootTable = "boostsFullConsolationPrize";
            RollForBoost();
        }


    }

    void RollForBoost()
    {
        // Loot is looked up by the table name SelectBoost picked, then executed for the main
        // player at its combat level.
        Loot loot = RulesManager.Instance().GetByName<Loot>(LootTable, true);

        CombatData cd = LevelManager.Instance.MainPlayer.GetComponent<CombatData>();
        // Complex Rewards, setting count to 0 to get everything we can from this rule.
        List<ComplexLootResult> results = loot.ExecuteComplex(cd.m_level, LevelManager.Instance.MainPlayer, null, 0);
        for (int i = 0; i < results.Count; i++)
        {
            string prefabName = string.Empty;
            // Results with no Spawn entry keep the empty default and fall through to the currency
            // branch. Several results can reveal several boosts.
            prefabName = results[i].rewards.GetMaybe("Spawn", prefabName);

            if (prefabName.Equals("rageBoost"))
            {
                RageBoost.SetActive(true);
            }
            else if (prefabName.Equals("grenadeBoost"))
            {
                GrenadeBoost.SetActive(true);
            }
            else if (prefabName.Equals("healthBoost"))
            {
                HealthPackBoost.SetActive( true );
            }
            else
            {
                float currency = 0.0f;
                // Unparseable text leaves 0, which skips the currency boost.
                float.TryParse( results[i].rewards.GetMaybe("Currency"), out currency );
                if( currency > 0.0f && CurrencyBoost != null )
                {
                    float currencyLevel = 0.0f;
                    float.TryParse( results[i].rewards.GetMaybe("CurrencyLevel"), out currencyLevel );
                    CurrencyBoost.SetActive( true );
                    BoostAwardMarker boostMarker = CurrencyBoost.GetComponent<BoostAwardMarker>();
                    // Truncated to int. Example: currency 10, CurrencyLevel 0.5 and mission level
                    // 4 give 10 + 10 * 0.5 * 4 = 30.
                    boostMarker.currencyValue = (int)(currency + currency * currencyLevel * RulesManager.Instance().callbacks.GetCurrentMissionLevel() );
                }
            }
        }
    }

    /// <summary>
    /// Editor-only marker: a translucent cyan sphere of radius 1 with a green outline, unrelated to
    /// the trigger distance.
    /// </summary>
    public void OnDrawGizmos()
    {
        Gizmos.color = new Color(0, 1, 1, 0.75f);
        Gizmos.DrawSphere(this.transform.position, 1.0f);
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(this.transform.position, 1.0f);
    }
}
