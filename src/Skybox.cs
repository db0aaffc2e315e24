using UnityEngine;

/// <summary>
/// The level's sky: shows the scene definition's sky texture on its renderer.
/// </summary>
public class Skybox : MonoBehaviour
{
	public void SetTexture(Texture texture)
	{
		GetComponent<Renderer>().material.mainTexture = texture;
	}
}
