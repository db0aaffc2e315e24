/*
 * Loads the named scene additively in Awake. Each frame it then looks for a root object with the
 * scene's name and gives each child renderer's shared material the shader that Shader.Find returns
 * for the same name.
 */
using UnityEngine;

public class PrefabReference : MonoBehaviour
{
	public string scene = string.Empty;
	private bool levelLoaded = false;
	private bool shadersReset = false;

	private void Awake ()
	{
		// An empty scene name loads nothing, so Update never finds a root.
		if (!levelLoaded && !string.IsNullOrEmpty(scene))
		{
			Application.LoadLevelAdditive(scene);
			levelLoaded = true;
		}
	}

	private void Update()
	{
		if (!shadersReset)
		{
			GameObject loadedLevel = GameObject.Find(scene);
			if (loadedLevel != null)
			{
				Renderer[] renderers = loadedLevel.GetComponentsInChildren<Renderer>(true);
				for(int i = 0; i < renderers.Length; i++)
				{
					if (renderers[i].sharedMaterial != null)
					{
						string shaderName = renderers[i].sharedMaterial.shader.name;
						// A material whose shader name is not found keeps its shader. Because
						// sharedMaterial is changed, every renderer using that material sees the
						// change.
						Shader newShader = Shader.Find(shaderName);
						if (newShader!=null)
						{
							renderers[i].sharedMaterial.shader = newShader;
						}
					}
				}
			}
			// Set only once the root is found, so the pass runs once, after the scene has
			// loaded.
			shadersReset = loadedLevel != null;
		}
	}
}
