/*
 * Gives a projectile a one-time forward push and triggers its death event once it leaves the
 * camera view. Initialize must run before the first LateUpdate. It caches components and the main
 * camera, sets the launch force from rules speed, and fixes the box used for culling. Objects with
 * a MovementController skip the self-culling.
 */
using UnityEngine;

public class ProjectileMovement: MonoBehaviour
{
   
    Rigidbody m_rb;

    MovementController m_mc;

    private Plane[] planes;
    private Camera mainCamera;
    private Bounds bounds;

    public Vector3 boundingRect = new Vector3(1f, 1f, 1f);

    public void Initialize()
    {
        m_mc = gameObject.GetComponent<MovementController>();
        m_rb = gameObject.GetComponent<Rigidbody>();

        if (m_rb != null)
        {
            m_rb.drag = 0;
            m_rb.useGravity = false;

            // Speed is (base + flat modifier) scaled by the percent modifier: base 10, modifier 2
            // and percent 150 give 18; a percent of 0 gives 0.
            float effective_speed = gameObject.GetComponent<ObjectDescription>().ObjectDefinitionReference.speed;
            Rules.RulesMixin rules_mixin = RulesSystemCallbacks.Instance.GetRulesMixin(gameObject);
            float speed_mod = rules_mixin.GetModifier(Rules.ModifierType.Speed);
            float speed_mod_percent = rules_mixin.GetModifier(Rules.ModifierType.SpeedPercent);
            effective_speed += speed_mod;
            effective_speed *= speed_mod_percent * 0.01f;
            if(effective_speed < 0)
            {
                effective_speed = 0;
            }
            var force = transform.forward * effective_speed;
            m_rb.AddForce(force);
        }

        // The box size is taken only once here, and LateUpdate moves only its center; with no
        // collider or skinned mesh, boundingRect serves as the half-extents.
        Collider col = GetComponent<Collider>();
        if (col != null)
        {
            bounds = col.bounds;
        }
        else
        {
            SkinnedMeshRenderer sm = GetComponentInChildren<SkinnedMeshRenderer>();
            if (sm != null)
            {
                bounds = sm.bounds;
            }
            else
            {
                Vector3 pos = transform.position;
                bounds.center = pos;
                bounds.extents = boundingRect;
            }
        }

        mainCamera = Camera.main;
    }

    private void OnDisable()
    {
        // Clears velocity so the body has none if it is enabled again.
        if (m_rb != null)
            m_rb.velocity = Vector3.zero;
    }

    void LateUpdate()
    {
        // autonomous projectiles cull themselves
        if (m_mc == null)
        {
            planes = GeometryUtility.CalculateFrustumPlanes(mainCamera);
            bounds.center = transform.position;
            bool insideFrustum = GeometryUtility.TestPlanesAABB(planes, bounds);

            // Deactivate if not in frustum
            if (!insideFrustum)
            {
                Rules.RulesMixin rules_mixin = RulesSystemCallbacks.Instance.GetRulesMixin(gameObject);
                // Cull onEvent
                rules_mixin.OnEvent("death", gameObject, gameObject, null);
            }
        }
    }
}
