// Stand-in for the audio toolkit's AudioController (plays sounds by audio ID). A plain sound device: plays nothing,
// keeps its categories, volumes and music playlist, and hands out AudioObjects that report completion.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AudioController : SingletonMonoBehaviour<AudioController>
{
	public AudioCategory[] AudioCategories = new AudioCategory[0];

	Dictionary<string, AudioItem> m_items;
	readonly List<AudioObject> m_playing = new List<AudioObject>();
	readonly List<string> m_playlist = new List<string>();
	int m_playlistIndex = -1;
	AudioObject m_music;

	protected override void Awake()
	{
		base.Awake();
		InitializeAudioItems();
	}

	/// <summary>Rebuilds the audio ID lookup from the categories.</summary>
	public void InitializeAudioItems()
	{
		m_items = new Dictionary<string, AudioItem>();
		foreach (AudioCategory category in AudioCategories)
		{
			foreach (AudioItem item in category.AudioItems)
			{
				m_items[item.Name] = item;
			}
		}
	}

	/// <summary>Forgets audio objects that are gone (after a scene change).</summary>
	public void RefreshPoolableObjects()
	{
		m_playing.RemoveAll(o => o == null || !o.IsPlaying());
	}

	static AudioItem FindItem(string audioID)
	{
		AudioController controller = Instance;
		if (controller == null || audioID == null)
		{
			return null;
		}
		if (controller.m_items == null)
		{
			controller.InitializeAudioItems();
		}
		AudioItem item;
		controller.m_items.TryGetValue(audioID, out item);
		return item;
	}

	public static bool IsValidAudioID(string audioID)
	{
		return FindItem(audioID) != null;
	}

	public static AudioCategory GetCategory(string name)
	{
		AudioController controller = Instance;
		return controller == null ? null : controller.AudioCategories.FirstOrDefault(c => c.Name == name);
	}

	public static AudioItem AddToCategory(AudioCategory category, AudioClip audioClip, string audioID)
	{
		var item = new AudioItem { Name = audioID, Clip = audioClip };
		category.AudioItems = category.AudioItems.Concat(new[] { item }).ToArray();
		AudioController controller = Instance;
		if (controller != null && controller.m_items != null)
		{
			controller.m_items[audioID] = item;
		}
		return item;
	}

	public static AudioObject Play(string audioID)
	{
		AudioController controller = Instance;
		return controller == null ? null : Play(audioID, controller.transform.position, null);
	}

	/// <summary>Returns null for an unknown audio ID.</summary>
	public static AudioObject Play(string audioID, Vector3 worldPosition, Transform parentObj)
	{
		AudioItem item = FindItem(audioID);
		if (item == null)
		{
			Debug.LogWarning("Audio item with name '" + audioID + "' does not exist");
			return null;
		}
		var go = new GameObject("AudioObject:" + audioID);
		go.transform.position = worldPosition;
		if (parentObj != null)
		{
			go.transform.parent = parentObj;
		}
		AudioObject audioObject = go.AddComponent<AudioObject>();
		audioObject.StartPlaying(item);
		Instance.m_playing.Add(audioObject);
		return audioObject;
	}

	public static void Stop(string audioID)
	{
		AudioController controller = Instance;
		if (controller == null)
		{
			return;
		}
		foreach (AudioObject audioObject in controller.m_playing.ToArray())
		{
			if (audioObject != null && audioObject.audioID == audioID)
			{
				audioObject.Stop();
			}
		}
		controller.RefreshPoolableObjects();
	}

	public static void SetMusicPlaylist(string[] playlist)
	{
		AudioController controller = Instance;
		if (controller == null)
		{
			return;
		}
		controller.m_playlist.Clear();
		controller.m_playlist.AddRange(playlist);
		controller.m_playlistIndex = -1;
	}

	public static void ClearPlaylist()
	{
		SetMusicPlaylist(new string[0]);
	}

	/// <summary>Plays the playlist from its first track; null when it is empty.</summary>
	public static AudioObject PlayMusicPlaylist()
	{
		if (Instance == null)
		{
			return null;
		}
		Instance.m_playlistIndex = -1;
		return PlayNextMusicOnPlaylist();
	}

	/// <summary>Plays the track after the current one, going round to the first after the last.</summary>
	public static AudioObject PlayNextMusicOnPlaylist()
	{
		AudioController controller = Instance;
		if (controller == null || controller.m_playlist.Count == 0)
		{
			return null;
		}
		controller.m_playlistIndex = (controller.m_playlistIndex + 1) % controller.m_playlist.Count;
		StopMusic();
		controller.m_music = Play(controller.m_playlist[controller.m_playlistIndex]);
		return controller.m_music;
	}

	public static AudioObject GetCurrentMusic()
	{
		AudioController controller = Instance;
		if (controller == null || controller.m_music == null || !controller.m_music.IsPlaying())
		{
			return null;
		}
		return controller.m_music;
	}

	public static void StopMusic()
	{
		AudioController controller = Instance;
		if (controller == null)
		{
			return;
		}
		if (controller.m_music != null)
		{
			controller.m_music.Stop();
		}
		controller.m_music = null;
	}
}
