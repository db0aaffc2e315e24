using UnityEngine;

public class FireteamRewardPopup : MonoBehaviour
{
}
