// Stand-in for Unity's Application (scene loading through a host-set loader, data folder, platform facts).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		// Builds a scene by name (additive or not); by default from its view in src/Resources/Scenes/. The objects it
		// creates wake (Awake, OnEnable) once it returns, after their fields are set. Without it a load only clears the old scene.
		public static Action<string, bool> SceneLoader = UnityEngine.SceneLoader.Load;

		public static string loadedLevelName { get; private set; } = "";
		public static bool isLoadingLevel { get; private set; }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static string unityVersion { get { return "4.6.0f3"; } }
		public static bool genuineCheckAvailable { get { return true; } }
		public static bool genuine { get { return false; } }

		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("CARNAGE_DATA_DIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "carnage-data");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		// Tells every script the application is ending (OnApplicationQuit); the start then stops.
		public static void Quit()
		{
			EngineLoop.Broadcast("OnApplicationQuit");
		}

		public static void LoadLevel(string name) { Load(name, false); }

		public static void LoadLevelAdditive(string name) { Load(name, true); }

		static readonly List<KeyValuePair<string, bool>> s_pendingLoads = new List<KeyValuePair<string, bool>>();

		// As in Unity, the load happens at the end of the current frame.
		static void Load(string name, bool additive)
		{
			s_pendingLoads.Add(new KeyValuePair<string, bool>(name, additive));
			if (!additive) isLoadingLevel = true;
		}

		internal static void ProcessLoads()
		{
			while (s_pendingLoads.Count > 0)
			{
				KeyValuePair<string, bool> load = s_pendingLoads[0];
				s_pendingLoads.RemoveAt(0);
				if (!load.Value)
				{
					foreach (GameObject g in Object.s_all.OfType<GameObject>().Where(g => !g.m_destroyed && !g.m_isAsset && g.transform.parent == null && !g.m_dontDestroy).ToList())
						g.DestroyNow();
					loadedLevelName = load.Key;
				}
				if (SceneLoader != null) GameObject.Wake(new HashSet<GameObject>(EngineLoop.Build(() => SceneLoader(load.Key, load.Value))));
			}
			isLoadingLevel = false;
		}

		internal static void Reset()
		{
			s_pendingLoads.Clear();
			isLoadingLevel = false;
			loadedLevelName = "";
		}
	}
}
