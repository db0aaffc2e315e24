/*
 * Spins the session's inventory player model about its local Y axis as the pointer drags sideways,
 * and shows the player attributes when pressed.
 */
using UnityEngine;

public class CharacterRotationArea : MonoBehaviour
{
    public float dragScaler = 1f;

    private Vector3 m_characterEulerRotation;
    private Transform m_characterTransform;

    public void OnDrag(Vector2 delta)
    {
        if (m_characterTransform == null)
        {
            m_characterTransform = GameManager.Instance.SessionData.InventoryPlayerObject.transform;
        }

        if (m_characterTransform)
        {
            m_characterEulerRotation = m_characterTransform.localRotation.eulerAngles;
            // Only horizontal drag counts: a delta.x of 10 with dragScaler 1 adds 10 degrees of
            // yaw.
            m_characterEulerRotation.y += delta.x * dragScaler;
            m_characterTransform.localRotation = Quaternion.Euler(m_characterEulerRotation);
        }
    }

    public void OnPress(bool isDown)
    {
        if (isDown)
        {
            InventoryScreenContext.ShowPlayerAttributes();
        }
    }
}
