/*
 * Turns this object's trigger enter, stay and exit events into collision messages. Each handler
 * skips other triggers and the creator object. It then builds a CollisionMessageData naming this
 * object, the other object and the event kind. That data goes to the EntityController on the same
 * object, wrapped in a Hashtable, and also to m_messageReceiver through SendMessage when one is
 * set. Start caches the controller and reads the creator from ObjectDescription; OverrideCreator
 * can replace the creator later.
 */
using UnityEngine;
using System.Collections;


/// <summary>
/// Forces collision messages to send to the entity controller OR the parent controller (if one exists)
/// </summary>
public class CollisionMessenger : MonoBehaviour 
{
    public class CollisionMessageData
    {
        public GameObject collider;
        public GameObject messenger;    
        public string message;
        public Vector3 collisionPoint;
    }

    public GameObject m_messageReceiver;
    
    private EntityController m_entityController;
    /// <summary>
    /// All three handlers ignore this object's colliders. It stays null unless an ObjectDescription
    /// or OverrideCreator sets it.
    /// </summary>
    private GameObject m_creator;

    public void Start()
    {
        m_entityController = GetComponent<EntityController>();

        ObjectDescription desc = GetComponent<ObjectDescription>();
        if (desc != null)
        {
            m_creator = desc.Creator;
        }
    }

    /// <summary>
    /// If this is called before Start, Start overwrites the value whenever an ObjectDescription is
    /// present.
    /// </summary>
    public void OverrideCreator(GameObject newCreator)
    {
        m_creator = newCreator;
    }

    public void OnTriggerEnter(Collider collider)
    {
        // Ignoring triggers means only non-trigger colliders produce messages.
        if (collider.isTrigger || collider.gameObject == m_creator)
        {
            return;
        }
        CollisionMessageData messagedata = new CollisionMessageData();
        messagedata.messenger = this.gameObject;
        // The message text lets a single CollisionMessage receiver tell the three events apart.
        messagedata.message = "OnCollisionEnter";
        messagedata.collider = collider.gameObject;
                
        if (m_entityController != null)
        {
            Hashtable table = new Hashtable();
            table[EntityEventData.ENTITY_DATA_COLLISION_MESSAGE] = messagedata;
            
            m_entityController.OnEnterCollision(table);
        }

        if (m_messageReceiver != null)
        {
            // DontRequireReceiver avoids an error when the receiver has no CollisionMessage
            // method.
            m_messageReceiver.SendMessage("CollisionMessage", messagedata, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void OnTriggerStay(Collider collider)
    {   
        // Called on every physics step while the overlap lasts, so this builds a new message and
        // table each time.
        if (collider.isTrigger || collider.gameObject == m_creator)
        {
            return;
        }

        CollisionMessageData messageData = new CollisionMessageData();
        messageData.messenger = this.gameObject;
        messageData.message = "OnCollisionStay";
        messageData.collider = collider.gameObject;

        if (m_entityController != null)
        {
            Hashtable table = new Hashtable();
            table[EntityEventData.ENTITY_DATA_COLLISION_MESSAGE] = messageData;

            m_entityController.OnStayCollision(table);
        }

        if (m_messageReceiver != null)
        {
            m_messageReceiver.SendMessage("CollisionMessage", messageData, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void OnTriggerExit(Collider collider)
    {
        if (collider.isTrigger || collider.gameObject == m_creator)
        {
            return;
        }

        CollisionMessageData messageData = new CollisionMessageData();
        messageData.messenger = this.gameObject;
        messageData.message = "OnCollisionExit";
        messageData.collider = collider.gameObject;

        if (m_entityController != null)
        {
            Hashtable table = new Hashtable();
            table[EntityEventData.ENTITY_DATA_COLLISION_MESSAGE] = messageData;
            
            m_entityController.OnExitCollision(table);
            
        }   

        if (m_messageReceiver != null)
        {
            m_messageReceiver.SendMessage("CollisionMessage", messageData, SendMessageOptions.DontRequireReceiver);
        }           
    }   
}
