using UnityEngine;

/// <summary>
/// Swaps a level piece's shader by distance to the camera: the full shader within lodDistance,
/// the cheaper reduced shader beyond it.
/// </summary>
public class DynamicShaderLOD : MonoBehaviour
{
    public Shader fullShader;
    public Shader reducedShader;
    public float lodDistance = 65.0f;

    private Renderer m_renderer;
    private bool m_reduced = false;

    public void Start()
    {
        m_renderer = GetComponent<Renderer>();
    }

    public void Update()
    {
        Camera camera = Camera.main;
        if (m_renderer == null || camera == null || reducedShader == null)
        {
            return;
        }

        bool reduce = (transform.position - camera.transform.position).sqrMagnitude > lodDistance * lodDistance;
        if (reduce != m_reduced)
        {
            m_reduced = reduce;
            foreach (Material material in m_renderer.sharedMaterials)
            {
                material.shader = reduce ? reducedShader : fullShader;
            }
        }
    }
}
