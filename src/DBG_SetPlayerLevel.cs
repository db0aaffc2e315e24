using UnityEngine;
using TalviNia;

/// <summary>
/// Level entry hook; submitting text currently has no effect.
/// </summary>
public class DBG_SetPlayerLevel : MonoBehaviour
{
    // Use this for initialization
    public void Start()
    {
    }



    public void OnSubmit(string text)
    {

    }
}
