using System.Collections.Generic;
using UnityEngine;
using Rules;

/// <summary>
/// Merges a character's equipment meshes into its own skinned mesh, and gives the merged mesh one
/// texture atlas, so the character draws as a single object.
/// </summary>
public static class CombineMeshesAndTextures
{
    /// <summary>
    /// Copies every source mesh into target's skinned mesh, in target's space, with the source
    /// bones replaced by the bones of the same name under root; submeshes follow mode.
    /// </summary>
    public static void DoCombineSkinnedMeshes(SkinnedMeshRenderer[] sources, Transform root, Transform parent, GameObject target, SkinMeshCombineUtility.MergeMode mode)
    {
        Dictionary<string, Transform> skeleton = new Dictionary<string, Transform>();
        foreach (Transform bone in root.GetComponentsInChildren<Transform>(true))
        {
            if (!skeleton.ContainsKey(bone.name))
            {
                skeleton.Add(bone.name, bone);
            }
        }

        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<Transform> bones = new List<Transform>();
        List<Material> materials = new List<Material>();
        List<List<int>> submeshes = new List<List<int>>();

        foreach (SkinnedMeshRenderer source in sources)
        {
            Mesh mesh = source.sharedMesh;
            if (mesh == null)
            {
                continue;
            }

            Material material = source.sharedMaterial;
            int submesh = 0;
            if (mode == SkinMeshCombineUtility.MergeMode.SubmeshesPerInstance || submeshes.Count == 0)
            {
                submesh = submeshes.Count;
            }
            else if (mode == SkinMeshCombineUtility.MergeMode.SubmeshPerMaterial)
            {
                submesh = materials.IndexOf(material);
                if (submesh < 0)
                {
                    submesh = submeshes.Count;
                }
            }
            if (submesh == submeshes.Count)
            {
                submeshes.Add(new List<int>());
                materials.Add(material);
            }

            int offset = vertices.Count;
            foreach (Vector3 vertex in mesh.vertices)
            {
                vertices.Add(target.transform.InverseTransformPoint(source.transform.TransformPoint(vertex)));
            }
            for (int i = 0; i < mesh.vertexCount; ++i)
            {
                uvs.Add(i < mesh.uv.Length ? mesh.uv[i] : Vector2.zero);
            }
            foreach (int index in mesh.triangles)
            {
                submeshes[submesh].Add(index + offset);
            }

            foreach (Transform bone in source.bones)
            {
                Transform own;
                bones.Add(bone != null && skeleton.TryGetValue(bone.name, out own) ? own : bone);
            }
        }

        SkinnedMeshRenderer renderer = target.GetComponent<SkinnedMeshRenderer>();
        if (renderer == null)
        {
            renderer = target.AddComponent<SkinnedMeshRenderer>();
        }
        if (target.transform.parent != parent)
        {
            target.transform.parent = parent;
        }

        Mesh combined = new Mesh();
        combined.name = target.name + "_combined";
        combined.vertices = vertices.ToArray();
        combined.uv = uvs.ToArray();
        combined.subMeshCount = submeshes.Count;
        for (int i = 0; i < submeshes.Count; ++i)
        {
            combined.SetTriangles(submeshes[i].ToArray(), i);
        }
        combined.RecalculateNormals();

        renderer.sharedMesh = combined;
        renderer.bones = bones.ToArray();
        renderer.sharedMaterials = materials.ToArray();
    }

    /// <summary>
    /// Makes a square atlas of the given size for target and puts it on all of target's
    /// materials. Each source's layout entry says where its texture goes in the atlas; the
    /// merged mesh's texture coordinates are moved into that area.
    /// </summary>
    public static Texture GenerateTextureAtlas(SkinnedMeshRenderer target, SkinnedMeshRenderer[] sources, EquipmentAtlasLayout[] layout, int size, bool mipmap)
    {
        Texture2D atlas = new Texture2D(size, size, TextureFormat.RGBA32, mipmap);
        atlas.name = target.name + "_atlas";

        Mesh mesh = target.sharedMesh;
        if (mesh != null && size > 0)
        {
            Vector2[] uv = mesh.uv;
            int start = 0;
            for (int i = 0; i < sources.Length && i < layout.Length; ++i)
            {
                int count = sources[i].sharedMesh != null ? sources[i].sharedMesh.vertexCount : 0;
                for (int v = start; v < start + count && v < uv.Length; ++v)
                {
                    uv[v] = new Vector2((layout[i].x + uv[v].x * layout[i].width) / size,
                                        (layout[i].y + uv[v].y * layout[i].height) / size);
                }
                start += count;
            }
            mesh.uv = uv;
        }

        foreach (Material material in target.sharedMaterials)
        {
            if (material != null)
            {
                material.mainTexture = atlas;
            }
        }
        return atlas;
    }
}
