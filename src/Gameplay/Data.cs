/*
 * Holds the saved state of one game session: map settings, game mode, players, placed buildings,
 * merged buildings, extras and markers. It also defines value types for per-player statistics and
 * for placed buildings. The static loadedData instance is the active state. SaveAs rebuilds its
 * players from the connected network players and writes it as JSON. LoadFrom reads JSON and hands
 * the result to ApplyLoadedData, which copies an accepted save into the receiving instance and
 * makes that instance loadedData. Built and merged buildings sit both in serialized lists and in
 * private per-type dictionaries; Add/Remove keep the two in step and SetCache rebuilds the
 * dictionaries after a load or Set.
 */
using UnityEngine;
using System.Collections.Generic;

using System;
using System.Linq;
using LumenWorks.Framework.IO.Csv;

using SelviNia;
using SelviNia.Map;
using SelviNia.Configs;
using SelviNia.Networking;
using SelviNia.TickSystem;
using SelviNia.Utilities;

using MyBox;
using DG.Tweening;

namespace SelviNia.Gameplay {
	/// <summary>
	/// Game session state that is written to and read from save files; the instance held in
	/// loadedData is the one gameplay reads and SaveAs writes.
	/// </summary>
	[System.Serializable]
	public class GameData {
		/// <summary>
		/// File name that Save and Load use for manual saves, placed under saveDirectoryPath.
		/// </summary>
		public static string prevSaveName =  "playerdata";
		
		public static string prevAutosaveName = "autosavedata";
		
		/// <summary>
		/// Appended directly to persistentDataPath in saveDirectoryPath, so it carries both
		/// slashes.
		/// </summary>
		public static string saveDirectory = "/saves/";

		public static string autosaveName = "autosave";
		
		public static string saveAppendix = ".save";

		/// <summary>
		/// Written into every save by SaveAs and compared in IsValidSaveGameVersion;
		/// ApplyLoadedData also has a literal case that must match this value.
		/// </summary>
		public static string currentSaveGameVersion = "v0006";

		/// <summary>
		/// Empty, so the current version is the only one IsValidSaveGameVersion accepts.
		/// </summary>
		public static string[] otherValidSaveGameVersions = new string[0];
		
		public static string prevSaveDirectoryPath { get { return Application.persistentDataPath; } }
		public static string saveDirectoryPath { get { return $"{Application.persistentDataPath}{saveDirectory}"; } }
		
		/// <summary>
		/// Autosaves sit in the root of persistentDataPath, not inside saveDirectory.
		/// </summary>
		public static string autosaveDirectoryPath { get { return Application.persistentDataPath; } }

		[SerializeField] public string name;		
		[SerializeField] public Timestamp timestamp;
		[SerializeField] public string version;

		/// <summary>
		/// Checks the static loadedData rather than this instance, so it reports on the active game
		/// whichever instance is asked.
		/// </summary>
		public bool isValidSaveGameVersion { get { return loadedData != null && IsValidSaveGameVersion( loadedData.version ); } }

		public bool IsValidSaveGameVersion(string version) {
			// Null or empty is rejected before any Equals call, which keeps
			// IsValidOtherSaveGameVersion from seeing null. Example: "v0006" passes on the first
			// comparison; "v0005" falls through to the empty list and fails.
			return !String.IsNullOrEmpty( version ) && ( version.Equals( currentSaveGameVersion ) || IsValidOtherSaveGameVersion( version ) );
		}
		
		
		private BasicGameDataInfos basicInfos;
		public BasicGameDataInfos BasicInfos { get { return basicInfos; } }

		/// <summary>
		/// Replaced with a fresh snapshot of the connected network players on every SaveAs.
		/// </summary>
		[SerializeField] private List<PlayerData> players = new List<PlayerData>();
		[SerializeField] public GameMode gameMode = GameMode.Free;
		[SerializeField] public GameOverState gameOverState = GameOverState.running;
		/// <summary>
		/// Stays 1 unless the multiplayer constructor or a load sets it.
		/// </summary>
		[SerializeField] public int playerCount = 1;
		/// <summary>
		/// Zero or below means no custom goal, so GetMultiplayerMapGoal falls back to the current
		/// map's gold medal points.
		/// </summary>
		[SerializeField] public int customMPMapgGoal = 0;

		[SerializeField] public MapData mapData = new MapData();

		[SerializeField] public List<BuiltBuilding> builtBuildings = new List<BuiltBuilding>();
		[SerializeField] public List<BuiltMergedBuilding> builtMergedBuildings = new List<BuiltMergedBuilding>();
		[SerializeField] public List<BuiltExtra> builtExtras = new List<BuiltExtra>();
		[SerializeField] public List<PlacedMapMarker> placedMarkers = new List<PlacedMapMarker>();
		[SerializeField] public List<BuildingType> newlyUnlockedBuildings = new List<BuildingType>();
		[SerializeField] public ChallengeData challengeData;
		
		
		// Periodic challenge
		[SerializeField] public PeriodicChallengeReference periodicChallengeData = new PeriodicChallengeReference();
		
		/// <summary>
		/// Groups the same entries as builtBuildings by type for faster lookup. These dictionaries
		/// are filled only through the Add/Remove methods and SetCache, so code that edits
		/// builtBuildings directly leaves them stale until SetCache runs.
		/// </summary>
		private Dictionary<BuildingType, List<BuiltBuilding>> builtBuildingCache = new Dictionary<BuildingType, List<BuiltBuilding>>();
		private Dictionary<MergedBuildingType, List<BuiltMergedBuilding>> builtMergedBuildingCache = new Dictionary<MergedBuildingType, List<BuiltMergedBuilding>>();

		private bool _isLoadedSaveGame;
		public bool isLoadedSaveGame { get { return _isLoadedSaveGame; } }
		
		/// <summary>
		/// True only while the periodic challenge reference holds a challenge.
		/// </summary>
		public bool IsPeriodicChallenge { get { return periodicChallengeData.PeriodicChallenge != null; } }
		public PeriodicChallenge PeriodicChallenge { 
			get {
				return periodicChallengeData.PeriodicChallenge;
			} 
			set { 
				periodicChallengeData.PeriodicChallenge = value;
			}
		}

		/// <summary>
		/// The active game state. ApplyLoadedData and Set replace it with the instance they run on,
		/// and a rejected load replaces it with a fresh default instance.
		/// </summary>
		public static GameData loadedData = new GameData();

		/// <summary>
		/// Initialize runs first in every constructor, so the assignments made afterwards in the
		/// other constructors override its defaults.
		/// </summary>
		public GameData() {
			Initialize();
		}

		public GameData( MapSize mapSize, MapShape mapShape, LandscapeType landscape, int elevationOffset, Vector2 normalizedCurveOffset, GameMode gameMode = GameMode.Free, string seedString = null) {
			Initialize();
			
			SetCurrentMapData( new MapData( seedString, mapSize, mapShape, landscape, elevationOffset, normalizedCurveOffset ) );
			this.gameMode = gameMode;
		}
		
		/// <summary>
		/// Defaults to MultiplayerVS, unlike the other map constructors, which default to Free.
		/// </summary>
		public GameData( MapSize mapSize, MapShape mapShape, LandscapeType landscape, int elevationOffset, Vector2 normalizedCurveOffset, int playerCount, GameMode gameMode = GameMode.MultiplayerVS, string seedString = null, int customMapGoal = 0 ) {
			Initialize();
			
			SetCurrentMapData( new MapData( seedString, mapSize, mapShape, landscape, elevationOffset, normalizedCurveOffset ) );
			this.gameMode = gameMode;
			this.playerCount = playerCount;
			this.customMPMapgGoal = customMapGoal;
		}

		public GameData( MapData mapData, GameMode gameMode = GameMode.Free ) {
			Initialize();
			
			SetCurrentMapData( mapData );
			this.gameMode = gameMode;
		}

		/// <summary>
		/// A null challenge leaves a Free-mode game with an empty MapData.
		/// </summary>
		public GameData( Challenge challenge ) {
			Initialize();
			
			if ( challenge != null) {
				this.challengeData = new ChallengeData( challenge.ChallengeData );
				
				SetCurrentMapData( challenge.MapData );
				gameMode = GameMode.Challenge;
			}
		}
		
		/// <summary>
		/// Both arguments must be non-null; otherwise the result is a default Free-mode game with
		/// no challenge data.
		/// </summary>
		public GameData( ChallengeData challengeData, MapData mapData ) {
			Initialize();
			
			if ( challengeData != null && mapData != null ) {
				this.challengeData = new ChallengeData( challengeData );
				
				SetCurrentMapData( mapData );
				gameMode = GameMode.Challenge;
			}
		}

		/// <summary>
		/// Resets every serialized gameplay field. It does not touch name, timestamp, version or
		/// periodicChallengeData, which keep their field initializers.
		/// </summary>
		private void Initialize() {
			gameMode = GameMode.Free;
			gameOverState = GameOverState.running;
			playerCount = 1;
			customMPMapgGoal = 0;

			players = new List<PlayerData>();

			mapData = new MapData();
			builtBuildings = new List<BuiltBuilding>();
			builtMergedBuildings = new List<BuiltMergedBuilding>();
			builtExtras = new List<BuiltExtra>();
			placedMarkers = new List<PlacedMapMarker>();
			newlyUnlockedBuildings = new List<BuildingType>();
			challengeData = null;
		}
		
		/// <summary>
		/// Plain string equality against each listed version; otherVersion must not be null, which
		/// IsValidSaveGameVersion checks before calling here.
		/// </summary>
		public bool IsValidOtherSaveGameVersion( string otherVersion ) {
			for ( int i = 0; i < otherValidSaveGameVersions.Length; i++ ) {
				if ( otherVersion.Equals( otherValidSaveGameVersions[i] ) ) {
					return true;
				}
			}

			return false;
		}

		#region public

		public void SetCurrentMapData( MapData mapData ) {
			// Stores a new MapData built from the argument, so the argument object itself is not
			// kept.
			this.mapData = new MapData( mapData );
		}
		
		public string GetCurrentSeedString() {
			return mapData.seed;
		}
		
		public MapSize GetCurrentMapSize() {
			return mapData.mapSize;
		}
		
		public MapShape GetCurrentMapShape() {
			return mapData.mapShape;
		}
		
		public LandscapeType GetCurrentLandscape() {
			return mapData.landscape;
		}
		
		public int GetElevationOffset() {
			return mapData.elevationOffset;
		}
		
		public Vector2 GetCurrentNormalizedOffset() {
			// Rebuilt from two separate float fields on each call.
			return new Vector2( mapData.normalizedCurveOffsetX, mapData.normalizedCurveOffsetY );
		}

		public GameMode GetCurrentGameMode() {
			return this.gameMode;
		}

		public bool IsCurrentGameModeMultiplayer() {
			// Only VS and Coop count as multiplayer; Free and Challenge do not.
			return this.gameMode == GameMode.MultiplayerVS || this.gameMode == GameMode.MultiplayerCoop;
		}

		public List<PlayerData> GetPlayers()  {
			return players;
		}

		public int GetMultiplayerMapGoal()  {
			// Example: with customMPMapgGoal 0 and a current map worth 500 gold-medal points the
			// goal is 500; with customMPMapgGoal 300 it is 300 whatever the map says.
			if ( customMPMapgGoal > 0 ) {
				return customMPMapgGoal;
			}
			
			if ( Game.currentGame != null && Game.currentGame.currentMapInfo != null ) {
				return Game.currentGame.currentMapInfo.GoldMedalPoints;
			}

			return 0;
		}
		
		public List<BuiltBuilding> GetBuiltBuildings()  {
			return builtBuildings;
		}
		
		public List<BuiltBuilding> GetBuiltBuildingsByTypeCached( BuildingType buildingType ) {
			// Returns the live cache list, so changes to it alter the cache. The result is null
			// when no building of that type has been cached since the last SetCache, and an empty
			// list once all of them were removed.
			if ( builtBuildingCache.TryGetValue( buildingType, out var cache ) ) {
				return cache;
			}

			return null;
		}

		public BuiltBuilding GetBuiltBuildingCached( BuildingType buildingType, string id ) {
			var cache = GetBuiltBuildingsByTypeCached( buildingType );

			if ( cache != null ) {
				// Linear scan within one type's list; ids are compared as strings.
				for ( int i = 0, c = cache.Count; i < c; i++ ) {
					if ( cache[i].buildingId == id ) {
						return cache[i];
					}
				}
			}

			// Not found yields default(BuiltBuilding), whose buildingId is null, so callers can
			// tell a miss from a hit by the id.
			return default;
		}

		public List<BuiltMergedBuilding> GetBuiltMergedBuildingsByTypeCached( MergedBuildingType buildingType ) {
			if ( builtMergedBuildingCache.TryGetValue( buildingType, out var cache ) ) {
				return cache;
			}

			return null;
		}

		public BuiltMergedBuilding GetBuiltMergedBuildingCached( MergedBuildingType buildingType, string id ) {
			var cache = GetBuiltMergedBuildingsByTypeCached( buildingType );

			if ( cache != null ) {
				for ( int i = 0, c = cache.Count; i < c; i++ ) {
					if ( cache[i].mergedBuildingId == id ) {
						return cache[i];
					}
				}
			}

			return default;
		}

		public List<BuiltMergedBuilding> GetBuiltMergedBuildings()  {
			return builtMergedBuildings;
		}

		/// <summary>
		/// Adds to the serialized list and the type cache together so lookups and saving see the
		/// same buildings.
		/// </summary>
		public void AddBuiltBuilding( BuiltBuilding building ) {
			builtBuildings.Add( building );
			AddBuiltBuildingToCache( building );
		}
		
		private void AddBuiltBuildingToCache( BuiltBuilding building ) {
			if ( builtBuildingCache.TryGetValue( building.buildingType, out var cache ) ) {
				cache.Add( building );
			} else {
				var newCache = new List<BuiltBuilding>();
				newCache.Add(building);
				// Runs only after TryGetValue missed, so this add always creates the entry.
				builtBuildingCache.TryAdd(building.buildingType, newCache);
			}
		}
		
		private void AddBuiltMergedBuildingToCache( BuiltMergedBuilding building ) {
			if ( builtMergedBuildingCache.TryGetValue( building.buildingType, out var cache ) ) {
				cache.Add( building );
			} else {
				var newCache = new List<BuiltMergedBuilding>();
				newCache.Add(building);
				builtMergedBuildingCache.TryAdd(building.buildingType, newCache);
			}
		}

		public void RemoveBuiltBuilding( BuiltBuilding building ) {
			// Remove on a list of structs matches by value equality of all fields, including
			// private ones, and removes only the first match. A building that is not found is
			// ignored.
			builtBuildings.Remove( building );
			RemoveBuiltBuildingFromCache( building );
		}
		
		private void RemoveBuiltBuildingFromCache( BuiltBuilding building ) {
			// An emptied type list stays in the dictionary instead of being dropped.
			if ( builtBuildingCache.TryGetValue( building.buildingType, out var cache ) ) {
				cache.Remove( building );
			}
		}
		
		private void RemoveBuiltMergedBuildingFromCache( BuiltMergedBuilding building ) {
			if ( builtMergedBuildingCache.TryGetValue( building.buildingType, out var cache ) ) {
				cache.Remove( building );
			}
		}

		public void AddBuiltMergedBuilding( BuiltMergedBuilding mergedBuilding ) {
			builtMergedBuildings.Add( mergedBuilding );
			AddBuiltMergedBuildingToCache( mergedBuilding );
		}
		
		public void RemoveBuiltMergedBuilding( BuiltMergedBuilding mergedBuilding ) {
			builtMergedBuildings.Remove( mergedBuilding );
			RemoveBuiltMergedBuildingFromCache( mergedBuilding );
		}
		
		public List<BuiltExtra> GetBuiltExtras() {
			return builtExtras;
		}
		
		public void AddBuiltExtra( BuiltExtra extra ) {
			// Extras whose configured card is not buildable are not stored.
			if ( Configurations._configs.extraCards.GetExtraByType( extra.extraType ).Buildable ) {
				builtExtras.Add( extra );
			}
		}

		public void RemoveBuiltExtra( BuiltExtra extra ) {
			builtExtras.Remove( extra );
		}
		
		public List<PlacedMapMarker> GetPlacedMarkers() {
			return placedMarkers;
		}

		public void AddPlacedMarker( PlacedMapMarker placedMarker ) {
			placedMarkers.Add( placedMarker );
		}

		public void RemovePlacedMarker( PlacedMapMarker placedMarker ) {
			placedMarkers.Remove( placedMarker );
		}

		public List<BuildingType> GetNewlyUnlockedBuildings() {
			return newlyUnlockedBuildings;
		}

		public void AddNewlyUnlockedBuildings( List<BuildingType> newlyUnlockedBuildings ) {
			// Appends without checking for duplicates; the same type can appear more than once.
			this.newlyUnlockedBuildings.AddRange( newlyUnlockedBuildings );
		}
		
		public void SetGameOverState( GameOverState gameOver ) {
			this.gameOverState = gameOver;
		}

		/// <summary>
		/// An autosave goes to autosaveName in the persistentDataPath root; otherwise the game is
		/// saved to prevSaveName inside saveDirectoryPath.
		/// </summary>
		public void Save(Action<bool> callback = null, bool autosave = false) {
			string path;
			if(autosave) {
				path = autosaveDirectoryPath.FilenameToPath(autosaveName, saveAppendix);
			} else {
				path = saveDirectoryPath.FilenameToPath(prevSaveName, saveAppendix);
			}

			SaveAs( path, callback );
		}

		public void SaveAs( string savePathOrName, Action<bool> callback = null ) {
			// if not online
			if ( NetworkManager._networkManager == null || NetworkManager._networkManager.connectedPlayers.Count == 0 ) {
				callback?.Invoke( false );
				return;
			}

			// The save name comes from the path with saveAppendix handled by PathToFilename. It is
			// set on both this instance and loadedData so both carry the same metadata.
			name = loadedData.name = savePathOrName.PathToFilename( saveAppendix );
			this.timestamp = loadedData.timestamp = new Timestamp( DateTime.Now );
			
			version = currentSaveGameVersion;
			loadedData.version = currentSaveGameVersion;
			
			// The object written is loadedData, not this instance. When SaveAs runs on another
			// instance, only this instance's name, timestamp and version change here.
			GameData data = loadedData;

			// Players are rebuilt from scratch in the order of connectedPlayers, so player data
			// from the last load is dropped in favor of live network state.
			data.players = new List<PlayerData>();
			foreach ( NetworkPlayer networkPlayer in NetworkManager._networkManager.connectedPlayers  ) {
				data.players.Add( new PlayerData(
					networkPlayer.GetPlayerId(),
					networkPlayer.GetCurrentPoints(),
					networkPlayer.GetPreviousDeckThreshhold(),
					networkPlayer.GetCurrentDeckThreshhold(),
					networkPlayer.GetCurrentLevel(),
					networkPlayer.GetCurrentKeepLevel(),
					networkPlayer.GetPreviousKeepLevel(),
					networkPlayer.GetCurrentSelectableBuildings(),
					networkPlayer.GetCurrentSelectableExtraCards(),
					networkPlayer.GetCurrentSelectableDeckTypes(),
					networkPlayer.GetCurrentSelectableExtraCardStacks(),
					networkPlayer.GetGameOverState(),
					networkPlayer.HasDeckChoice(),
					networkPlayer.GetUnlockedDecks(),
					networkPlayer.GetDeckLevels(),
					networkPlayer.GetNewlyUnlockedBuildings(),
					networkPlayer.GetNewlyUnlockedDecks(),
					networkPlayer.GetGameStats(),
					networkPlayer.GetNotificationEntryData(),
					networkPlayer.GetDeckDeterministics(),
					networkPlayer.GetBuildingDeterministics(),
					networkPlayer.GetDeckBudgetDeterministics(),
					networkPlayer.GetExtraCategoryDeterministics(),
					networkPlayer.GetExtraDeterministics(),
					networkPlayer.GetObjectives()
					)
				);
			}
			
			// The callback is handed on to the JSON writer, which reports the outcome through it.
			Helper.SaveAsJson<GameData>( data, savePathOrName, false, callback );
		}

		/// <summary>
		/// Uses the same path choice as Save, so a Load with the same autosave flag reads the file
		/// that Save wrote.
		/// </summary>
		public void Load( Action<GameData> callbackSuccess = null, Action callbackFailure = null, bool autosave = false ) {
			string path;

			if(autosave) {
				path = autosaveDirectoryPath.FilenameToPath(autosaveName, saveAppendix);
			} else {
				path = saveDirectoryPath.FilenameToPath(prevSaveName, saveAppendix);
			}
			
			LoadFrom( path, callbackSuccess, callbackFailure );
		}

		/// <summary>
		/// Returns this right after starting the read. Loaded data reaches the caller through
		/// callbackSuccess, which receives loadedData after ApplyLoadedData has run.
		/// </summary>
		public GameData LoadFrom( string savePathOrName, Action<GameData> callbackSuccess = null, Action callbackFailure = null ) {
			savePathOrName.ReadFromJson<GameData>( ( gameData ) => {
				// Set even when ApplyLoadedData goes on to reject the save's version.
				_isLoadedSaveGame = true;
				
				ApplyLoadedData( gameData, savePathOrName );
				
				// After a rejected version this is a fresh default GameData, not this instance.
				callbackSuccess?.Invoke(loadedData);
			}, callbackFailure );

			// Runs after the read call returns, whether or not the read succeeded.
			PlayerCommandData.loadedCommands.Load();

			return this;
		}
		
		/// <summary>
		/// Reads only enough to describe a save, such as for a list of saves, without applying it.
		/// The callback gets null when the read fails.
		/// </summary>
		public void GetBasicInfosFrom( string savePath, Action<BasicGameDataInfos?> callback ) {
			savePath.ReadFromJson<GameData>( gameData => {
				callback?.Invoke( GetBasicInfos( gameData, savePath ) );
			}, () => {
				callback?.Invoke(null);
			} );
		}
		
		private BasicGameDataInfos GetBasicInfos( GameData gameData, string savePath ) {
			// Saves without a stored name are labelled by their file name.
			string name = !string.IsNullOrEmpty( gameData.name ) 
				? gameData.name
				: savePath.PathToFilename( saveAppendix );
			
			Timestamp timestamp = gameData.timestamp;
			
			// Single-player modes read points and keep level from the first player, so such a save
			// needs at least one player. Multiplayer saves report -1 for both. Example: a Free
			// save whose first player has 1200 points shows 1200; a Coop save shows -1.
			int points = gameData.gameMode != GameMode.MultiplayerVS && gameData.gameMode != GameMode.MultiplayerCoop
				? gameData.players[0].currentPoints
				: -1;
			
			int keepLevel = gameData.gameMode != GameMode.MultiplayerVS && gameData.gameMode != GameMode.MultiplayerCoop
				? gameData.players[0].currentKeepLevel
				: -1;

			// The version validity is worked out from the save's own version, not from loadedData.
			return new BasicGameDataInfos( savePath, name, timestamp, gameData.version, IsValidSaveGameVersion( gameData.version ),
				gameData.gameMode, points, keepLevel, gameData.playerCount, gameData.customMPMapgGoal, gameData.mapData.seed, gameData.mapData.mapSize,
				gameData.mapData.mapShape, gameData.mapData.landscape  );
		}

		#endregion
		
#region private

		private void ApplyLoadedData(GameData gameData, string savePath) {
			// A missing save or one with no version replaces loadedData with a default game,
			// leaving this instance unchanged.
			if ( gameData == null || string.IsNullOrEmpty( gameData.version ) ) {
				loadedData = new GameData();
				return;
			}
			
			switch ( gameData.version ) {
				case "v0001":
				case "v0002":
				case "v0003":
				case "v0004":
				case "v0005":
					// save with too old data layout, not usable
					loadedData = new GameData();
					break;
				// This literal must equal currentSaveGameVersion. If that constant is raised
				// without a matching case here, new saves fall to default and load as empty games.
				case "v0006":
					name = gameData.name;
					timestamp = gameData.timestamp;
				
					gameMode = gameData.gameMode;
					gameOverState = gameData.gameOverState;
					playerCount = gameData.playerCount;
				
					// The lists are copied into new List instances so this instance does not share
					// list objects with the deserialized one.
					players = new List<PlayerData>( gameData.players );
				
					mapData = new MapData( gameData.mapData );
					builtBuildings = new List<BuiltBuilding>( gameData.builtBuildings );
					builtMergedBuildings = new List<BuiltMergedBuilding>( gameData.builtMergedBuildings );
					placedMarkers = new List<PlacedMapMarker>( gameData.placedMarkers );
					builtExtras = new List<BuiltExtra>( gameData.builtExtras );
					newlyUnlockedBuildings = new List<BuildingType>( gameData.newlyUnlockedBuildings );
					customMPMapgGoal = gameData.customMPMapgGoal;
					challengeData = new ChallengeData( gameData.challengeData );

					// The version is set to the current constant instead of being copied from the
					// save.
					this.version = currentSaveGameVersion;
					loadedData = this;
					
					// The type caches are not among the copied fields, so they are rebuilt from
					// the new lists before gameplay looks buildings up.
					SetCache();

					break;
				default:
					loadedData = new GameData();
					break;
			}
		}

		/// <summary>
		/// Unlike ApplyLoadedData, this does no version check; this instance, holding copies of the
		/// passed object's lists, becomes the active loadedData.
		/// </summary>
		public void Set(GameData gameData) {
			this.version = String.IsNullOrEmpty(gameData.version) ? gameData.version : currentSaveGameVersion;
			
			this.gameMode = gameData.gameMode;
			this.gameOverState = gameData.gameOverState;
			this.players = new List<PlayerData>(gameData.players);
			this.customMPMapgGoal = gameData.customMPMapgGoal;

			this.mapData = new MapData( gameData.mapData);
			this.builtBuildings = new List<BuiltBuilding>(gameData.builtBuildings);
			this.builtMergedBuildings = new List<BuiltMergedBuilding>(gameData.builtMergedBuildings);
			this.builtExtras = new List<BuiltExtra>(gameData.builtExtras);
			this.placedMarkers = new List<PlacedMapMarker>(gameData.placedMarkers);
			this.newlyUnlockedBuildings = new List<BuildingType>(gameData.newlyUnlockedBuildings);
			this.challengeData = new ChallengeData(gameData.challengeData);

			// Makes this instance active before the caches are rebuilt and the player commands are
			// reloaded, matching what a successful load does.
			loadedData = this;
			
			SetCache();
			
			PlayerCommandData.loadedCommands.Load();
		}

		/// <summary>
		/// The caches are cleared first; rebuilding on top of old entries would list each building
		/// twice.
		/// </summary>
		private void SetCache() {
			this.builtBuildingCache.Clear();
			this.builtMergedBuildingCache.Clear();

			for ( int i = 0; i < builtBuildings.Count; i++ ) {
				AddBuiltBuildingToCache( builtBuildings[i] );
			}
			
			for ( int i = 0; i < builtMergedBuildings.Count; i++ ) {
				AddBuiltMergedBuildingToCache( builtMergedBuildings[i] );
			}
		}

		/*
		 * Removes decks that are no longer available using the game or player version
		 */
		private List<PlayerData> AdjustPlayers( List<PlayerData> players ) {
			List<PlayerData> newPlayers = new List<PlayerData>();
			
			for ( int i = 0; i < players.Count; i++ ) {
				if ( players[i].unlockedDecks.Contains( DeckType.Fortress ) ) {
					players[i].unlockedDecks.Remove( DeckType.Fortress );
					
					players[i].currentKeepLevel--;
					players[i].previousKeepLevel--;
					
					if ( players[i].currentSelectableDecks.Contains( DeckType.Fortress ) ) {
						players[i].currentSelectableDecks.Remove( DeckType.Fortress );
					}
					
					if ( players[i].newlyUnlockedDecks.Contains( DeckType.Fortress ) ) {
						players[i].newlyUnlockedDecks.Remove( DeckType.Fortress );
					}
					
					if ( players[i].newlyUnlockedBuildings.Contains( BuildingType.FourRings ) ) {
						players[i].newlyUnlockedBuildings.Remove( BuildingType.FourRings );
					}
					
					if ( players[i].newlyUnlockedBuildings.Contains( BuildingType.Citadel ) ) {
						players[i].newlyUnlockedBuildings.Remove( BuildingType.Citadel );
					}
					
					if ( players[i].newlyUnlockedBuildings.Contains( BuildingType.Keep ) ) {
						players[i].newlyUnlockedBuildings.Remove( BuildingType.Keep );
					}
					
					if ( players[i].newlyUnlockedBuildings.Contains( BuildingType.Castle ) ) {
						players[i].newlyUnlockedBuildings.Remove( BuildingType.Castle );
					}
					
					int idx = -1;
					for ( int j = 0; j < players[i].deckLevels.Count; j++ ) {
						if ( players[i].deckLevels[j].deckType == DeckType.Fortress ) {
							idx = j;
							break;
						}
					}
					
					if ( idx > -1 ) {
						players[i].deckLevels.RemoveAt( idx );
					}

					idx = -1;
					for ( int j = 0; j < players[i].deckDeterministics.Count; j++ ) {
						if ( players[i].deckDeterministics[j].enumValue == (int)DeckType.Fortress ) {
							idx = j;
							break;
						}
					}

					if ( idx > -1 ) {
						players[i].deckDeterministics.RemoveAt( idx );
					}
					
					List<Deterministics> buildingDeterministics = new List<Deterministics>();
					int[] buildings = { (int) BuildingType.FourRings, (int) BuildingType.Citadel, (int) BuildingType.Keep, (int) BuildingType.Castle };
					for ( int j = 0; j < players[i].buildingDeterministics.Count; j++ ) {
						bool isNoFortress = true;

						for ( int k = 0; k < buildings.Length; k++ ) {
							isNoFortress &= players[i].buildingDeterministics[j].enumValue != buildings[k];
						}
						
						if ( isNoFortress ) {
							buildingDeterministics.Add( players[i].buildingDeterministics[j] );	
						}
					}

					players[i].buildingDeterministics = buildingDeterministics;
				}
					
				newPlayers.Add( players[i] );
			}
			
			return newPlayers;
		}
		
		#endregion
	}

	/// <summary>
	/// Per-player statistics, collected into PlayerData through GetGameStats when saving.
	/// </summary>
	[Serializable]
	public struct GameStats{
		public float playTime;
		public int highestBuildingPoints;
		public int highestMedalValue;
		public List<BuildingCount> builtBuildings;
		public List<MergedBuildingCount> builtMergedBuildings;
		public List<ExtraCount> builtExtras;
		public List<DeckCount> drawnDecks;
		public List<BuildingQuality> buildingQualities;
		public List<DestroyedFeatureCount> destroyedFeatures;
		public List<DemolishedBuildingCount> demolishedBuildings;

		/// <summary>
		/// The flag is not read. The constructor allocates every list, which default(GameStats)
		/// leaves null, so GetStatByType needs a GameStats built this way or loaded with its lists.
		/// </summary>
		public GameStats(bool init) {
			playTime = 0.0f;
			highestBuildingPoints = 0;
			highestMedalValue = 0;
			
			builtBuildings = new List<BuildingCount>();
			builtMergedBuildings = new List<MergedBuildingCount>();
			builtExtras = new List<ExtraCount>();
			drawnDecks = new List<DeckCount>();
			buildingQualities = new List<BuildingQuality>();
			destroyedFeatures = new List<DestroyedFeatureCount>();
			demolishedBuildings = new List<DemolishedBuildingCount>();
		}

		/// <summary>
		/// Returns the summed counts for the totals it handles and 0 for other stat types.
		/// </summary>
		public int GetStatByType( GameStatType gameStatType ) {
			int value = 0;
			
			switch ( gameStatType ) {
				case GameStatType.BuildingsBuiltTotal: {
					value = 0;
					for( int i = 0; i < builtBuildings.Count; i++ ) {
						// Keep entries are left out of the building total. Example: entries with
						// count 3 for another type and 1 for Keep give 3.
						if ( builtBuildings[i].buildingType != BuildingType.Keep ) {
							value += builtBuildings[i].count;
						}
					}
					
					break;
				}
				case GameStatType.MergedBuildings: {
					value = 0;
					for( int i = 0; i < builtMergedBuildings.Count; i++ ) {
						value += builtMergedBuildings[i].count;
					}
					
					break;
				}
				case GameStatType.ExtraCardsBuiltTotal: {
					value = 0;
					for( int i = 0; i < builtExtras.Count; i++ ) {
						value += builtExtras[i].count;
					}
					
					break;
				}
				case GameStatType.DecksDrawnTotal: {
					value = 0;
					for( int i = 0; i < drawnDecks.Count; i++ ) {
						// Basic decks are not counted as drawn decks.
						if ( drawnDecks[i].deckType != DeckType.Basic ) {
							value += drawnDecks[i].count;
						}
					}
					
					break;
				}
				case GameStatType.PlayTime:
					break;
				case GameStatType.HighestValue:
					break;
				case GameStatType.DestroyedFeatures:
					break;
			}

			return value;
		}
	}

	[Serializable]
	public struct BuildingCount {
		public BuildingType buildingType;
		public int count;
		public int highestPoints;
		public int overallPoints;
		public int prevHighestPoints { get { return prevHighestPoints_; } set { prevHighestPoints_ = value; } }
		private int prevHighestPoints_;
	}
	
	[Serializable]
	public struct BuiltBuilding {
		public string playerId;
		public string buildingId;
		public BuildingType buildingType;
		public int prefabIndex;
		public Rotation rotation;
		public HexCoordinates coordinates;
		public int points;
		public int upgradeLevel;
		/// <summary>
		/// Filled on first use by GetHexCell or GetKeepHexCells; both constructors leave it null.
		/// </summary>
		private HexCell hexcell;

		public BuiltBuilding( string playerId, string builingId, BuildingType buildingType, int prefabIndex, Rotation rotation, HexCoordinates coordinates, int points, int upgradeLevel = 0 ) {
			this.playerId = playerId;
			// An empty or null id gets a freshly generated unique id, so every built building has
			// an id that the cached lookups can match.
			this.buildingId = !string.IsNullOrEmpty( builingId ) ? builingId : Helper.GetUniqueId();
			this.buildingType = buildingType;
			this.prefabIndex = prefabIndex;
			this.rotation = rotation;
			this.coordinates = coordinates;
			this.points = points;
			this.hexcell = null;
			this.upgradeLevel = upgradeLevel;
		}
		
		public BuiltBuilding( BuiltBuilding builtBuilding ) {
			this.playerId = builtBuilding.playerId;
			this.buildingId = builtBuilding.buildingId;
			this.buildingType = builtBuilding.buildingType;
			this.prefabIndex = builtBuilding.prefabIndex;
			this.rotation = builtBuilding.rotation;
			this.coordinates = builtBuilding.coordinates;
			this.points = builtBuilding.points;
			this.upgradeLevel = builtBuilding.upgradeLevel;
			// The cell is cleared instead of copied, so the copy finds its cell again from its own
			// coordinates.
			this.hexcell = null;
		}

		public HexCell GetHexCell() {
			// The cell is found only while a current game exists; before that, null is returned
			// and the next call tries again.
			if ( hexcell == null && Game.currentGame != null ) {
				hexcell = Game.currentGame.hexGrid.GetCell(coordinates);
			}

			return hexcell;
		}
		
		public List<HexCell> GetKeepHexCells() {
			if ( hexcell == null && Game.currentGame != null ) {
				hexcell = Game.currentGame.hexGrid.GetCell(coordinates);
			}

			// The list holds the centre cell followed by each entry of its neighbors array.
			// Example: a cell with six neighbors gives a list of seven cells.
			List<HexCell> cells = new List<HexCell>() { hexcell };
			
			for ( int i = 0; i < hexcell.neighbors.Length; i++ ) {
				cells.Add( hexcell.neighbors[i] );
			}

			return cells;
		}
	}
}
