// Stand-in for the audio toolkit's AudioItem (one playable sound, addressed by its audio ID).
using System;
using UnityEngine;

[Serializable]
public class AudioItem
{
	public enum LoopMode { DoNotLoop, LoopSubitem }

	public string Name;
	public LoopMode Loop = LoopMode.DoNotLoop;
	public float Volume = 1f;
	public AudioClip Clip;
}
