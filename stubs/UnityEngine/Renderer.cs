// Stand-in for Unity's renderers (Renderer, SkinnedMeshRenderer): hold materials, bounds and flags; draw nothing.
using System.Linq;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		bool m_Instanced;

		public bool enabled = true;

		/// <summary>
		/// A box at the position sized by lossyScale, unlike Unity, whose bounds enclose the drawn
		/// geometry.
		/// </summary>
		public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);

		public Material sharedMaterial
		{
			get => m_Materials.Length > 0 ? m_Materials[0] : null;
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
		}
		public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set { m_Materials = value ?? new Material[0]; m_Instanced = false; } }

		/// <summary>As Unity: the first use gives this renderer its own copies of its materials.</summary>
		public Material material
		{
			get { Instance(); return sharedMaterial; }
			set => sharedMaterial = value;
		}
		public Material[] materials { get { Instance(); return sharedMaterials; } set => sharedMaterials = value; }

		void Instance()
		{
			if (m_Instanced) return;
			m_Materials = m_Materials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
			m_Instanced = true;
		}

		internal override Object ShallowCopy()
		{
			var copy = (Renderer)base.ShallowCopy();
			copy.m_Materials = (Material[])m_Materials.Clone();
			copy.m_Instanced = false;
			return copy;
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public Transform[] bones = new Transform[0];

		public override Bounds bounds => sharedMesh != null ? new Bounds(transform.TransformPoint(sharedMesh.bounds.center), Vector3.Scale(sharedMesh.bounds.size, transform.lossyScale)) : base.bounds;
	}
}
