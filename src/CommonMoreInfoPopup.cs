using UnityEngine;

/// <summary>
/// The store's "more info" popup about an item. The purchase screen names it by its MoreInfo
/// alias and calls nothing on it.
/// </summary>
public class CommonMoreInfoPopup : MonoBehaviour
{
}
