using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Takes entities out of play. Entities are made fresh by their spawner, so a recycled one is
/// released: its parts reset through OnRecycle, it leaves play at once and is destroyed on the
/// next frame, after the code that recycled it has finished with it.
/// </summary>
public class EntityObjectManager : Singleton<EntityObjectManager>
{
    private List<GameObject> m_released = new List<GameObject>();

    public void Initialize()
    {
        m_released.Clear();
    }

    public void Recycle(GameObject entity)
    {
        if (entity == null || m_released.Contains(entity))
        {
            return;
        }

        EntityController entityController = entity.GetComponent<EntityController>();
        if (entityController != null)
        {
            entityController.OnRecycle(null);
        }

        entity.SetActive(false);
        m_released.Add(entity);
    }

    public void Update()
    {
        Reset();
    }

    /// <summary>
    /// Destroys the released entities now, e.g. before the character bundles are reloaded.
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < m_released.Count; ++i)
        {
            if (m_released[i] != null)
            {
                Destroy(m_released[i]);
            }
        }
        m_released.Clear();
    }
}
