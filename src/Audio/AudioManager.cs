/*
 * Plays sound effects and music through AudioController and tracks each playing AudioObject by
 * trigger tag, by owning status and by the GameObject whose death should silence it, so that sound
 * alters can be attached to and removed from those objects. Global alters are filed by tag and
 * reach both objects already playing and ones started later, while local alters belong to one
 * object keyed by its instance ID. Stopped alter instances go back to per-type queues for reuse.
 * Initialize must run first, since it creates the music trigger stack and subscribes to scene
 * transitions. Music triggers form a stack whose front entry sets the playlist, and Update ticks
 * active alters and drains queued effects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;
using Rules;

namespace Audio
{
	/// <summary>
	/// Initialize reads the RulesHandle from this same GameObject, so the attribute makes sure one
	/// is present.
	/// </summary>
	[RequireComponent(typeof(RulesHandle))]
	public class AudioManager : Singleton<AudioManager>
	{
		/// <summary>
		/// Every effect started by PlaySFX and not yet stopped; StopSoundEffect removes entries and
		/// the pre-transition handler empties it.
		/// </summary>
		private List<AudioObject> m_activeAudioObjects = new List<AudioObject>();
		/// <summary>
		/// Effects keyed by the id of the StatusInstance that started them; StatusExpired stops the
		/// whole list and drops the key.
		/// </summary>
		private Dictionary<int, List<AudioObject>> m_audioObjectsByStatusID = new Dictionary<int, List<AudioObject>>();
		/// <summary>
		/// Effects, and music started after a trigger was saved, keyed by trigger tag, so a global
		/// alter applied later can find its targets.
		/// </summary>
		private Dictionary<string, List<AudioObject>> m_audioObjectbyTags = new Dictionary<string, List<AudioObject>>();

		/// <summary>
		/// Set by PlayMusicPlaylist and cleared by StopMusicPlaylist.
		/// </summary>
		private AudioObject m_musicObjectPlaying;

		// Alter Stuff
		private Dictionary<int, List<SoundAlterInstance>> m_soundAltersByStatusID = new Dictionary<int, List<SoundAlterInstance>>();
		/// <summary>
		/// Global alters keyed by each tag in their definition's affectedTags; PlaySFX and
		/// PlayMusicPlaylist read this to attach existing alters to new objects.
		/// </summary>
		private Dictionary<string, List<SoundAlterInstance>> m_soundAltersByTags = new Dictionary<string, List<SoundAlterInstance>>();
		private List<SoundAlterInstance> m_activeSoundAlters = new List<SoundAlterInstance>();
		/// <summary>
		/// Kept in step with m_activeSoundAlters by every add and remove, and used as the loop
		/// bound in Update and StopSoundEffect.
		/// </summary>
		private int m_activeSoundAltersCount = 0;
		/// <summary>
		/// Idle alter instances per type name: StopSoundAlter enqueues here and
		/// GetOrCreateAlterInstance dequeues before constructing a new one.
		/// </summary>
		private Dictionary<string, Queue<Audio.SoundAlterInstance>> m_soundAlterPoolByType = new Dictionary<string, Queue<SoundAlterInstance>>();
		/// <summary>
		/// Local alters per AudioObject.GetInstanceID(); StopLocalAlters stops them and removes the
		/// entry.
		/// </summary>
		private Dictionary<int, List<SoundAlterInstance>> m_localAltersByAudioObjectID = new Dictionary<int, List<SoundAlterInstance>>();

		// Music Triggers
		private List<MusicTrigger> m_musicTriggerStack;
		private RulesHandle m_rulesHandle;

		/// <summary>
		/// Effects whose trigger set killOnDeath, keyed by the target's GameObject; KillOnDeath
		/// stops them and drops the key.
		/// </summary>
		private Dictionary<GameObject, List<AudioObject>> killOnDeathLookup = new Dictionary<GameObject, List<AudioObject>>();
		/// <summary>
		/// Alters attached to the music by the last PlayMusicPlaylist; emptied each time a new
		/// music object starts.
		/// </summary>
		public List<SoundAlterInstance> currentActiveMusicAlters = new List<SoundAlterInstance>();
		/// <summary>
		/// When set, MusicCompletelyPlayed pauses music once the last item of currentMusic's
		/// playlist ends.
		/// </summary>
		public bool stopLoopingMusic = false;
		/// <summary>
		/// The last trigger passed to AddMusicTrigger, null included; UnPauseMusic re-adds it.
		/// </summary>
		public MusicTrigger currentMusic;

		/// <summary>
		/// Named after the asset name, so a repeat request for the same name is skipped.
		/// </summary>
		private UnityEngine.Object m_currentAudioController;


		/// <summary>
		/// Effects deferred by QueueSFX until Update.
		/// </summary>
		private List<SFXQueueEntry> m_sfxQueue = new List<SFXQueueEntry>();
		/// <summary>
		/// Per-frame cap for Update; at int.MaxValue the whole queue is played in one frame.
		/// </summary>
		private int m_numNewSFXPerFrame = int.MaxValue;
		
		/// <summary>
		/// Set when AddMusicTrigger changes the playlist without autoplay; the next completed music
		/// object then starts it, and PlayMusicPlaylist clears it.
		/// </summary>
		private bool m_IsNewMusicPlayListPending = false;
		
		// The most recently applied music trigger. If the playlist hasn't been queued, we'll need
		// to wait until the current playlist is finished playing to play this.
		private MusicTrigger m_currentMusicTrigger = null;

		public RulesHandle RulesHandle { get { return m_rulesHandle; } }

		/// <summary>
		/// Adds the "AudioManager" status to this object when the rules define one, creates the
		/// trigger stack, and with pooling on fills one queue per known alter type; for example
		/// three types and a count of 4 make twelve instances.
		/// </summary>
		public void Initialize(bool soundAlterPoolEnabled, int prebufferedAlterPoolCount)
		{
			m_rulesHandle = gameObject.GetComponent<RulesHandle>();
			Status status = RulesManager.instance.GetByName<Status>("AudioManager", false);
			if (status != null)
			{
				m_rulesHandle.RulesMixin.AddStatus(status, gameObject, gameObject, -1);
			}

			// AddMusicTrigger and RemoveMusicTrigger return early while this stack is null.
			m_musicTriggerStack = new List<MusicTrigger>();

			if (soundAlterPoolEnabled)
			{
				// Replacing the map drops anything pooled before, so the prebuffer starts from
				// empty queues.
				m_soundAlterPoolByType = new Dictionary<string, Queue<SoundAlterInstance>>();
				List<string> types = SoundAlterInstance.SoundAlterTypes.GetTypeNameList();

				foreach (string curType in types)
				{
					if (!m_soundAlterPoolByType.ContainsKey(curType))
					{
						m_soundAlterPoolByType.Add(curType, new Queue<SoundAlterInstance>());
					}

					for (int i = 0; i < prebufferedAlterPoolCount; i++)
					{
						m_soundAlterPoolByType[curType].Enqueue(CreateSoundAlterInstance(curType));
					}
				}
			}

			GameManager.Instance.OnPreTransitionScene += this.transitionSceneEvent_OnPreTransitionScene;
			GameManager.Instance.OnPostTransitionScene += this.transitionSceneEvent_OnPostTransitionScene;
		}

		private void transitionSceneEvent_OnPostTransitionScene()
		{

		}

		/// <summary>
		/// Before a scene change every tracked effect is stopped; the active list is copied and
		/// emptied first so StopSoundEffect's removals don't touch the list being walked. Alters
		/// stay running here.
		/// </summary>
		private void transitionSceneEvent_OnPreTransitionScene()
		{
			m_audioObjectsByStatusID.Clear();
			m_audioObjectbyTags.Clear();

			AudioObject[] tmpAudioObjects = m_activeAudioObjects.ToArray();
			m_activeAudioObjects.Clear();

			foreach (AudioObject audioObject in tmpAudioObjects)
			{
				StopSoundEffect(audioObject);
			}

			// Checked first so the refresh only runs against an existing controller.
			if (AudioController.DoesInstanceExist())
			{
				AudioController.Instance.RefreshPoolableObjects();
			}
		}
		
		/// <summary>
		/// Keeps one controller prefab instance across scene loads: a request for the loaded name
		/// returns at once, otherwise the old instance is destroyed and the asset is instantiated
		/// and renamed to name so the next comparison matches.
		/// </summary>
		public void InstantiateAudioControllerPrefab(string name, string path)
		{
			if (m_currentAudioController != null)
			{
				if (name.Equals(m_currentAudioController.name))
				{
					return;
				}
				UnityEngine.Object.DestroyImmediate(m_currentAudioController);
			}
			UnityEngine.Object prefab = AssetManager.Instance.GetAsset(name, path) as UnityEngine.Object;
			if (prefab != null)
			{
				m_currentAudioController = UnityEngine.Object.Instantiate(prefab);
				m_currentAudioController.name = name;
			}
			else
			{
				tk2dDebug.LogError("Audio Prefab at " + name + " doesn't exist. Level ambience may be messed up.");
			}
			UnityEngine.Object.DontDestroyOnLoad(m_currentAudioController);
		}

		/// <summary>
		/// Deferred form of PlaySFX; the arguments are held as given and played by Update in queue
		/// order.
		/// </summary>
		public void QueueSFX(SFXTrigger sfxTrigger, Transform target, StatusInstance si, List<SoundAlter> localAlters)
		{
			SFXQueueEntry entry = new SFXQueueEntry(sfxTrigger, target, si, localAlters);
			m_sfxQueue.Add(entry);
		}
		
		/// <summary>
		/// Plays a front-end sound at the manager, with no status and no local alters.
		/// </summary>
		public AudioObject PlaySFX(SFXTrigger sfxTrigger)
		{
			return PlaySFX(sfxTrigger, null, null, null);
		}

		/// <summary>
		/// Returns null when SFX are off in the debug settings, the trigger or its sfx id is null
		/// or empty, or the controller returns no object; an invalid id is only logged and play is
		/// still tried. The new object is then filed under its tags, local alters, status or
		/// self-stop callback, and kill-on-death target.
		/// </summary>
		public AudioObject PlaySFX(SFXTrigger sfxTrigger, Transform target, StatusInstance si, List<SoundAlter> localAlters)
		{
			if (!Singleton<GameManager>.Instance.Debug.debugPlaySFX)
			{
				return null;
			}
			
			AudioObject p = null;
			
			// The timing scope covers the whole registration, early returns included.
			using (TalviNia.Benchmark.Start("AudioManager:PlaySFX - {0}", sfxTrigger != null ? sfxTrigger.sfx : null))
			{
				if (sfxTrigger != null)
				{
					if(string.IsNullOrEmpty(sfxTrigger.sfx))
					{
						return null;
					}
					else if (!AudioController.IsValidAudioID(sfxTrigger.sfx))
					{
						tk2dDebug.LogError("Invalid audio ID " + sfxTrigger.sfx);
					}
					// A null target falls back to the manager's transform, which is then also the
					// parent when sfxTrigger.parent is set.
					if (target == null)
					{
						target = gameObject.transform;
					}
					Transform parentTransform = sfxTrigger.parent ? target : null;
					p = AudioController.Play(sfxTrigger.sfx, target.position, parentTransform);
					if (p == null)
					{
						return null;
					}
					// Without a parent to follow, the effect is reparented under the manager after
					// Play, so the effect object is kept below the manager in the hierarchy.
					if (parentTransform == null)
					{
						p.transform.parent = transform;
					}
					// Every effect is given a low-pass filter if it lacks one, and it is left
					// disabled at the end of registration.
					AudioLowPassFilter lowPass = p.GetComponent<AudioLowPassFilter>();
					if (lowPass == null)
					{
						lowPass = p.gameObject.AddComponent<AudioLowPassFilter>();
					}
					m_activeAudioObjects.Add(p);
					
					// Add the audio object to any global alters that affect its type
					foreach (string tag in sfxTrigger.tags)
					{
						if (!m_audioObjectbyTags.ContainsKey(tag))
						{
							m_audioObjectbyTags.Add(tag, new List<AudioObject>());
						}
						m_audioObjectbyTags[tag].Add(p);
						
						// If there are already global alters that affect this new object,
						// add the alter to the object
						if (m_soundAltersByTags.ContainsKey(tag))
						{
							foreach (SoundAlterInstance alter in m_soundAltersByTags[tag])
							{
								// An alter still filed under a tag but no longer active is logged
								// and not attached.
								if (!m_activeSoundAlters.Contains(alter))
								{
									tk2dDebug.LogError("Applying inactive alter: " + alter.Definition.type);
								}
								else
								{
									alter.AddTarget(p);
								}
								
							}
						}
					}
					
					// Local alter for the new object
					if (localAlters != null && localAlters.Count > 0)
					{
						List<SoundAlterInstance> lAlters = new List<SoundAlterInstance>();
						StopLocalAlters(p);
						
						foreach (SoundAlter def in localAlters)
						{
							// Each local definition gets a pooled or new instance that is started
							// and counted active like a global one, but is filed under no tag or
							// status, so only StopLocalAlters or a direct stop ends it.
							SoundAlterInstance alterInstance = GetOrCreateAlterInstance(def);
							alterInstance.Start();
							m_activeSoundAltersCount++;
							m_activeSoundAlters.Add(alterInstance);
							alterInstance.AddTarget(p);
							lAlters.Add(alterInstance);
						}
						// Dictionary.Add throws if this instance ID already has an entry, so a
						// list left from an earlier use of this pooled object is stopped and
						// removed above.
						m_localAltersByAudioObjectID.Add(p.GetInstanceID(), lAlters);
					}
					
					// A reused audio object no longer belongs to any status that owned it before.
					foreach (List<AudioObject> statusObjects in m_audioObjectsByStatusID.Values)
					{
						statusObjects.Remove(p);
					}
					
					// The audioObject could be part of a status.
					if (si != null)
					{
						if (!m_audioObjectsByStatusID.ContainsKey(si.id))
						{
							m_audioObjectsByStatusID.Add(si.id, new List<AudioObject>());
						}
						m_audioObjectsByStatusID[si.id].Add(p);
					}
					else
					{
						// Effects with no status stop themselves through StopSoundEffect once
						// fully played; status-owned ones wait for StatusExpired.
						p.completelyPlayedDelegate += this.StopSoundEffect;
					}
					
					// kill on death
					if (sfxTrigger.killOnDeath)
					{
						// Keyed by the target's GameObject, which is the manager's when no target
						// was given.
						GameObject target_go = target.gameObject;
						if (!killOnDeathLookup.ContainsKey(target_go))
						{
							killOnDeathLookup.Add(target_go, new List<AudioObject>());
						}
						killOnDeathLookup[target_go].Add(p);
					}
					
					lowPass.enabled = false;
				}
			}
			
			return p;
		}
		
		/// <summary>
		/// Stops the object and detaches it from the active list, every tag list and every active
		/// alter, then stops its local alters. Status and kill-on-death lists are left alone; their
		/// callers drop their own entries.
		/// </summary>
		public void StopSoundEffect(AudioObject audioObject)
		{
			if (audioObject == null)
			{
				return;
			}
			audioObject.Stop();
			m_activeAudioObjects.Remove(audioObject);
			
			// Remove the sound object from all layers
			foreach (List<AudioObject> targetList in m_audioObjectbyTags.Values)
			{
				targetList.Remove(audioObject);
			}
			
			// Make sure the alters are removing this target.
			for (int i = 0; i < m_activeSoundAltersCount; i++)
			{
				m_activeSoundAlters[i].RemoveTarget(audioObject);
			}

			StopLocalAlters(audioObject);
		}
		
		// Clear out any local alters attached to the sound object
		private void StopLocalAlters(AudioObject audioObject)
		{
			// Same instance-ID key that PlaySFX used; each alter goes back to its pool before the
			// entry is removed.
			int id = audioObject.GetInstanceID();
			if (m_localAltersByAudioObjectID.ContainsKey(id))
			{
				List<SoundAlterInstance> tmpLocalAlter = m_localAltersByAudioObjectID[id];
				foreach (SoundAlterInstance alter in tmpLocalAlter)
				{
					StopSoundAlter(alter);
				}
				m_localAltersByAudioObjectID.Remove(id);
			}
		}
		
		/// <summary>
		/// Invokes the parameterless constructor registered for the type name; the as cast yields
		/// null if the object built isn't a SoundAlterInstance.
		/// </summary>
		private SoundAlterInstance CreateSoundAlterInstance(string type)
		{
			SoundAlterInstance alterInstance = null;
			ConstructorInfo constructor = SoundAlterInstance.SoundAlterTypes.GetConstructor(type);
			alterInstance = constructor.Invoke(new object[] { }) as SoundAlterInstance;
			return alterInstance;
		}
		
		/// <summary>
		/// Prefers a pooled instance of the definition's type and builds one otherwise; both paths
		/// then pass the definition to ReuseInstance and call ResetInstance.
		/// </summary>
		private SoundAlterInstance GetOrCreateAlterInstance(SoundAlter definition)
		{
			SoundAlterInstance alterInstance = null;
			
			using (TalviNia.Benchmark.Start("AudioManager:GetOrCreateAlterInstance"))
			{
				if (string.IsNullOrEmpty(definition.type))
				{
					tk2dDebug.LogError("Sound Alter is missing a type.");
				}

				if (m_soundAlterPoolByType != null && m_soundAlterPoolByType.ContainsKey(definition.type) && m_soundAlterPoolByType[definition.type].Count > 0)
				{
					alterInstance = m_soundAlterPoolByType[definition.type].Dequeue();
				}
				else
				{
					alterInstance = CreateSoundAlterInstance(definition.type);
				}

				alterInstance.ReuseInstance(definition);
				alterInstance.ResetInstance();
			}

			return alterInstance;
		}
		
		/// <summary>
		/// Starts an instance, files it under each affected tag so later PlaySFX calls attach it,
		/// attaches it now to every object already on those tags, and with a status files it for
		/// StatusExpired. Example: affectedTags "sfx" and "ui", with two objects on "sfx" and none
		/// on "ui", gives two targets.
		/// </summary>
		public void ApplyGlobalSoundAlter(SoundAlter alter, StatusInstance si)
		{
			
			SoundAlterInstance alterInstance = GetOrCreateAlterInstance(alter);
			alterInstance.Start();
			m_activeSoundAltersCount++;
			m_activeSoundAlters.Add(alterInstance);
			
			// Add the sound alter to each sound objects's list
			foreach (string currentTag in alter.affectedTags)
			{
				if (!m_soundAltersByTags.ContainsKey(currentTag))
				{
					m_soundAltersByTags.Add(currentTag, new List<SoundAlterInstance>());
				}
				m_soundAltersByTags[currentTag].Add(alterInstance);
				
				// add the targets to the sound alter
				if (m_audioObjectbyTags.ContainsKey(currentTag))
				{
					foreach (AudioObject target in m_audioObjectbyTags[currentTag])
					{
						alterInstance.AddTarget(target);
					}
				}
			}
			if (si != null)
			{
				if (!m_soundAltersByStatusID.ContainsKey(si.id))
				{
					m_soundAltersByStatusID.Add(si.id, new List<SoundAlterInstance>());
				}
				m_soundAltersByStatusID[si.id].Add(alterInstance);
			}
		}
		
		/// <summary>
		/// Ignored for inactive alters, so a second stop, say from both StatusExpired and
		/// StopLocalAlters, neither decrements the count twice nor pools the instance twice. Status
		/// lists keep the instance; only tag lists are cleaned.
		/// </summary>
		public void StopSoundAlter(SoundAlterInstance alterInstance)
		{
			if (!m_activeSoundAlters.Contains(alterInstance))
			{
				return;
			}
			alterInstance.Stop();
			alterInstance.ResetInstance();
			m_activeSoundAltersCount--;
			m_activeSoundAlters.Remove(alterInstance);
			
			// Clean it up from all the lists of all tags its involved in.
			foreach (string tag in alterInstance.Definition.affectedTags)
			{
				if (m_soundAltersByTags.ContainsKey(tag))
				{
					m_soundAltersByTags[tag].Remove(alterInstance);
				}
			}
			
			// With a null pool map a stopped instance is not kept for reuse.
			if (m_soundAlterPoolByType != null)
			{
				string type = alterInstance.Definition.type;
				if (!m_soundAlterPoolByType.ContainsKey(type))
				{
					//this should never happen
					m_soundAlterPoolByType.Add(type, new Queue<SoundAlterInstance>());
				}
				m_soundAlterPoolByType[type].Enqueue(alterInstance);
			}
		}
		
		public void StopSoundAlterByTag(string affectedTag)
		{
			if (m_soundAltersByTags.ContainsKey(affectedTag))
			{
				// Copied because StopSoundAlter removes from this same tag list.
				SoundAlterInstance[] instanceArray = m_soundAltersByTags[affectedTag].ToArray();
				for (int i = 0; i < instanceArray.Length; i++)
				{
					StopSoundAlter(instanceArray[i]);
				}
			}
		}
		
		public void StopAllSoundAlters()
		{
			// Copied because StopSoundAlter removes each alter from m_activeSoundAlters.
			SoundAlterInstance[] activeAlters = m_activeSoundAlters.ToArray();
			for (int i = 0; i < activeAlters.Length; i++)
			{
				StopSoundAlter(activeAlters[i]);
			}
			// The tag and status maps are emptied after the stops; StopSoundAlter only cleans tag
			// lists named by the definition's affectedTags.
			m_soundAltersByStatusID.Clear();
			m_soundAltersByTags.Clear();
			m_activeSoundAlters.Clear();
			m_activeSoundAltersCount = 0;
		}



		/// <summary>
		/// Stops every effect and alter filed under the status id. The counts are read once, which
		/// holds because neither StopSoundEffect nor StopSoundAlter edits the status lists. The
		/// effect key is removed; the alter list is only emptied.
		/// </summary>
		public void StatusExpired(StatusInstance statusInstance)
		{
			int id = statusInstance.id;
			
			if (m_audioObjectsByStatusID.ContainsKey(id))
			{
				int audioObjectCount = m_audioObjectsByStatusID[id].Count;
				for (int i = 0; i < audioObjectCount; i++)
				{
					StopSoundEffect(m_audioObjectsByStatusID[id][i]);
				}
				m_audioObjectsByStatusID[id].Clear();
				m_audioObjectsByStatusID.Remove(id);
			}
			
			if (m_soundAltersByStatusID.ContainsKey(id))
			{
				int soundAlterCount = m_soundAltersByStatusID[id].Count;
				for (int i = 0; i < soundAlterCount; i++)
				{
					StopSoundAlter(m_soundAltersByStatusID[id][i]);
				}
				m_soundAltersByStatusID[id].Clear();
			}
		}
		
		/// <summary>
		/// Stops by audio id through the controller alone, leaving the manager's tracking lists as
		/// they are; an invalid id is logged and still passed on.
		/// </summary>
		public void StopSFX(string audioID)
		{
			if (string.IsNullOrEmpty(audioID))
			{
				return;
			}
			else if (!AudioController.IsValidAudioID(audioID))
			{
				tk2dDebug.LogError("Invalid audio ID " + audioID);
			}
			AudioController.Stop(audioID);
		}
		
		/// <summary>
		/// Advances the controller's playlist and hooks the new object to MusicCompletelyPlayed; it
		/// isn't stored, parented or tagged.
		/// </summary>
		public void PlayNextMusicOnPlaylist()
		{
			AudioObject p = AudioController.PlayNextMusicOnPlaylist();
			
			if (p != null)
			{
				p.completelyPlayedDelegate += this.MusicCompletelyPlayed;
			}
		}
		
		/// <summary>
		/// With music off in the debug settings this returns at once and the pending flag stays
		/// set. Otherwise the new music object gets a completion hook, a disabled low-pass filter
		/// and the manager as parent, and the saved trigger's tags and active alters are applied
		/// once, after which the trigger is forgotten.
		/// </summary>
		public void PlayMusicPlaylist()
		{
			if (!Singleton<GameManager>.Instance.Debug.debugPlayMusic)
			{
				return;
			}

			m_musicObjectPlaying = AudioController.PlayMusicPlaylist();

			if (m_musicObjectPlaying != null)
			{
				currentActiveMusicAlters.Clear();
				
				m_musicObjectPlaying.completelyPlayedDelegate += this.MusicCompletelyPlayed;
				AudioLowPassFilter lowPassFilter = m_musicObjectPlaying.GetComponent<AudioLowPassFilter>();
				if (lowPassFilter == null)
				{
					lowPassFilter = m_musicObjectPlaying.gameObject.AddComponent<AudioLowPassFilter>();
				}
				m_musicObjectPlaying.transform.parent = gameObject.transform;
				
				if (m_currentMusicTrigger!=null)
				{
					// since a new music playlist play has been fired, we need to remove the old alters and add the new ones
					
					//to do this for now, we need to repeat code since there's no way to get the music triggers from
					//setting a playlist. eg we need to recreate the list of alters for this music trigger
					foreach (string tag in m_currentMusicTrigger.tags)
					{
						if (!m_audioObjectbyTags.ContainsKey(tag))
						{
							m_audioObjectbyTags.Add(tag, new List<AudioObject>());
						}
						m_audioObjectbyTags[tag].Add(m_musicObjectPlaying);
						
						if (m_soundAltersByTags.ContainsKey(tag))
						{
							foreach (SoundAlterInstance alter in m_soundAltersByTags[tag])
							{
								if (!m_activeSoundAlters.Contains(alter))
								{
									tk2dDebug.LogError("Applying inactive alter: " + alter.Definition.type);
								}
								else
								{
									alter.AddTarget(m_musicObjectPlaying);
									currentActiveMusicAlters.Add(alter);
								}
								
							}
						}
					}

					m_currentMusicTrigger=null;
				}
				
				lowPassFilter.enabled = false;
			}
			// Cleared even when the controller returned no object.
			m_IsNewMusicPlayListPending=false;
		}
		
		/// <summary>
		/// Unlike PauseMusic, the trigger stack and the controller's playlist are kept.
		/// </summary>
		public void StopMusicPlaylist()
		{
			m_musicObjectPlaying = null;
			AudioController.StopMusic();
		}
		
		/// <summary>
		/// Records the trigger as currentMusic, adds any playlist file missing from the "Music"
		/// category (clip loaded from "Music/", looping only when the item asks), reindexes, then
		/// puts the trigger at the front and sets the playlist unless music is playing and the
		/// front trigger lists the same files in order. Example: front [a,b] with new [a,c]
		/// replaces the front; new [a,b] changes nothing.
		/// </summary>
		public void AddMusicTrigger(MusicTrigger musicTrigger)
		{
			currentMusic = musicTrigger;

			if (m_musicTriggerStack == null)
			{
				return;
			}
			if (musicTrigger == null)
			{
				return;
			}

			// here, we want to go through the music list of this trigger and make sure all the music is in the category
			AudioCategory musicCategory = AudioController.GetCategory("Music");
			if (musicCategory!=null)
			{
				for (int i=0;i<musicTrigger.playList.Count;i++)
				{
					// look for the the audio file in the category
					bool found=false;
				    // Linear scan of the category by item name.
				    for (int j = 0, iCnt = musicCategory.AudioItems.Length; j < iCnt; j++)
					{
						if (musicCategory.AudioItems[j].Name.Equals(musicTrigger.playList[i].audioFile))
						{
							found=true;
							break;
						}
					}
					// if we don't find it, add it.
					if (!found)
					{
						AudioItem newItem = AudioController.AddToCategory(musicCategory, AssetManager.Instance.GetAsset(musicTrigger.playList[i].audioFile, "Music/") as AudioClip, musicTrigger.playList[i].audioFile);
						// set the loop mode
						newItem.Loop = AudioItem.LoopMode.DoNotLoop;
						
						if (musicTrigger.playList[i].loop)
						{
							newItem.Loop = AudioItem.LoopMode.LoopSubitem;
						}
					}
				}				
			}
			
			// refresh the audio item indexing just in case anything changed.
			AudioController.Instance.InitializeAudioItems();
			
            bool madeChangeToMusicList = true;

            // With no current music or an empty stack the trigger is pushed in front of any
            // existing ones rather than replacing the front.
            if (AudioController.GetCurrentMusic() != null && m_musicTriggerStack.Count > 0)
            {
                // compare the top music trigger on the stack and compare it with the new one.
                // if they are the same then there's no need to update the play list.
                
                madeChangeToMusicList = false;
                
                // look for changes
                if (m_musicTriggerStack[0].playList.Count != musicTrigger.playList.Count)
                {
                    madeChangeToMusicList = true;
                }
                else
                {
                    for (int i = 0; i < m_musicTriggerStack[0].playList.Count; i++)
                    {
                        if (!m_musicTriggerStack[0].playList[i].audioFile.Equals(musicTrigger.playList[i].audioFile))
                        {
                            madeChangeToMusicList = true;
                        }
                    }
                }
                
                if (madeChangeToMusicList)
                {
                    m_musicTriggerStack.RemoveAt(0);
                }
            }
			
			if(madeChangeToMusicList)
			{
            // add this music trigger
			m_musicTriggerStack.Insert(0, musicTrigger);

			SetMusicPlaylist(musicTrigger.playList);

			// Save the most recently applied trigger. This is used when restarting the music playlist.
			m_currentMusicTrigger = musicTrigger;

				// Without autoplay the pending flag makes MusicCompletelyPlayed start this
				// playlist when the current item ends.
				if (musicTrigger.shouldPlayAutomatically)
				{
					PlayMusicPlaylist(); // start the play causing this playlist to start from the beginning
				}
				else
				{
					m_IsNewMusicPlayListPending  = true;
				}
			}
		}

		// MUSIC!
		public void SetMusicPlaylist(List<MusicItem> playList)
		{
			// Ids the controller doesn't recognise are dropped without a log, so [a, unknown, b]
			// sets [a, b]; a null list leaves the controller's playlist unchanged.
			if (playList == null)
			{
				return;
			}

			List<string> audioItems = new List<string>();
			foreach (MusicItem musicItem in playList)
			{
				// check to see if the audio file exists
				
				if (!AudioController.IsValidAudioID(musicItem.audioFile))
				{
				}
				else
				{
					audioItems.Add(musicItem.audioFile);
				}
			}
			AudioController.SetMusicPlaylist(audioItems.ToArray());

		}
		
		/// <summary>
		/// Removing the front trigger restarts the next one's playlist from its start, or stops
		/// music when none remain; removing a lower trigger leaves playback alone.
		/// </summary>
		public void RemoveMusicTrigger(MusicTrigger musicTrigger)
		{
			if (m_musicTriggerStack == null)
			{
				return;
			}
			if (musicTrigger == null)
			{
				return;
			}
			
			if (m_musicTriggerStack.Contains(musicTrigger))
			{
				if (m_musicTriggerStack[0] == musicTrigger)
				{
					m_musicTriggerStack.RemoveAt(0);
					if (m_musicTriggerStack.Count > 0)
					{
						SetMusicPlaylist(m_musicTriggerStack[0].playList);
						PlayMusicPlaylist();
					}
					else
					{
						AudioController.StopMusic();
					}
				}
				else
				{
					m_musicTriggerStack.Remove(musicTrigger);
				}
			}
		}

		public bool IsMusicPending()
		{
			return m_IsNewMusicPlayListPending;
		}
		
		/// <summary>
		/// A pending playlist takes priority; otherwise, with stopLoopingMusic set, the end of
		/// currentMusic's last item, matched by audio id, pauses music.
		/// </summary>
		public void MusicCompletelyPlayed(AudioObject audioObject)
		{
			if (audioObject == null)
			{
				return;
			}

			if(IsMusicPending()==true)
			{
				PlayMusicPlaylist();
			} else if (stopLoopingMusic && currentMusic.playList[currentMusic.playList.Count-1].audioFile == audioObject.audioID) {
				PauseMusic();
			}
		}
		
		/// <summary>
		/// Clears the controller's playlist and the trigger stack and stops music; currentMusic is
		/// kept so UnPauseMusic can re-add it.
		/// </summary>
		public void PauseMusic()
		{
			AudioController.ClearPlaylist();
			m_musicTriggerStack.Clear();
			AudioController.StopMusic();
		}
		
		/// <summary>
		/// AddMusicTrigger starts playback itself when autoplay is set, so only the other cases,
		/// null included, start it here; with null the controller's current playlist is played.
		/// </summary>
		public void UnPauseMusic()
		{
			AddMusicTrigger(currentMusic);

			if (currentMusic == null || !currentMusic.shouldPlayAutomatically)
			{
				PlayMusicPlaylist();
			}
		}
		
		/// <summary>
		/// Only objects still playing are stopped, but the target's entry is removed either way.
		/// </summary>
		public void KillOnDeath(GameObject target)
		{
			if (killOnDeathLookup.ContainsKey(target))
			{
				List<AudioObject> audioObjects = killOnDeathLookup[target];
				for (int i = 0, iCnt = audioObjects.Count; i < iCnt; i++)
				{
				    AudioObject audioObject = audioObjects[i];
				    if (audioObject != null && audioObject.IsPlaying())
					{
						StopSoundEffect(audioObjects[i]);
					}
				}
				killOnDeathLookup.Remove(target);
			}
		}

		/// <summary>
		/// Ticks active alters, then, when a controller exists, plays up to the per-frame cap of
		/// queued effects in order and removes exactly those; with 5 queued and a cap of 2, two
		/// play and three wait. PlaySFX never queues, so the list doesn't grow during the loop.
		/// </summary>
		public void Update()
		{
			for (int i = 0; i < m_activeSoundAltersCount; i++)
			{
				m_activeSoundAlters[i].Update();
			}

			if (AudioController.DoesInstanceExist())
			{
				if (m_sfxQueue.Count > 0)
				{
					int count = m_sfxQueue.Count < m_numNewSFXPerFrame ? m_sfxQueue.Count : m_numNewSFXPerFrame;
					for (int i = 0; i < count; i++)
					{
						SFXQueueEntry entry = m_sfxQueue[i];
						PlaySFX(entry._sfxTrigger, entry._target, entry._si, entry._localAlters);
					}
					m_sfxQueue.RemoveRange(0, count);
				}
			}
		}

		/// <summary>
		/// Holds the four PlaySFX arguments from QueueSFX until Update replays them.
		/// </summary>
		public class SFXQueueEntry
		{
			public SFXTrigger _sfxTrigger;
			public Transform _target;
			public StatusInstance _si;
			public List<SoundAlter> _localAlters;

			public SFXQueueEntry(SFXTrigger sfxTrigger, Transform target, StatusInstance si, List<SoundAlter> localAlters)
			{
				_sfxTrigger = sfxTrigger;
				_target = target;
				_si = si;
				_localAlters = localAlters;
			}
		}
	}
}
