// Stand-in for Unity's LayerMask (layer bit masks; the layer-name table is settable).
namespace UnityEngine
{
	public struct LayerMask
	{
		/// <summary>Layer names by index (Unity's project tag manager): the built-in layers, then the project layers the code names; settable.</summary>
		public static readonly string[] LayerNames = new string[32];

		static LayerMask()
		{
			LayerNames[0] = "Default";
			LayerNames[1] = "TransparentFX";
			LayerNames[2] = "Ignore Raycast";
			LayerNames[4] = "Water";
			LayerNames[5] = "UI";
			string[] project = { "Ground", "Breakable", "PassThrough", "Character", "EasyTouch", "FrontEnd" };
			for (int i = 0; i < project.Length; i++) LayerNames[8 + i] = project[i];
		}

		int m_Mask;

		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

		public static int NameToLayer(string layerName) => System.Array.IndexOf(LayerNames, layerName);
	}
}
