// Stand-in for Prime31's AbstractManager (the scene object that receives a native plugin's messages).
using System;
using UnityEngine;

namespace Prime31
{
	public class AbstractManager : MonoBehaviour
	{
		/// <summary>Puts one manager of the given type on the shared "prime[31]" object, kept across scenes.</summary>
		public static MonoBehaviour initialize(Type type)
		{
			GameObject go = GameObject.Find("prime[31]");
			if (go == null)
			{
				go = new GameObject("prime[31]");
				DontDestroyOnLoad(go);
			}
			Component existing = go.GetComponent(type);
			return (MonoBehaviour)(existing != null ? existing : go.AddComponent(type));
		}
	}
}
