using UnityEngine;

public class CrusadeRewardPopup : MonoBehaviour
{
}
