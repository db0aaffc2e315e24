/*
 * Turns a rules object definition into a working game object. Setup, which does its work once per
 * instance, adds the scripts the definition lists and configures the rigidbody and collider, mesh
 * combining, layer and entity controller. It then applies the definition's statuses through the
 * rules mixin and keeps the resulting instances. Later calls skip that work but still raise
 * OnSetupComplete. ReApplyStatuses uses the stored instances to swap old statuses for fresh ones.
 */
using UnityEngine;
using System.Collections.Generic;
using Rules;

public class ObjectDescription : MonoBehaviour 
{
    public GameObject Creator;

    [HideInInspector]
    private bool m_setupComplete = false;
    public Rules.Object ObjectDefinitionReference;
    public Rules.RulesMixin rulesMixin;
    public List<Rules.StatusInstance> objectDescStatuses = new List<StatusInstance>();
    public List<string> statusesApplied = new List<string>();

    public delegate void ObjectDescriptionEventHandler( GameObject obj );
    /// <summary>
    /// Starts as an empty delegate, so Setup can invoke it without a null check.
    /// </summary>
    public ObjectDescriptionEventHandler OnSetupComplete = delegate( GameObject param ){ return; };

    public string objectType = string.Empty;

    /// <summary>
    /// Without a definition nothing happens and OnSetupComplete is not raised. level is handed to
    /// each AddStatus call, and -1 is the default.
    /// </summary>
    public void Setup( int level = -1 )
    {
        if( ObjectDefinitionReference == null )
        {
            return;
        }

        if( !m_setupComplete )
        {
            using( TalviNia.Benchmark.Start( "Adding Components" ) )
            {
                //Add the cs scripts required for object rules
                foreach( string cs in ObjectDefinitionReference.componentList )
                {
                    // Components are named by string. Any the object already has are left alone,
                    // so no script ends up on it twice.
                    if( this.gameObject.GetComponent(cs) == null )
                    {
                        this.gameObject.AddComponent(cs);
                    }
                }
            }

            using( TalviNia.Benchmark.Start( "Setting up Rigid Body" ) )
            {
                //Set rigidbody of object
                SetupRigidbodyComponent();
            }

        
            using( TalviNia.Benchmark.Start( "Setting up Combined Mesh" ) )
            {
                // Is this object marked to be built with a combined mesh? 
                CharacterManager characterManager = this.gameObject.GetComponent<CharacterManager>();
                if( characterManager != null )
                {
                    characterManager.CombineMesh = ObjectDefinitionReference.combineMesh;
                }
            }


            using( TalviNia.Benchmark.Start( "Setting up Layer" ) )
            {
                //Set objects layer, and all children
                string layerName = ObjectDefinitionReference.layer;
                if( !string.IsNullOrEmpty( layerName ) )
                {
                    Utilities.LayerHelpers.SetLayersRecursively( this.gameObject, layerName, float.PositiveInfinity );
                }
            }

            using( TalviNia.Benchmark.Start( "Setting up Entity Controller" ) )
            {
                EntityController entityController = this.GetComponent<EntityController>();
                if( entityController != null )
                {
                    // Initialize is called before Reuse, both with null.
                    entityController.OnInitialize( null );
                    entityController.OnReuse( null );
                }
            }

            // objectType is set from the definition's name only on the first successful Setup.
            objectType = ObjectDefinitionReference.name;

            using( TalviNia.Benchmark.Start( "Adding all Object Description Statuses" ) )
            {
                // The mixin is stored so ReApplyStatuses can remove these same statuses later.
                // Each instance is kept in objectDescStatuses and its name in statusesApplied, in
                // definition order.
                rulesMixin = Rules.RulesManager.Instance().callbacks.GetRulesMixin(this.gameObject);
                foreach( Status status in ObjectDefinitionReference.statusList )
                {
                    objectDescStatuses.Add( rulesMixin.AddStatus( status, this.gameObject, this.gameObject, level ) );
                    statusesApplied.Add( status.name );
                }
            }

            // This flag makes repeat calls skip straight to raising OnSetupComplete, and it gates
            // ReApplyStatuses.
            m_setupComplete = true;
        }

        OnSetupComplete( this.gameObject );
    }

    /// <summary>
    /// Instantiates the correct rigidbody components based on the definition.
    /// </summary>
	void SetupRigidbodyComponent()
    {
        // Only rigidbody movement gets physics, and an existing Rigidbody is reused.
        if (ObjectDefinitionReference.movementType == Rules.MovementType.RIGIDBODY)
        {
            Rigidbody body = this.gameObject.GetComponent<Rigidbody>();
            if (body == null)
                body = this.gameObject.AddComponent<Rigidbody>();
            if (body != null)
            {
                // Assigning replaces any earlier constraints. Rotation and Z position are always
                // frozen, and lockPosition freezes X and Y too.
                body.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionZ;
                if (ObjectDefinitionReference.lockPosition)
                    body.constraints = body.constraints | RigidbodyConstraints.FreezePosition;
                body.useGravity = false;
                body.interpolation = RigidbodyInterpolation.Interpolate;

                SetupRigidbodyCollider();
            }
        }
    }
	
    /// <summary>
    /// Instantiates the correct collider components based on the definition.
    /// </summary>
	void SetupRigidbodyCollider()
    {
        // A character controller collider, a null collider, or any definition type not matched
        // below gets no Unity collider. A capsule, sphere or box gets a new one built from the
        // definition, with centre and size parsed from strings. CollisionMessenger is added in
        // every case.
        Rules.Collider collider = ObjectDefinitionReference.collider;

        if (collider is Rules.CharacterControllerCollider)
        {
        }
        else if (collider is Rules.CapsuleCollider)
        {
            Rules.CapsuleCollider def = collider as Rules.CapsuleCollider;
            UnityEngine.CapsuleCollider capsuleCollider = this.gameObject.AddComponent<UnityEngine.CapsuleCollider>();
            capsuleCollider.isTrigger = def.isTrigger;
            capsuleCollider.center = Utilities.StringParseHelper.ParseVector3(def.center);
            capsuleCollider.radius = def.radius;
            capsuleCollider.height = def.height;
        }
        else if (collider is Rules.SphereCollider)
        {
            Rules.SphereCollider def = collider as Rules.SphereCollider;
            UnityEngine.SphereCollider sphereCollider = this.gameObject.AddComponent<UnityEngine.SphereCollider>();
            sphereCollider.isTrigger = def.isTrigger;
            sphereCollider.center = Utilities.StringParseHelper.ParseVector3(def.center);
            sphereCollider.radius = def.radius;
        }
        else if (collider is Rules.BoxCollider)
        {
            Rules.BoxCollider def = collider as Rules.BoxCollider;
            UnityEngine.BoxCollider boxCollider = this.gameObject.AddComponent<UnityEngine.BoxCollider>();
            boxCollider.isTrigger = def.isTrigger;
            boxCollider.center = Utilities.StringParseHelper.ParseVector3(def.center);
            boxCollider.size = Utilities.StringParseHelper.ParseVector3(def.size);
        }

        this.gameObject.AddComponent<CollisionMessenger>();
    }

    /// <summary>
    /// Reads the definition directly, so ObjectDefinitionReference must be set.
    /// </summary>
    public string GetObjectName()
    {
        return ObjectDefinitionReference.name;
    }

    /// <summary>
    /// Does nothing before Setup has finished. It removes every stored instance, then re-adds each
    /// definition status with level -1 rather than the level Setup used. statusesApplied is left as
    /// it was.
    /// </summary>
    public void ReApplyStatuses()
    {
        if( m_setupComplete )
        {
            for( int i = 0, count = objectDescStatuses.Count; i < count; ++i )
            {
                rulesMixin.RemoveStatus(objectDescStatuses[i], true);
            }
            objectDescStatuses.Clear();

            for( int i = 0, count = ObjectDefinitionReference.statusList.Count; i < count; ++i )
            {
                Rules.Status status = ObjectDefinitionReference.statusList[i];
                objectDescStatuses.Add( rulesMixin.AddStatus( status, this.gameObject, this.gameObject, -1 ) );
            }
        }
    }
}
