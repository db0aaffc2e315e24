using UnityEngine;

public class FireteamFriendInfo : MonoBehaviour
{
}
