/// <summary>
/// Options for merging skinned meshes into one.
/// </summary>
public class SkinMeshCombineUtility
{
    /// <summary>
    /// How the merged mesh is split into submeshes (one material each).
    /// </summary>
    public enum MergeMode
    {
        /// <summary>One submesh for everything.</summary>
        NoSubmeshes,
        /// <summary>One submesh per source mesh.</summary>
        SubmeshesPerInstance,
        /// <summary>One submesh per distinct source material.</summary>
        SubmeshPerMaterial
    }
}
