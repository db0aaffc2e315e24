// Stand-in for Unity's Material and Shader (hold their shader, colour, textures and named properties; draw nothing).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		/// <summary>Shader level of detail for all shaders; no limit by default.</summary>
		public static int globalMaximumLOD = int.MaxValue;

		/// <summary>One shader object per name, as a project's shaders are.</summary>
		public static Shader Find(string name)
		{
			if (name == null) return null;
			if (!s_Shaders.TryGetValue(name, out Shader s) || s == null) s_Shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();

		public Shader shader;

		public Material(Material source) { CopyPropertiesFromMaterial(source); name = source.name; }

		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

		T Get<T>(string key, T fallback) => m_Props.TryGetValue(key, out object v) && v is T t ? t : fallback;

		public bool HasProperty(string propertyName) => m_Props.ContainsKey(propertyName);
		public void SetFloat(string propertyName, float value) => m_Props[propertyName] = value;
		public void SetColor(string propertyName, Color value) => m_Props[propertyName] = value;
		public void SetTexture(string propertyName, Texture value) => m_Props[propertyName] = value;
		public Texture GetTexture(string propertyName) => Get<Texture>(propertyName, null);

		public void CopyPropertiesFromMaterial(Material source)
		{
			shader = source.shader;
			m_Props.Clear();
			foreach (var kv in source.m_Props) m_Props[kv.Key] = kv.Value;
		}

		internal override Object ShallowCopy() => new Material(this);
	}
}
