using UnityEngine;

public class ChatManager : MonoBehaviour
{
}
