// Stand-in for the audio toolkit's AudioCategory (a named group of audio items sharing a volume).
using System;

[Serializable]
public class AudioCategory
{
	public string Name;
	public AudioItem[] AudioItems = new AudioItem[0];
	public float Volume = 1f;
}
