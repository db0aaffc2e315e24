/*
 * Holds the player's saved state and moves it between local .dat files, PlayerPrefs and the online
 * service. Initialize loads master, settings, player, campaign, fireteam and transaction data
 * through the persistence store, and wipes every .dat file first when the master file fails to
 * load. OnlineManagerInitialize runs once the online manager is up: it merges server level results
 * into local ones, keeping the higher score and star count, then asks the server for its copy of
 * the player data. The copy with the higher saveNumber wins, and otherwise the local copy is
 * uploaded. waitingForServer is true from that request until PlayerDataCallback finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using UnityEngine;

using GARLETOR;
using TalviNia;
using Rules;


public class SavedData
{
	/// <summary>
	/// These strings are both the Hashtable keys in m_data and the PlayerPrefs key names, so
	/// changing one changes what ImportSavedData and ExportSavedData read and write.
	/// </summary>
	public class Key
	{
		public static string PLAYER_CHARACTER_ID = "PLAYER_CHARACTER_ID";
		public static string PLAYER_LEVEL = "PLAYER_LEVEL";
		public static string PLAYER_EXP = "PLAYER_EXP";
		public static string PLAYER_EQUIPMENT = "PLAYER_EQUIPMENT";
	}
	
	/// <summary>
	/// Set true by ResolveOnlinePlayerDataWithLocal and cleared at the very end of
	/// PlayerDataCallback, whether or not the reply had an error.
	/// </summary>
	public  bool           waitingForServer = false;
	/// <summary>
	/// Written by SetDefaultSavedData, Save, ImportSavedData and SavePlayerData; ExportSavedData
	/// copies whichever keys are present into PlayerPrefs.
	/// </summary>
	Hashtable              m_data           = new Hashtable();
	/// <summary>
	/// Keys passed to Save since the last ExportSavedData; a key can appear more than once because
	/// Add does not check for duplicates.
	/// </summary>
	List<string>           m_changeTracker  = new List<string>();

	// keep everything we should save in this object
	PersistenceManager m_persistenceManager = null;

	/// <summary>
	/// PlayerDataCallback can replace this reference with the server's copy, so code that kept the
	/// old reference keeps the old object.
	/// </summary>
	public PlayerData      PersistentPlayerData;
	public CampaignData    CampaignData;

	MasterLocalData        m_masterLocalData = null;

	public TransactionData StoredTransactionData;
	FireteamLocalData      m_fireteamLocalData;

	public FireteamLocalData fireteamLocalData { get { return m_fireteamLocalData; } }

	SettingsData           m_settingsData;

	public SettingsData    settingsData  { get { return m_settingsData; } }

	public void Initialize()
	{
		// first ... get our persistence manager instance. this is the data store.
		m_persistenceManager = PersistenceManager.Instance;
	
		// second ... set up a master local data structure from a persisted instance
		// which we save off during a playthrough.  this contains the former transaction
		// and player data contents.  we no longer save features off in the persistence manager
		// but instead reside in this master data structure. 
		m_masterLocalData = new MasterLocalData();
		// A false result is treated as there being no existing player.
		bool loadMasterLocalFlag = m_persistenceManager.LoadObject( PersistenceManager.Instance.GetPath() +
															        "MasterLocalData.dat", m_masterLocalData );

		// if this fails we don't have an existing player.  clear save data.
		if ( !loadMasterLocalFlag ) {
			// This runs before every other Initialize step, so all of them load after the .dat
			// files are gone and start from fresh instances or defaults.
			ClearPlayerSavedData( );
		}
			
		// Written back at once, whether the master data was loaded or left fresh after the wipe.
		m_persistenceManager.SaveObject( PersistenceManager.Instance.GetPath() + "MasterLocalData.dat", m_masterLocalData );

		// this one is not inside the master local saved data so remains a separate mechanism.
		InitializeSettingsData();

		// these are the last ones outside the master local structure which still rely on the persistence manager
		// to load and save data members.
		InitializePlayerData();
		InitializeCampaignData();
		InitializeFireteamLocalData();
		InitializeTransactionData();

		// Runs only after transaction data has been initialized above.
		Singleton< ResourceTransactionManager >.Instance.LoadPendingTransactions();
		
		SavePlayerRating();
    }
	
	// continue to initialize all of the local and online data at the point where
	// the online manager has come up.  
	public void OnlineManagerInitialize()
	{
		// Level results are merged first; the player data request that follows may call this
		// method again from its callback when the server copy is newer.
		ResolveOnlineResultsWithLocalResults();
		ResolveOnlinePlayerDataWithLocal();
        // Only when online is the inventory player object destroyed and the session data rebuilt.
        if( Singleton< OnlineManager >.Instance.State == SocialWrapper.OnlineState.ONLINE ) {
			if( GameManager.Instance.SessionData.InventoryPlayerObject != null ) {
				MonoBehaviour.Destroy(GameManager.Instance.SessionData.InventoryPlayerObject);
				GameManager.Instance.SessionData.InventoryPlayerObject = null;
			}
			GameManager.Instance.SessionData.Initialize();
		}
	}
	
	void InitializeCampaignData()
	{
		// The instance is created outside the try, so CampaignData is non-null even when loading
		// throws; the exception is swallowed.
		CampaignData = new CampaignData();
		
		try {
			m_persistenceManager.LoadObject( PersistenceManager.Instance.GetPath() + "CampaignProgress.dat", CampaignData );
		} catch {}
	}
	
	public static void ClearPlayerSavedData()
	{
		// Deletes every .dat file in the persistent data folder, including settings, campaign,
		// fireteam and transaction files, not only player data.
		string[] allPlayerDataFiles = Directory.GetFiles(Application.persistentDataPath, "*.dat");
		foreach (var fileName in allPlayerDataFiles)
		{
			File.Delete(fileName);
		}
	}

	public void SaveCampaignData()
	{
		CampaignData.AttemptSave();
	}
	
	public void SetDefaultSavedData() {
		string defaultPlayerId = "ultraMarine";
		Rules.Object defaultPlayerCharacterType = RulesManager.Instance().GetByName< Rules.Object >( defaultPlayerId );
		int level = 0;

		// Player character info.
		m_data[ Key.PLAYER_CHARACTER_ID ] = defaultPlayerId;
		m_data[ Key.PLAYER_LEVEL ]		  = level;
		// Equipment comes from the character type's creation loot table, run with a count of 1.
		m_data[ Key.PLAYER_EQUIPMENT ]	  = defaultPlayerCharacterType.lootOnCreation.Execute(1,defaultPlayerCharacterType);
		m_data[ Key.PLAYER_EXP ]          = 0f;
	}
	
    void InitializeFireteamLocalData()
    {
		try {
			// As with campaign data, any exception while loading is swallowed and the new instance
			// is kept.
			m_fireteamLocalData = new FireteamLocalData();
			bool loadFlag = m_persistenceManager.LoadObject( PersistenceManager.Instance.GetPath() + "FireteamLocalData.dat", m_fireteamLocalData );
		} catch {}
	}
	
    public void SaveFireteamLocalData()
    {
		try {
			PersistenceManager.Instance.SaveObject( PersistenceManager.Instance.GetPath() + "FireteamLocalData.dat", m_fireteamLocalData );
		} catch {}
	}

	void InitializeSettingsData()
	{
		try {
			m_settingsData = new SettingsData();
			bool loadFlag = m_persistenceManager.LoadObject( PersistenceManager.Instance.GetPath() + "SettingsData.dat", m_settingsData );
		} catch {}
	}
	
	public void SaveSettingsData()
	{
		try {
			PersistenceManager.Instance.SaveObject( PersistenceManager.Instance.GetPath() + "SettingsData.dat", m_settingsData );
		} catch {}
	}
	
	/// <summary>
	/// If loading fails, defaults for the "ultraMarine" character are filled in and saved at once,
	/// so the next start loads the file instead of rebuilding defaults.
	/// </summary>
	public void InitializePlayerData()
	{
		PersistentPlayerData = new PlayerData();	
		
		bool loadFlag = m_persistenceManager.LoadObject( PersistenceManager.Instance.GetPath() + "PersistentPlayerData.dat", PersistentPlayerData );
		if( !loadFlag ) {
			PersistentPlayerData.PopulateWithDefaultData("ultraMarine");
			
			PersistenceManager.Instance.SaveObject( PersistenceManager.Instance.GetPath() + "PersistentPlayerData.dat", PersistentPlayerData );
		}
	}
	
	/// <summary>
	/// The result is the LZF output followed by the uncompressed length as 4 big-endian bytes. For
	/// example, a 300-byte input that compresses to 120 bytes gives 124 bytes ending in 00 00 01
	/// 2C.
	/// </summary>
	private static byte[] Compress(byte[] decompressedObject)
	{
		byte[] compressedObject = new byte[decompressedObject.Length * 2];

		var compressor = new LZF();
		var compressedByteCount = compressor.Compress(decompressedObject, decompressedObject.Length, compressedObject, compressedObject.Length);
		var decompressedByteCount = decompressedObject.Length;


		var bytes = BitConverter.GetBytes(decompressedByteCount);
		// Reversing on little-endian hosts gives a fixed big-endian order, which Decompress undoes
		// the same way.
		if( BitConverter.IsLittleEndian )
		{
			Array.Reverse( bytes );
		}
		for( var i = 0; i < 4; ++i )
		{
			compressedObject[ compressedByteCount++ ] = bytes[ i ];
		}
		// Trims the oversized work buffer down to the data plus the 4 length bytes.
		Array.Resize(ref compressedObject, compressedByteCount);

		MemoryStream stream = new MemoryStream(compressedObject);
		
		return stream.ToArray();
	}
	
	/// <summary>
	/// Reads the last 4 bytes as the big-endian original length and treats the bytes before them as
	/// LZF data. It returns null for null or empty input, or for a length outside 1 to 88 times the
	/// compressed size. For example, 124 bytes ending in 00 00 01 2C give length 300, with 120
	/// compressed bytes and a limit of 10560, so a 300-byte buffer is filled.
	/// </summary>
	private static byte[] Decompress(byte[] compressedObject)
	{
		byte[] decompressedObject = null;
		
		if (compressedObject != null && compressedObject.Length > 0) {
            var bytes = new byte[ 4 ];
			var compressedByteCount = compressedObject.Length - 4;
			for ( var i = 0; i < 4; ++ i )
			{
				bytes[ i ] = compressedObject[ compressedByteCount + i ];
			}
			if( BitConverter.IsLittleEndian )
			{
				Array.Reverse( bytes );
			}

			int decompressedByteCount = BitConverter.ToInt32( bytes, 0 );
			// an LZF back reference of 3 bytes expands to at most 264 bytes, so the
			// output can never exceed 88 times the size of the compressed input
			long maxDecompressedByteCount = (long)compressedByteCount * 88;
			if ( decompressedByteCount > 0 && decompressedByteCount <= maxDecompressedByteCount )
			{
				byte[] decompressedObjectBuffer = new byte[decompressedByteCount];
				LZF.Decompress(compressedObject, compressedByteCount, decompressedObjectBuffer, decompressedByteCount);

				
				MemoryStream decompressedObjectStream = new MemoryStream(decompressedObjectBuffer);
				decompressedObject = decompressedObjectStream.ToArray();
			}
		}
		
		return decompressedObject;
	}

	/// <summary>
	/// Uses the social network ID if it has one, and otherwise falls back to the online service
	/// user's socialID.
	/// </summary>
	public string GetSocialID() {
		string socialID = Singleton<OnlineManager>.Instance.GetSocialNetworkID();
		if( string.IsNullOrEmpty( socialID ) ) {
			socialID = CarnageOnlineManager.FRSInstance.User.socialID;
		}
		return socialID;
	}

	/// <summary>
	/// Each call raises saveNumber by one, and PlayerDataCallback compares that number to decide
	/// whether the server or the local copy wins. socialID is filled only while it is empty. The
	/// inventory player object must exist, because its definition name is recorded first.
	/// </summary>
	public void SavePlayerData( bool onlineSave = false )
	{
        PersistentPlayerData.saveNumber++;
           
        if( string.IsNullOrEmpty( PersistentPlayerData.socialID ) ) {
            PersistentPlayerData.socialID = GetSocialID();
        }

		ObjectDescription objectDescription = GameManager.Instance.SessionData.InventoryPlayerObject.GetComponent<ObjectDescription>();
		m_data[Key.PLAYER_CHARACTER_ID] = objectDescription.ObjectDefinitionReference.name;
		
		// SaveObject returns the bytes it wrote, and those bytes become the string that may be
		// uploaded.
		byte[] data = PersistenceManager.Instance.SaveObject( PersistenceManager.Instance.GetPath() + "PersistentPlayerData.dat", PersistentPlayerData );

		string inventoryString = Encoding.UTF8.GetString( data );
		
		// Strings of 50000 characters or more are not uploaded, but the local file has already
		// been written.
		if( inventoryString.Length >= 50000) {
			inventoryString = null;
		}			
		
		if (inventoryString != null && onlineSave)
		{	
			CarnageOnlineManager.FRSInstance.SaveInventory( inventoryString, null );
		}
		
	}
	
	/// <summary>
	/// Each of the three keys is copied into m_data only when PlayerPrefs has it; player data is
	/// then reloaded into the existing PersistentPlayerData object.
	/// </summary>
	public void ImportSavedData() {
		if (PlayerPrefs.HasKey(Key.PLAYER_CHARACTER_ID)) {
			m_data[Key.PLAYER_CHARACTER_ID] = PlayerPrefs.GetString(Key.PLAYER_CHARACTER_ID);
		}
		if (PlayerPrefs.HasKey(Key.PLAYER_LEVEL)) {
			m_data[Key.PLAYER_LEVEL] = PlayerPrefs.GetInt(Key.PLAYER_LEVEL);
		}
		if (PlayerPrefs.HasKey(Key.PLAYER_EXP)) {
			m_data[Key.PLAYER_EXP] = PlayerPrefs.GetFloat(Key.PLAYER_EXP);
		}

		m_persistenceManager.LoadObject( PersistenceManager.Instance.GetPath() + "PersistentPlayerData.dat", PersistentPlayerData );
	}
	
	/// <summary>
	/// Equipment is written as one PlayerPrefs string per item, under "PLAYER_EQUIPMENT:0",
	/// "PLAYER_EQUIPMENT:1" and so on.
	/// </summary>
	public void ExportSavedData() {
		if (m_data.Contains(Key.PLAYER_CHARACTER_ID)) {
			PlayerPrefs.SetString(Key.PLAYER_CHARACTER_ID, (string)m_data[Key.PLAYER_CHARACTER_ID]);
		}
		if (m_data.Contains(Key.PLAYER_LEVEL)) {
			PlayerPrefs.SetInt(Key.PLAYER_LEVEL, Convert.ToInt32(m_data[Key.PLAYER_LEVEL]));
		}
		if (m_data.Contains(Key.PLAYER_EXP)) {
			PlayerPrefs.SetFloat(Key.PLAYER_EXP, Convert.ToSingle(m_data[Key.PLAYER_EXP]));
		}
		if (m_data.Contains(Key.PLAYER_EQUIPMENT)) {
			List<string> equipment = (List<string>)m_data[Key.PLAYER_EQUIPMENT];
			for (int i = 0; i < equipment.Count; i++) {
				PlayerPrefs.SetString(Key.PLAYER_EQUIPMENT + ":" + i, equipment[i]);
			}
		}
		
		PersistenceManager.Instance.SaveObject( PersistenceManager.Instance.GetPath() + "PersistentPlayerData.dat", PersistentPlayerData );
		
		m_changeTracker.Clear();
	}
	
	public object GetData(string key) {
		// A missing key returns null from the Hashtable indexer.
		return m_data[key];
	}
	
	public void Save(string key, object value) {
		// != on object compares references, so a newly boxed value equal to the stored one still
		// counts as a change and is tracked.
		if (!m_data.ContainsKey(key) || m_data[key] != value) {
			m_data[key] = value;
			m_changeTracker.Add(key);
		}
	}
	
	/// <summary>
	/// Only items in WEARING or SPECIALTY state are equipped, and existing equipment is cleared
	/// first, so the equipped gear ends up matching the inventory.
	/// </summary>
	public void EquipInventoryPlayerFromPlayerData()
	{	
		List<CommonInventoryManager.ItemStatus> playerInventory = IPlayerData.inventory;
		
		List<WargearManager.WargearData> equippedGear = new List<WargearManager.WargearData>();
		for( int i = 0; i < playerInventory.Count; i++ ) 
		{
			if( playerInventory[i].state == CommonInventoryManager.ItemState.WEARING || playerInventory[i].state == CommonInventoryManager.ItemState.SPECIALTY ) 
			{
				equippedGear.Add (new WargearManager.WargearData(playerInventory[i].name, playerInventory[i].level, playerInventory[i].maxLevel));
			}
		}
		
        WargearManager wm = GameManager.Instance.SessionData.InventoryPlayerObject.GetComponent<WargearManager>();
		wm.ClearEquipment ();
		wm.EquipWargear (equippedGear);
	}

	/// <summary>
	/// Sums completed missions across all levels; levels with 2, 0 and 5 completed missions give 7.
	/// </summary>
	public int LevelProgress() {
		int progress = 0;
		foreach( LevelResultsStats stats in IPlayerData.LevelResults.Values ) {
			progress += stats.CompletedMissions.Count;
		}
		return progress;
	}

	enum ResultResolveTypes { OnlineNeedsUpdating, LocalNeedsUpdating }

	/// <summary>
	/// Challenge scores and stars keep the higher of the two values. A level is only marked for a
	/// save once it differs from the server.
	/// </summary>
	public void ResolveOnlineResultsWithLocalResults() {
	
		List<Dictionary<string,object>> response = CarnageOnlineManager.FRSInstance.GetScoresOnLogin();
		if( response == null || response.Count == 0) {
			return;
		}
		
		// Holds which side must catch up for each level ID; levels whose values match on both
		// sides get no entry.
		Dictionary<int,ResultResolveTypes> needsResolving = new Dictionary<int, ResultResolveTypes>();
      
        Dictionary<int,object> levelBestResults = new Dictionary<int, object>();
        // A null value marks a level that has any local challenge score above int.MinValue. Server
        // entries below overwrite it, so null remaining means the level exists only locally.
        foreach( KeyValuePair<int,LevelResultsStats> pair in IPlayerData.LevelResults ) {
            foreach( KeyValuePair<int,int> track in pair.Value.challengeScores ) {
                if ( track.Value > int.MinValue ) {
                    levelBestResults[ pair.Key ] = null;
                }
            }
        }
        if (response != null) {
            foreach (Dictionary<string, object> kv in response) {
                // The server's "TrackID" field is used as the level ID.
                int levelID = System.Convert.ToInt32(kv["TrackID"]);
                if( levelBestResults.ContainsKey( levelID ) ) {
                    levelBestResults[ levelID ] = kv;
                } else {
                    levelBestResults.Add( levelID, kv );
                }
            }     
        }
       
       foreach( KeyValuePair<int,object> kv in levelBestResults ) {
			LevelResultsStats levelStats = null;
			
			int levelID = kv.Key;
			if( IPlayerData.LevelResults.ContainsKey( levelID ) ) {
				levelStats = IPlayerData.LevelResults[ levelID ];
			} else {
				// A level known only to the server gets a new local stats entry before merging.
				levelStats = new LevelResultsStats();
				IPlayerData.LevelResults[ levelID ] = levelStats;
			}
			
            Dictionary<string,object> results = kv.Value as Dictionary<string,object>;
            if( results == null ) {
               // Local-only levels are marked so the online copy is updated.
               needsResolving.Add( levelID, ResultResolveTypes.OnlineNeedsUpdating ); 
            	continue;
            }     
            
			Dictionary<string,object> challengeScores = results[ "challengeScores" ] as Dictionary<string,object>;
			foreach( KeyValuePair<string,object> track in challengeScores ) {
				int trackID = 0;
				// TryParse leaves 0 on failure, so a key that cannot be parsed reads and writes
				// track 0.
				int.TryParse( track.Key, out trackID); 
                int onlineVal = (int)track.Value;
				// For example, online 1200 against local 900 marks LocalNeedsUpdating, and the
				// local score becomes 1200. Later tracks can overwrite the mark for the same
				// level.
				if( onlineVal < levelStats.challengeScores[ trackID ] ) {
					needsResolving[ levelID ] = ResultResolveTypes.OnlineNeedsUpdating;
				} else if ( onlineVal > levelStats.challengeScores[ trackID ] ) {
					needsResolving[ levelID ] = ResultResolveTypes.LocalNeedsUpdating;
				}
				levelStats.challengeScores[ trackID ] = Mathf.Max( onlineVal, levelStats.challengeScores[ trackID ] );
			}

			int stars = System.Convert.ToInt32( results["Stars"] );
			// Stars are compared only when the challenge scores left the level unmarked, but the
			// higher star count is kept either way.
			if( needsResolving.ContainsKey( levelID ) == false ) {
				if( stars < levelStats.skullsAwarded ) {
					needsResolving.Add( levelID, ResultResolveTypes.OnlineNeedsUpdating );
				} else if ( stars > levelStats.skullsAwarded ){
					needsResolving.Add( levelID, ResultResolveTypes.LocalNeedsUpdating );
				}
			}
			levelStats.skullsAwarded = Mathf.Max( stars, levelStats.skullsAwarded );
		}
		
		if( needsResolving.Count > 0 ) {
			ProcessResultSaveRequests( needsResolving );
		}
	}
	
	/// <summary>
	/// LocalNeedsUpdating levels were already merged in place and need no work. Each
	/// OnlineNeedsUpdating level triggers its own local save without upload, so three such levels
	/// raise saveNumber by three.
	/// </summary>
	void ProcessResultSaveRequests( Dictionary<int,ResultResolveTypes> results ) {
		foreach( KeyValuePair<int,ResultResolveTypes> kv in results ) {
			if( kv.Value == ResultResolveTypes.LocalNeedsUpdating ) {
				continue;
			}
            GameManager.Instance.SavedData.SavePlayerData( false );
		}
	}
	
	public void SavePlayerRating() {
	}

    public void ResolveOnlinePlayerDataWithLocal()
    {
		waitingForServer = true;
       
        // socialID is overwritten on every call before the server is asked for its inventory.
        PersistentPlayerData.socialID = GetSocialID();
		CarnageOnlineManager.FRSInstance.GetInventory( PersistentPlayerData.socialID, PlayerDataCallback );

    }
	
	/// <summary>
	/// Runs for every server reply. On error nothing is uploaded; when a step throws, the local
	/// copy is uploaded. Equipping and clearing waitingForServer below happen either way.
	/// </summary>
	void PlayerDataCallback( object response, int error ) {
		if( error==0 && response != null )
		{
			try
			{    
                bool serverWasNewer = false;
				Dictionary<string,object> responseLevel0 = response as Dictionary<string, object>;
				var responseString = responseLevel0["Inventory"] as string;
				var inventoryString = responseString;
				// The "compressed:" prefix is stripped when present, and the rest is
				// Base64-decoded either way.
				if(!string.IsNullOrEmpty(responseString) && responseString.StartsWith("compressed:")) {
					inventoryString = responseString.Substring("compressed:".Length, responseString.Length - "compressed:".Length);
				}
				byte[] serverInventory = Convert.FromBase64String(inventoryString);
				// data coming from the server will be compressed if they've been see in the challenges server
				byte[] decompressed = Decompress(serverInventory);
				
				if (decompressed != null ) {
					string inventoryAsString = Encoding.Default.GetString(decompressed);
					// The text is decrypted when encryption is enabled or when the prefix was
					// absent.
					if(PersistenceManager.IsEncryptionEnabled() || !responseString.StartsWith("compressed:")) {
						inventoryAsString = PersistenceManager.DecryptString( inventoryAsString );
					}
					JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader( new StringReader( inventoryAsString ) );
					Dictionary<string, object> responseLevel1 = reader.Deserialize() as Dictionary<string,object>;
					if( responseLevel1 != null ) {
						PlayerData serverPlayerData = new PlayerData();
						// The payload holds "versionInfo" with a "version" number and a
						// "saveObject" that is loaded with that version.
						Dictionary<string,object> responseVersionInfo = responseLevel1["versionInfo"] as Dictionary<string,object>;						
						serverPlayerData.OnLoadPersistentData( responseLevel1["saveObject"], Convert.ToInt32( responseVersionInfo["version"] ) );
						// If the saves are equal, the local copy wins and is uploaded. If the
						// server has 10 and local has 7, the server copy is taken and
						// SavePlayerData raises it to 11. If the server still holds 10 when the
						// repeated request returns, local is uploaded.
						if( serverPlayerData.saveNumber > PersistentPlayerData.saveNumber ) {
							PersistentPlayerData = serverPlayerData;
							SavePlayerData();
							GameManager.Instance.SavedData.OnlineManagerInitialize();
                            serverWasNewer = true;
						}					
					}
                }
                // local is newer
                if( !serverWasNewer )
                {
                    SavePlayerData(true);
                }
            }
			catch( Exception )
			{
				// no server copy yet, or one that can't be read: the local copy goes up in its place
				SavePlayerData(true);
			}					
		}
		EquipInventoryPlayerFromPlayerData();
		SavePlayerRating();

		waitingForServer = false;
	}

	
   void InitializeTransactionData()
    {
   	  // The instance exists even if loading throws; the exception is swallowed.
   	  StoredTransactionData = new TransactionData(); 
      try {
           m_persistenceManager.LoadObject( PersistenceManager.Instance.GetPath() + "Transactions.dat", StoredTransactionData );
      } catch {}
   }
}
