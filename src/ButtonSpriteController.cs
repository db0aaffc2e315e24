using UnityEngine;

public class ButtonSpriteController : MonoBehaviour
{
}
