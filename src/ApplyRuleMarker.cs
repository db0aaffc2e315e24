/*
 * Runs a list of named rules on any object with CombatData that enters this trigger, provided its
 * allegiance bits overlap the marker's selected teams. After each such entry it counts the trigger
 * and deactivates the marker once an optional limit is reached. Start turns the team mask into the
 * bitmask used for the overlap test.
 */
using UnityEngine;

public class ApplyRuleMarker : MonoBehaviour 
{
    /// <summary>
    /// Team affected cant be changed cause CombatBase.allegiance is used 
    ///  Team1 = 1,
    ///  Team2 = 2,
    ///  Team3 = 4,
    ///  Team4 = 8,
    ///  Team5 = 16,
    ///  Team6 = 32,
    ///  Team7 = 64,
    ///  Team8 = 128,
    /// </summary>
    public enum TeamAffected
    {
        Team1 = 1,
        Team2 = 2,
        Team3 = 4,
        Team4 = 8,
        Team5 = 16,
        Team6 = 32,
        Team7 = 64,
        Team8 = 128
    };

    public string[] rulesToApply = new string[0];
    /// <summary>
    /// Zero or less means the marker never deactivates itself; a positive value deactivates it
    /// after that many matching entries.
    /// </summary>
    public int timesCanBeTriggered = 0;

    [EnumMaskAttribute]
    public TeamAffected teamAffected;

    private int timesTriggered = 0;
    private uint allegiance = 1;

	public void Start () 
    {
        // Each enum value is a single bit, so a multi-select mask casts straight to a bitmask; for
        // example, Team1 and Team3 give 5.
        uint newAllegiance = (uint)teamAffected;
        // fix legacy where maybe no teams are selected
        if(newAllegiance == 0)
        {
            newAllegiance = 1; // default to player
        }
        allegiance = newAllegiance;
	}

    public void OnDestroy()
    {
    }

    public void OnTriggerEnter(Collider other)
    {
        // lets check cd
        CombatData cd = other.GetComponent<CombatData>();
        if (cd == null)
        {
            return;
        }

        // This is a bitwise overlap test: with a mask of 5, an allegiance of 4 matches and an
        // allegiance of 2 does not.
        if ((allegiance & cd.Allegiance) != 0)
        {
            for(int i = 0, count = rulesToApply.Length; i < count; i++)
            {
                if( string.IsNullOrEmpty( rulesToApply[i] ) )
                {
                    continue;
                }
                Rules.Rule rule = Rules.RulesManager.Instance().GetByName<Rules.Rule>(rulesToApply[i], true);
                if (rule != null)
                {
                    // The entering object is passed as both arguments of Execute.
                    rule.Execute(other.gameObject, other.gameObject);
                }
            }
            // Each matching entry counts here, even when every name in the list was empty or
            // failed to resolve to a rule.
            timesTriggered++;
            if (timesCanBeTriggered > 0 && timesTriggered >= timesCanBeTriggered)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
