using UnityEngine;

public class CommonMoreInfoPopup : MonoBehaviour
{
}
