/*
 * Awards a one-shot pickup when any player comes within a fixed radius of this object. Each frame
 * Update checks squared distances to all players, and the first one in range triggers AwardBoost.
 * AwardBoost credits the main player, whichever player came near, by adding to its boost counters
 * or currency and to the session's level results. It then shows a floating text kicker and starts
 * a coroutine that swaps the effects, queues the pickup sound and deactivates the object after
 * half a second. Start must run before Update so that the squared radius and the main player's
 * CombatData are ready.
 */
using TalviNia;
using Rules;
using Audio;
using Utilities;
using System.Collections;
using UnityEngine;

public class BoostAwardMarker : MonoBehaviour
{
    public enum BoostAwardType
    {
        None,
        Rage,
        Grenade,
        HealthPack,
        Currency,
    };
    public BoostAwardType BoostType;
    public string pickUpSFXTrigger = "TreasureChest";

    public GameObject activeVFX;
    public GameObject pickUpVFX;
    
    /// <summary>
    /// Base amount for the Currency type, before the loot-value modifier is applied; it is hidden
    /// in the Inspector.
    /// </summary>
    [HideInInspector] public int currencyValue;

    private int BoostsAwarded = 1;
    /// <summary>
    /// Pickup radius in world units. Start squares it so that Update can compare it with
    /// sqrMagnitude and skip a square root; the default 3 becomes 9.
    /// </summary>
    private float distance = 3.0f;
    private float distanceSqr;
    private CombatData mainPlayerCD;

    // kicker shit
    Color kickerColor = Color.white;
    Color kickerGrenadeColor = new Color(.96f, .96f, .459f, 0);
    Color kickerEnrageColor = new Color(.267f, 0f, .404f, 0);
    Color kickerHealthColor = new Color(.941f, .055f, .055f, 0);
    Color kickerCurrencyColor = new Color(.64f, .64f, .64f, 0);

    // internal-only
    bool _triggered = false;

    private void Start()
    {
        distanceSqr = distance * distance;
        mainPlayerCD = LevelManager.Instance.MainPlayer.GetComponent<CombatData>();
    }

    private void Update()
    {
        // find dist to player
        if (!_triggered && LevelManager.Exists)
        {
            for (int i = 0; i < LevelManager.Instance.Players.Count; i++)
            {
                var distSqr = (LevelManager.Instance.Players[i].transform.position - transform.position).sqrMagnitude;
                if (distSqr <= distanceSqr)
                {
                    AwardBoost();
                    // Setting this flag stops later frames from awarding again while the pickup
                    // coroutine is still running.
                    _triggered = true;
                    break;
                }
            }
        }
    }

    private void AwardBoost()
    {
        // display kicker
        string kickerText = string.Empty;
        var levelResults = GameManager.Instance.SessionData.levelResultsData;
        switch (BoostType)
        {
            // give player the item
            case BoostAwardType.Rage:
                // The player's counter and the level results' counter rise by the same amount
                // under the same short key; Grenade and HealthPack below follow the same pattern.
                mainPlayerCD.pickedUpBoosts["r"] += BoostsAwarded;
                levelResults.pickedUpBoosts["r"] += BoostsAwarded;
                // set display info
                kickerText = LocManager.Instance.GetLocString("rageBoost_id");
                kickerText = string.Format("{0} x{1}", kickerText, BoostsAwarded);
                kickerColor = kickerEnrageColor;
                break;
            case BoostAwardType.Grenade:
                mainPlayerCD.pickedUpBoosts["g"] += BoostsAwarded;
                levelResults.pickedUpBoosts["g"] += BoostsAwarded;
                // set display info
                kickerText = LocManager.Instance.GetLocString("grenadeBoost_id");
                kickerText = string.Format("{0} x{1}", kickerText, BoostsAwarded);
                kickerColor = kickerGrenadeColor;
                break;
            case BoostAwardType.HealthPack:
                mainPlayerCD.pickedUpBoosts["hp"] += BoostsAwarded;
                levelResults.pickedUpBoosts["hp"] += BoostsAwarded;
                // set display info
                kickerText = LocManager.Instance.GetLocString("healthPackBoost_id");
                kickerText = string.Format("{0} x{1}", kickerText, BoostsAwarded);
                kickerColor = kickerHealthColor;
                break;
            case BoostAwardType.Currency:
                // award the pickup
                var mainplayergtt = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<GameplayStatTracker>();
                int lootValuePercent = mainPlayerCD.rulesMixin.GetModifier(ModifierType.LootValuePercent);
                // add currency to levels result, as if we killed it.
                int newCurrValue = currencyValue + (int)(currencyValue * lootValuePercent * .01f);
                mainplayergtt.LevelGainedCurrency += newCurrValue;
                // do display - silver only
                kickerText = LocManager.Instance.GetLocString("currencySilver");
                kickerText = string.Format("+{0} {1}", newCurrValue, kickerText);
                kickerColor = kickerCurrencyColor;
                break;
        }

        // only show kicker when setup
        if (!string.IsNullOrEmpty(kickerText))
        {
            // Reached only when the text is non-empty. BoostType None leaves the text empty, so it
            // shows no kicker but still runs the pickup coroutine below.
            Vector3 screenSpace = WorldObjectHelpers.ConvertWorldPosToUIPos(transform.position);
            TextKickerGroup.Instance.AddKicker(screenSpace, 1.07f, kickerText, kickerColor, null);
        }

        // play sound and show pickup vfx
        StartCoroutine( PickupVFXAndDisable( 0.5f ) );
    }

    /// <summary>
    /// Hides the idle effect and shows the pickup effect. If the rule lookup finds a sound trigger
    /// by that name, it queues the sound on the main player's transform. It then waits waitTime
    /// seconds and deactivates the object.
    /// </summary>
    private IEnumerator PickupVFXAndDisable( float waitTime )
    {
        activeVFX.SetActive(false);
        pickUpVFX.SetActive(true);
        SFXTrigger sfxTrigger = RulesManager.Instance().GetByName<SFXTrigger>(pickUpSFXTrigger, true);
        if (sfxTrigger != null)
        {
            Singleton<AudioManager>.Instance.QueueSFX(sfxTrigger, Singleton<LevelManager>.Instance.MainPlayer.transform, null, sfxTrigger.sfxAlterList);
        }
        yield return new WaitForSeconds( waitTime );
        gameObject.SetActive(false);
    }
}
