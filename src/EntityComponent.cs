/*
 * Base component that ties a behaviour to its entity's EntityController. Awake reads the object
 * definition, finds the controller and subscribes to initialize, reuse and recycle, then disables
 * itself. OnInitialize re-enables it, so Update runs only after initialization; subclasses
 * override the three hooks.
 */
using System.Collections;
using Rules;
using UnityEngine;

public class EntityComponent : MonoBehaviour
{
    protected EntityController m_entityController;
    protected Rules.Object m_objectDefinition;

    public EntityController GetEntityController()
    {
        return m_entityController;
    }

    #region Unity Event Handlers

    public virtual void Awake()
    {
        ObjectDescription description = gameObject.GetComponent<ObjectDescription>();
        if (description == null)
        {
            string text = gameObject.name + " is missing an ObjectDescription component";

            // Without an ObjectDescription no events are hooked, the fields stay null and the
            // component stays enabled.
            return;
        }

        m_objectDefinition = description.ObjectDefinitionReference;
        m_entityController = gameObject.GetComponent<EntityController>();

        m_entityController.OnInitialize += new EntityController.EntityEventHandler(entityEvent_OnInitialize);
        m_entityController.OnReuse += new EntityController.EntityEventHandler(entityEvent_OnReuse);
        m_entityController.OnRecycle += new EntityController.EntityEventHandler(entityEvent_OnRecycle);

        // Disabled so Unity skips Update until entityEvent_OnInitialize enables it.
        enabled = false;

    }

    #endregion

    #region Entity Events

    protected virtual void entityEvent_OnInitialize(Hashtable data)
    {
        enabled = true;
    }

    protected virtual void entityEvent_OnReuse(Hashtable data)
    {

    }

    protected virtual void entityEvent_OnRecycle(Hashtable data)
    {

    }

    #endregion
}
