using UnityEngine;

public class UISparkle : MonoBehaviour
{
}
