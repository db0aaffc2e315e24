// Stand-in for Unity's Mesh (holds geometry arrays; bounds computed from the vertices).
using System;

namespace UnityEngine
{
	public class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];

		public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = value ?? new Vector3[0]; RecalculateBounds(); } }
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public Bounds bounds;
		int[][] m_SubMeshes = new int[1][] { new int[0] };

		public int vertexCount => m_Vertices.Length;
		public int subMeshCount { get => m_SubMeshes.Length; set => Array.Resize(ref m_SubMeshes, value); }
		public void SetTriangles(int[] tris, int submesh) { m_SubMeshes[submesh] = tris; if (submesh == 0) triangles = tris; }

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(m_Vertices[0], Vector3.zero);
			foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
			bounds = b;
		}
		/// <summary>
		/// Does nothing in this stub, which keeps no normals; Unity computes normals from the
		/// triangles and vertices.
		/// </summary>
		public void RecalculateNormals() { }
	}
}
