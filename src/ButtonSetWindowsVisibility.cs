using UnityEngine;

public class ButtonSetWindowsVisibility : MonoBehaviour
{
}
