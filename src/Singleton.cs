using UnityEngine;

/// <summary>
/// One live component of type T, kept across scene loads. Create makes a GameObject named after T
/// holding the component; a T placed in a scene, or a subclass added by hand, registers itself in
/// Awake when no instance exists yet.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T s_instance;

	public static T Instance
	{
		get { return s_instance; }
	}

	public static bool Exists
	{
		get { return s_instance != null; }
	}

	public static T Create()
	{
		if (s_instance == null)
		{
			GameObject go = new GameObject(typeof(T).Name);
			DontDestroyOnLoad(go);
			s_instance = go.AddComponent<T>();
		}
		return s_instance;
	}

	public static void Destroy()
	{
		if (s_instance != null)
		{
			UnityEngine.Object.Destroy(s_instance.gameObject);
		}
		s_instance = null;
	}

	public virtual void Awake()
	{
		if (s_instance == null)
		{
			s_instance = this as T;
		}
	}
}
