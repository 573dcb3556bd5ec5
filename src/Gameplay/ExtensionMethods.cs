/*
 * Answers whether decks, buildings and extra cards are unlocked now or could become unlocked, and
 * supplies lookup, counting and formatting helpers over the game's lists of built objects,
 * notifications and per-enum counters. None of the members keeps state of its own. Each reads the
 * loaded configuration through Configurations._configs, the selected game mode through
 * GameData.loadedData and the running match through Game.currentGame, so results change whenever
 * any of those change. The unlock checks call one another: a building defers to its deck or to its
 * extra card, and an extra card can in turn consult decks and another building. The influence
 * builders filter a building's configured neighbour bonuses by sign and unlock state, and the
 * formation search scans the hex grid around a clicked cell for every way a merged building could
 * be placed there.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelviNia.Configs;
using SelviNia.UI;
using SelviNia.Map;
using SelviNia.Utilities;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// Regions group the overloads by subject, and several methods come in pairs: one takes a sign
    /// or flag, and a convenience overload combines its results.
    /// </summary>
    public static class ExtensionMethods
    {
        #region UNLOCK
        #region Decks
        /// <summary>
        /// Deck overloads forward to the DeckType overloads, so a Deck and its DeckType always give
        /// the same answer.
        /// </summary>
        public static bool isUnlocked(this Deck deck)
        {
            return deck.DeckType.isUnlocked();
        }
        /// <summary>
        /// Here "unlocked" means the local player already owns the deck in the running game.
        /// Sandbox bypasses everything and returns true even when no game is running.
        /// </summary>
        public static bool isUnlocked(this DeckType deckType)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
                return true;
            else
            {
                // Check if currently in a game
                if (Game.currentGame == null)
                    return false;

                // Membership is checked with Contains on the list from GetUnlockedDecks, so a deck
                // missing from it, or an empty list, yields false.
                return Game.currentGame.localPlayer.GetUnlockedDecks().Contains(deckType);
            }
        }
        public static bool isUnlockable(this Deck deck)
        {
            return deck.DeckType.isUnlockable();
        }
        /// <summary>
        /// Asks whether the current map allows the deck to be unlocked at all, not whether the
        /// player has it. It reads Game.currentGame.currentMapInfo directly, so a game must be
        /// running, unlike isUnlocked, which returns false without one.
        /// </summary>
        public static bool isUnlockable(this DeckType deckType)
        {
            // If the current map has no unlock entry for this deck, the deck can never be unlocked
            // here, and the method ends at the final return false.
            DeckUnlockData? metaUnlock = Game.currentGame.currentMapInfo.GetDeckUnlockDataByType(deckType);
            if (metaUnlock != null)
            {
                // Check if meta unlock
                if (metaUnlock.Value.unlockByKeep)
                {
                    // Check if the unlock requirements are met
                    int highestKeepLvl = Game.currentGame.currentMapInfo.GetHighestKeepUpgradeStep().keepLevel;
                    // The keep window includes the unlock level and excludes the locked-again
                    // level. With keepUnlockLevel 2 and keepLockedAgainLevel 5, highest keep
                    // levels 2, 3 and 4 pass, while 1 and 5 fail.
                    if (metaUnlock.Value.keepUnlockLevel <= highestKeepLvl && metaUnlock.Value.keepLockedAgainLevel > highestKeepLvl)
                        return true;
                }
                else
                    return true;
            }
            // Reached when there is no unlock entry, or when a keep-bound entry lies outside its
            // window.
            return false;
        }
        #endregion

        #region Buildings
        /// <summary>
        /// BuildingType overloads resolve the configured Building and defer to the Building
        /// overloads. None is rejected first, so no lookup is made for it.
        /// </summary>
        public static bool isUnlocked(this BuildingType buildingType)
        {
            if (buildingType == BuildingType.None)
                return false;
            else
                return Configurations._configs.buildings.GetBuildingByType(buildingType).isUnlocked();
        }
        /// <summary>
        /// Checks if the provided building type is Main Building in an unlocked deck or is a unlocked Extra Card
        /// </summary>
        /// <param name="building"></param>
        /// <returns></returns>
        public static bool isUnlocked(this Building building, bool ignoreIfDeckIsUnlocked = false)
        {
            // A null building is not unlocked. The rules depend on the game mode, and any mode not
            // handled in this chain falls through to false.
            if (building != null)
            {
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
                    return true;
                else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free ||
                    GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS ||
                    GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                {
                    // In Free and multiplayer modes, a building that belongs to a deck needs two
                    // things: its deck unlocked, unless ignoreIfDeckIsUnlocked skips that test,
                    // and the player's level in that deck at or above the building's unlock level.
                    // A building outside any deck is decided by its extra card entry.
                    if (building.MainBuildingInDeck != DeckType.None)
                    {
                        Deck deck = Configurations._configs.decks.GetDeckByType(building.MainBuildingInDeck);
                        if (ignoreIfDeckIsUnlocked || deck.isUnlocked())
                        {
                            int currentDeckLevel = Game.currentGame.localPlayer.GetCurrentDeckLevel(building.MainBuildingInDeck);
                            // Example: a building the deck unlocks at level 2 is available at
                            // current deck levels 2 and above and locked at level 1.
                            // ignoreIfDeckIsUnlocked only drops the deck check, never this level
                            // check.
                            if (deck.GetDeckUnlockLevelOfBuilding(building.BuildingType) <= currentDeckLevel)
                                return true;
                        }
                    }
                    else
                    {
                        ExtraCard extra = Configurations._configs.extraCards.GetBuildingExtraByType(building.BuildingType);
                        if (extra != null)
                        {
                            // Passing true makes the extra card also check its deck and building
                            // dependencies. When there is no extra card entry, the building stays
                            // locked.
                            return extra.isUnlocked(true);
                        }
                    }
                }
                else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
                {
                    // In Challenge mode the challenge data's building list is the whole rule: a
                    // building is unlocked exactly when its type appears there, whatever its deck.
                    for (int i = 0; i < GameData.loadedData.challengeData.buildings.Count; i++)
                    {
                        if (GameData.loadedData.challengeData.buildings[i].buildingType == building.BuildingType)
                            return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Same None guard as the isUnlocked overload for building types.
        /// </summary>
        public static bool isUnlockable(this BuildingType buildingType)
        {
            if (buildingType == BuildingType.None)
                return false;
            else
                return Configurations._configs.buildings.GetBuildingByType(buildingType).isUnlockable();
        }
        /// <summary>
        /// Checks if the provided building type is Main Building in an unlockable deck or is an unlockable Extra Card
        /// </summary>
        /// <param name="building"></param>
        /// <returns></returns>
        public static bool isUnlockable(this Building building)
        {
            // Mirrors isUnlocked for buildings but asks the looser question of whether the
            // building could be unlocked. Deck level plays no part here; only whether the owning
            // deck, or the extra card, is unlockable on this map matters. Challenge mode uses the
            // same list as isUnlocked, and Sandbox, checked last here, allows everything.
            if (building != null)
            {
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free ||
                    GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS ||
                    GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                {
                    if (building.MainBuildingInDeck != DeckType.None)
                    {
                        Deck deck = Configurations._configs.decks.GetDeckByType(building.MainBuildingInDeck);
                        // A deck-bound building is unlockable exactly when its deck is, whatever
                        // its place in the deck's level table.
                        return deck.isUnlockable();
                    }
                    else
                    {
                        ExtraCard extra = Configurations._configs.extraCards.GetBuildingExtraByType(building.BuildingType);
                        if (extra != null)
                        {
                            // A building with no deck and no extra card entry falls through to
                            // false.
                            return extra.isUnlockable(true);
                        }
                    }
                }
                else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
                {
                    for (int i = 0; i < GameData.loadedData.challengeData.buildings.Count; i++)
                    {
                        if (GameData.loadedData.challengeData.buildings[i].buildingType == building.BuildingType)
                            return true;
                    }
                }
                else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox) // Allow all in sandbox
                    return true;
            }
            return false;
        }
        #endregion

        #region Extra Cads
        /// <summary>
        /// Extra card overloads forward to the ExtraCardType versions. checkDeckDependencies
        /// decides whether the card's own requirements on decks and a building are also tested.
        /// </summary>
        public static bool isUnlocked(this ExtraCard extra, bool checkDeckDependencies)
        {
            return extra.CardType.isUnlocked(checkDeckDependencies);
        }
        /// <summary>
        /// Checks run in this order: the map must list the card; a keep-bound card must sit inside
        /// its keep window; then, only if checkDeckDependencies is set, the card's own meta unlock
        /// and its dependencies are tested. A card whose map entry is not keep-bound returns true
        /// at once, without any dependency check.
        /// </summary>
        public static bool isUnlocked(this ExtraCardType extraType, bool checkDeckDependencies)
        {
            // Without an unlock entry on the current map the card is locked. This line needs
            // Game.currentGame to be set.
            ExtraUnlockData? metaUnlock = Game.currentGame.currentMapInfo.GetExtraUnlockDataByType(extraType);
            if (metaUnlock != null)
            {
                // Check if meta unlock
                if (metaUnlock.Value.unlockByKeep)
                {
                    // Check if the unlock requirements are met
                    int highestKeepLvl = Game.currentGame.currentMapInfo.GetHighestKeepUpgradeStep().keepLevel;
                    // Same window as for decks: the unlock level is included and the locked-again
                    // level excluded.
                    if (metaUnlock.Value.keepUnlockLevel <= highestKeepLvl && metaUnlock.Value.keepLockedAgainLevel > highestKeepLvl)
                    {
                        // When checkDeckDependencies is false, being inside the keep window is
                        // enough.
                        if (checkDeckDependencies)
                        {
                            // Check if the dependencies of the unlock requirements are met
                            ExtraCard extraCard = Configurations._configs.extraCards.GetExtraByType(extraType);
                            // If no configured card matches the type, control leaves these blocks
                            // and ends at the final return false.
                            if (extraCard != null) 
                            { 
                                if (extraCard.IsNotMetaUnlockableOrMetaUnlocked())
                                {
                                    // AND dependencies: every listed deck must be unlocked, and
                                    // the first locked deck ends the check with false.
                                    if (extraCard.HasDeckDependencyAnd)
                                    {
                                        for (int i = 0; i < extraCard.DeckDependenciesAnd.Count; i++)
                                        {
                                            if (!extraCard.DeckDependenciesAnd[i].isUnlocked())
                                            {
                                                return false;
                                            }
                                            else
                                                continue;
                                        }
                                    }
                                    // The single building dependency, when present, must itself be
                                    // unlocked, which brings in its game mode, deck and level
                                    // rules.
                                    if (extraCard.HasBuildingDependency && !extraCard.BuildingDependency.isUnlocked())
                                    {
                                        return false;
                                    }
                                    // OR dependencies: one unlocked deck is enough. If
                                    // HasDeckDependencyOr is set but no listed deck is unlocked,
                                    // including when the list is empty, the card is locked.
                                    if (extraCard.HasDeckDependencyOr)
                                    {
                                        for (int i = 0; i < extraCard.DeckDependenciesOr.Count; i++)
                                        {
                                            if (extraCard.DeckDependenciesOr[i].isUnlocked())
                                            {
                                                return true;
                                            }
                                            else
                                                continue;
                                        }
                                        return false;
                                    }
                                    
                                    // Every dependency group that is present has passed, or the
                                    // card has none.
                                    return true;
                                }
                                else
                                {
                                    return false; // Meta unlock not completed
                                }
                            }
                        }
                        else
                            return true;
                    }
                }
                else
                    return true;
            }
            // Reached when the map has no entry, the keep window is not met, or the card config
            // could not be found.
            return false;
        }
        public static bool isUnlockable(this ExtraCard extra, bool checkDeckDependencies)
        {
            return extra.CardType.isUnlockable(checkDeckDependencies);
        }
        /// <summary>
        /// Same structure as isUnlocked for extra card types, except every dependency is asked
        /// whether it is unlockable instead of unlocked. A card therefore counts as obtainable once
        /// its requirements could be met, even if none are met yet. The card's own meta unlock
        /// stays a completed-or-not test.
        /// </summary>
        public static bool isUnlockable(this ExtraCardType extraType, bool checkDeckDependencies)
        {
            ExtraUnlockData? metaUnlock = Game.currentGame.currentMapInfo.GetExtraUnlockDataByType(extraType);
            if (metaUnlock != null)
            {
                // Check if meta unlock
                if (metaUnlock.Value.unlockByKeep)
                {
                    // Check if the unlock requirements are met
                    int highestKeepLvl = Game.currentGame.currentMapInfo.GetHighestKeepUpgradeStep().keepLevel;
                    if (metaUnlock.Value.keepUnlockLevel <= highestKeepLvl && metaUnlock.Value.keepLockedAgainLevel > highestKeepLvl)
                    {
                        if (checkDeckDependencies)
                        {
                            // Check if the dependencies of the unlock requirements are met
                            ExtraCard extraCard = Configurations._configs.extraCards.GetExtraByType(extraType);
                            if (extraCard != null)
                            {
                                if (extraCard.IsNotMetaUnlockableOrMetaUnlocked())
                                {
                                    if (extraCard.HasDeckDependencyAnd)
                                    {
                                        for (int i = 0; i < extraCard.DeckDependenciesAnd.Count; i++)
                                        {
                                            // Each AND deck must be unlockable on this map, and
                                            // one that is not rules the card out.
                                            if (!extraCard.DeckDependenciesAnd[i].isUnlockable())
                                            {
                                                return false;
                                            }
                                            else
                                                continue;
                                        }
                                    }
                                    if (extraCard.HasBuildingDependency && !extraCard.BuildingDependency.isUnlockable())
                                    {
                                        return false;
                                    }
                                    if (extraCard.HasDeckDependencyOr)
                                    {
                                        for (int i = 0; i < extraCard.DeckDependenciesOr.Count; i++)
                                        {
                                            // One unlockable OR deck is enough. None, or an empty
                                            // list with HasDeckDependencyOr set, gives false.
                                            if (extraCard.DeckDependenciesOr[i].isUnlockable())
                                            {
                                                return true;
                                            }
                                            else
                                                continue;
                                        }
                                        return false;
                                    }

                                    return true;
                                }
                                else
                                {
                                    return false; // Meta unlock not completed
                                }
                            }
                        }
                        else
                            return true;
                    }
                }
                else
                    return true;
            }
            return false;
        }
        #endregion
        #endregion
        #region NOTIFICATIONS
        /// <summary>
        /// Each ContainsNotification overload looks only at queued entries of its own subclass and
        /// compares a key field, so entries of other kinds in the queue never match. Deck
        /// notifications match on the newly unlocked deck alone.
        /// </summary>
        public static bool ContainsNotification(this List<NotificationData> notificationQueue, UnlockDeckNotificationData notificationData)
        {
            foreach (NotificationData notification in notificationQueue)
            {
                if (notification is UnlockDeckNotificationData deckNotification)
                {
                    if (deckNotification.newlyUnlockedDeck == notificationData.newlyUnlockedDeck)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Building unlock notifications match on deck type plus deck level. Unlike ContainsData
        /// below, this does not look at the list of buildings inside.
        /// </summary>
        public static bool ContainsNotification(this List<NotificationData> notificationQueue, UnlockBuildingNotificationData notificationData)
        {
            foreach (NotificationData notification in notificationQueue)
            {
                if (notification is UnlockBuildingNotificationData buildingNotification)
                {
                    if (buildingNotification.deckType == notificationData.deckType &&
                        buildingNotification.deckLevel == notificationData.deckLevel)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Keep upgrades match on the keep level of their upgrade step, so two notifications for
        /// the same level count as duplicates even if other step data differ.
        /// </summary>
        public static bool ContainsNotification(this List<NotificationData> notificationQueue, UpgradeKeepNotificationData notificationData)
        {
            foreach (NotificationData notification in notificationQueue)
            {
                if (notification is UpgradeKeepNotificationData upgradeKeepNotification)
                {
                    if (upgradeKeepNotification.keepUpgradeStep.keepLevel == notificationData.keepUpgradeStep.keepLevel)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Quest notifications match when they refer to the same quest objective, compared with ==.
        /// </summary>
        public static bool ContainsNotification(this List<NotificationData> notificationQueue, QuestCompletedNotificationData notificationData)
        {
            foreach (NotificationData notification in notificationQueue)
            {
                if (notification is QuestCompletedNotificationData questNotification)
                {
                    if (questNotification.questObjective == notificationData.questObjective)
                        return true;
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Builds one debug line for a placed building: name and type, then points, the current
        /// biome of its cell and the cell's FeatureType. The cell is fetched from the running
        /// game's hex grid by the building's coordinates, so a game must be active.
        /// </summary>
        public static string ToConsoleString(this BuiltBuilding builtBuilding, int indentation = 0)
        {
            Building building = Configurations._configs.buildings.GetBuildingByType(builtBuilding.buildingType);
            HexCell cell = Game.currentGame.hexGrid.GetCell(builtBuilding.coordinates);

            string indentationStr = Helper.GetIndentationStr(indentation);
            string retVal = indentationStr + building.BuildingName + " (Type: " + building.BuildingType.ToString() + ")";

            // The name part is passed through ExtendWidth with 50 and a space before the stats are
            // appended, so on lines whose name part is shorter, the stats start at the same
            // column.
            return retVal.ExtendWidth(50, ' ') + "Points: " + builtBuilding.points + " / Biome: " + cell.CurrentBiome.ToString() + " / Previous Cell Feature: " + cell.FeatureType.ToString();
        }
        /// <summary>
        /// Shorter than the building version: it prints only the card name and type.
        /// </summary>
        public static string ToConsoleString(this BuiltExtra extra, int indentation = 0)
        {
            ExtraCard extraCard = Configurations._configs.extraCards.GetExtraByType(extra.extraType);
            HexCell cell = Game.currentGame.hexGrid.GetCell(extra.coordinates);

            string indentationStr = Helper.GetIndentationStr(indentation);
            return indentationStr + extraCard.CardName + " (Type: " + extraCard.CardType.ToString() + ")";
        }

        #region Lists
        /// <summary>
        /// Each GetByHexCell overload just forwards the cell's coordinates to the coordinate
        /// search.
        /// </summary>
        public static BuiltBuilding? GetByHexCell(this List<BuiltBuilding> builtBuildings, HexCell cell)
        {
            return GetByHexCellCoordinates(builtBuildings, cell.Coordinates);
        }
        /// <summary>
        /// Linear scan that returns the first entry whose coordinates Equal coords, or null when
        /// none does. If two entries share a cell, the later one is never returned.
        /// </summary>
        public static BuiltBuilding? GetByHexCellCoordinates(this List<BuiltBuilding> builtBuildings, HexCoordinates coords)
        {
            for (int i = 0; i < builtBuildings.Count; i++)
            {
                BuiltBuilding building = builtBuildings[i];
                if (building.coordinates.Equals(coords))
                {
                    return builtBuildings[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first building whose buildingId equals id, or null when none matches.
        /// </summary>
        public static BuiltBuilding? GetByID(this List<BuiltBuilding> builtBuildings, string id)
        {
            for (int i = 0; i < builtBuildings.Count; i++)
            {
                if (builtBuildings[i].buildingId.Equals(id))
                {
                    return builtBuildings[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new list, in the original order, of every building of the given type. It is an
        /// empty list when none match, never null.
        /// </summary>
        public static List<BuiltBuilding> GetAllByType(this List<BuiltBuilding> builtBuildings, BuildingType type)
        {
            List<BuiltBuilding> retBuildings = new List<BuiltBuilding>();
            for (int i = 0; i < builtBuildings.Count; i++)
            {
                if (builtBuildings[i].buildingType == type)
                {
                    retBuildings.Add(builtBuildings[i]);
                }
            }
            return retBuildings;
        }
        /// <summary>
        /// Like GetAllByType, but the building's playerId must also equal playerId, giving one
        /// player's buildings of one type.
        /// </summary>
        public static List<BuiltBuilding> GetAllOwnByType(this List<BuiltBuilding> builtBuildings, string playerId, BuildingType type)
        {
            List<BuiltBuilding> retBuildings = new List<BuiltBuilding>();
            for (int i = 0; i < builtBuildings.Count; i++)
            {
                if (builtBuildings[i].buildingType == type && builtBuildings[i].playerId.Equals(playerId))
                {
                    retBuildings.Add(builtBuildings[i]);
                }
            }
            return retBuildings;
        }
        /// <summary>
        /// Compares the configured name of each building's type with name. A null or empty name
        /// returns an empty list without scanning. When caseSensitive is false, both sides are
        /// lowered with ToLower, so "Mill" and "mill" match.
        /// </summary>
        public static List<BuiltBuilding> GetAllByName(this List<BuiltBuilding> builtBuildings, string name, bool caseSensitive = true)
        {
            List<BuiltBuilding> retBuildings = new List<BuiltBuilding>();
            if (!string.IsNullOrEmpty(name))
            {
                for (int i = 0; i < builtBuildings.Count; i++)
                {
                    string buildingName = Configurations._configs.buildings.GetBuildingByType(builtBuildings[i].buildingType).BuildingName;
                    string searchName = name;

                    if (!caseSensitive)
                    {
                        buildingName = buildingName.ToLower();
                        searchName = searchName.ToLower();
                    }

                    if (buildingName.Equals(searchName))
                    {
                        retBuildings.Add(builtBuildings[i]);
                    }
                }
            }
            return retBuildings;
        }
        /// <summary>
        /// Same name match for placed extras, using each extra card's CardName. The returned list
        /// keeps the input order.
        /// </summary>
        public static List<BuiltExtra> GetAllByName(this List<BuiltExtra> builtExtras, string name, bool caseSensitive = true)
        {
            List<BuiltExtra> retExtras = new List<BuiltExtra>();
            if (!string.IsNullOrEmpty(name))
            {
                foreach (var extra in builtExtras)
                {
                    string extraName = Configurations._configs.extraCards.GetExtraByType(extra.extraType).CardName;
                    string searchName = name;

                    if (!caseSensitive)
                    {
                        extraName = extraName.ToLower();
                        searchName = searchName.ToLower();
                    }

                    if (extraName.Equals(searchName))
                    {
                        retExtras.Add(extra);
                    }
                }
            }
            return retExtras;
        }
        public static BuiltMergedBuilding? GetByHexCell(this List<BuiltMergedBuilding> builtMergedBuildings, HexCell cell)
        {
            return GetByHexCellCoordinates(builtMergedBuildings, cell.Coordinates);
        }
        /// <summary>
        /// Merged buildings are matched first by their center coordinates. With checkFormationCells
        /// true, every cell returned by GetHexCoordinates is tested as well, so a hit on any cell
        /// of the formation finds the merged building. Both checks run per building, so the first
        /// building in list order that covers coords wins.
        /// </summary>
        public static BuiltMergedBuilding? GetByHexCellCoordinates(this List<BuiltMergedBuilding> builtMergedBuildings, HexCoordinates coords, bool checkFormationCells = false)
        {
            for (int i = 0; i < builtMergedBuildings.Count; i++)
            {
                BuiltMergedBuilding building = builtMergedBuildings[i];
                if (building.centerCoordinates.Equals(coords))
                {
                    return builtMergedBuildings[i];
                }

                if (checkFormationCells)
                {
                    building = builtMergedBuildings[i];
                    var coords2 = building.GetHexCoordinates();
                    for (int j = 0; j < coords2.Length; j++)
                    {
                        if (coords2[j].Equals(coords))
                        {
                            return builtMergedBuildings[i];
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first merged building whose mergedBuildingId equals id, or null.
        /// </summary>
        public static BuiltMergedBuilding? GetByID(this List<BuiltMergedBuilding> builtMergedBuildings, string id)
        {
            for (int i = 0; i < builtMergedBuildings.Count; i++)
            {
                if (builtMergedBuildings[i].mergedBuildingId.Equals(id))
                {
                    return builtMergedBuildings[i];
                }
            }
            return null;
        }

        public static BuiltExtra? GetByHexCell(this List<BuiltExtra> builtExtras, HexCell cell)
        {
            return GetByHexCellCoordinates(builtExtras, cell.Coordinates);
        }
        /// <summary>
        /// Only the extra's own coordinates are compared.
        /// </summary>
        public static BuiltExtra? GetByHexCellCoordinates(this List<BuiltExtra> builtExtras, HexCoordinates coords, bool checkFormationCells = false)
        {
            for (int i = 0; i < builtExtras.Count; i++)
            {
                BuiltExtra extra = builtExtras[i];
                if (extra.coordinates.Equals(coords))
                {
                    return builtExtras[i];
                }
            }
            return null;
        }

        public static PlacedMapMarker? GetByHexCell(this List<PlacedMapMarker> placedMarkers, HexCell cell)
        {
            return GetByHexCellCoordinates(placedMarkers, cell.Coordinates);
        }
        /// <summary>
        /// Markers are matched on their coordinates alone.
        /// </summary>
        public static PlacedMapMarker? GetByHexCellCoordinates(this List<PlacedMapMarker> placedMarkers, HexCoordinates coords, bool checkFormationCells = false)
        {
            for (int i = 0; i < placedMarkers.Count; i++)
            {
                PlacedMapMarker marker = placedMarkers[i];
                if (marker.coordinates.Equals(coords))
                {
                    return placedMarkers[i];
                }
            }
            return null;
        }
        #endregion
        #region Lists of Class Deterministics
        /// <summary>
        /// The Deterministics helpers treat the list as a small map from an enum's int value to a
        /// count, with at most one entry per value as long as only these helpers add to it.
        /// TryAddWithCount adds only when the value is missing, and an existing entry keeps its old
        /// count.
        /// </summary>
        public static void TryAddWithCount(this List<Deterministics> deterministics, int enumValue, int count)
        {
            for (int i = 0; i < deterministics.Count; i++)
            {
                if (deterministics[i].enumValue == enumValue)
                    return;
            }
            deterministics.Add(new Deterministics() { enumValue = enumValue, count = count });
        }

        /// <summary>
        /// Overwrites the count of an existing entry by replacing the element at the same index, so
        /// list order is kept. A missing value is appended.
        /// </summary>
        public static void SetCount(this List<Deterministics> deterministics, int enumValue, int count)
        {
            for (int i = 0; i < deterministics.Count; i++)
            {
                if (deterministics[i].enumValue == enumValue)
                {
                    deterministics[i] = new Deterministics() { enumValue = enumValue, count = count };
                    return;
                }
            }
            deterministics.Add(new Deterministics() { enumValue = enumValue, count = count });
        }

        /// <summary>
        /// Adds to the existing count, so a stored 3 plus a count of 2 leaves 5, and a negative
        /// count subtracts. A missing value is appended with count as its starting value, as if it
        /// had been 0.
        /// </summary>
        public static void AddCount(this List<Deterministics> deterministics, int enumValue, int count)
        {
            for (int i = 0; i < deterministics.Count; i++)
            {
                if (deterministics[i].enumValue == enumValue)
                {
                    deterministics[i] = new Deterministics() { enumValue = enumValue, count = deterministics[i].count + count };
                    return;
                }
            }
            deterministics.Add(new Deterministics() { enumValue = enumValue, count = count });
        }

        /// <summary>
        /// Sets every entry to the same count without adding or removing entries. An empty list
        /// stays empty.
        /// </summary>
        public static void SetCountToAll(this List<Deterministics> deterministics, int count)
        {
            for (int i = 0; i < deterministics.Count; i++)
            {
                deterministics[i] = new Deterministics() { enumValue = deterministics[i].enumValue, count = count };
            }
        }

        /// <summary>
        /// Returns 0 for a value with no entry, so to callers a missing entry and a stored count of
        /// 0 look the same.
        /// </summary>
        public static int GetCount(this List<Deterministics> deterministics, int enumValue)
        {
            for (int i = 0; i < deterministics.Count; i++)
            {
                if (deterministics[i].enumValue == enumValue)
                {
                    return deterministics[i].count;
                }
            }
            return 0;
        }
        #endregion

        /// <summary>
        /// Two save infos count as equal only when all eight fields match: file path, name,
        /// timestamp, game mode, seed, map size, map shape and landscape.
        /// </summary>
        public static bool Equals(this BasicGameDataInfos info, BasicGameDataInfos otherInfo)
        {
            return info.filePath.Equals(otherInfo.filePath) &&
                info.name.Equals(otherInfo.name) &&
                info.timestamp.Equals(otherInfo.timestamp) &&
                info.gameMode == otherInfo.gameMode &&
                info.seed.Equals(otherInfo.seed) &&
                info.mapSize == otherInfo.mapSize &&
                info.mapShape == otherInfo.mapShape &&
                info.landscape == otherInfo.landscape;
        }

        /// <summary>
        /// Keeps the placed buildings whose configured GroundType equals type, in list order, in a
        /// new list returned by FindAll.
        /// </summary>
        public static List<BuiltBuilding> GetBuiltBuildingsByGroundType(this List<BuiltBuilding> builtBuildings, GroundType type)
        {
            return builtBuildings.FindAll((building) => 
            {
                return Configurations._configs.buildings.GetBuildingByType(building.buildingType).GroundType == type;
            });
        }
        /// <summary>
        /// Same ground-type filter for deck entries, looked up through each stack's buildingType.
        /// </summary>
        public static List<BuildingStack> GetDeckBuildingsByGroundType(this List<BuildingStack> deckBuildings, GroundType type)
        {
            return deckBuildings.FindAll((building) =>
            {
                return Configurations._configs.buildings.GetBuildingByType(building.buildingType).GroundType == type;
            });
        }

        /// <summary>
        /// Whether a feature blocks is read from the configured map feature for this feature type.
        /// </summary>
        public static bool IsBlocker(this HexCellFeature featureType)
        {
            return Configurations._configs.mapFeatures.GetMapFeatureByType(featureType).IsBlocker;
        }

        #region INFLUENCES
        /// <summary>
        /// Gathers influences for one sign in a fixed order: other buildings, then adjacent map
        /// features, then biomes. Only the building block comes back sorted by points. Features and
        /// biomes keep their configured order, and the combined list is not sorted again.
        /// </summary>
        public static List<InfluenceInfo> GetInfluences(this Building building, int sign, bool showOnlyUnlockedBuildings = false)
        {
            List<InfluenceInfo> influences = new List<InfluenceInfo>();

            influences.AddRange(building.GetBuildingInfluences(sign, showOnlyUnlockedBuildings));

            // ----- Adjacent features ----- // 
            influences.AddRange(building.GetFeatureInfluences(sign));

            // ----- Adjacent Biomes ----- // 
            influences.AddRange(building.GetBiomeInfluences(sign));

            return influences;
        }

        // Return cont of building influences with building type not none
        public static int GetAllBuildingInfluencesCount(this Building building)
        {
            // Counts configured building influence entries, skipping those whose type is None.
            // Entries whose influencing building is locked still count.
            int count = 0;
            for (int i = 0; i < building.BuildingInfluences.Count; i++)
            {
                if (building.BuildingInfluences[i].buildingType != BuildingType.None)
                    count++;
            }
            return count;
        }
        /// <summary>
        /// Joins the positive and negative building influences, then sorts by points from high to
        /// low, so 3, -2 and 1 become 3, 1, -2. Zero-point entries fall in neither half and never
        /// appear.
        /// </summary>
        public static List<InfluenceInfo> GetBuildingInfluences(this Building building, bool showOnlyUnlockedBuildings = false)
        {
            List<InfluenceInfo> influences = new List<InfluenceInfo>();

            influences.AddRange(building.GetBuildingInfluences(1, showOnlyUnlockedBuildings));

            // Negative
            influences.AddRange(building.GetBuildingInfluences(-1, showOnlyUnlockedBuildings));

            return influences.OrderByDescending(x => x.points).ToList();
        }
        /// <summary>
        /// sign selects entries: 0 takes every nonzero one, a positive sign only positive points, a
        /// negative sign only negative points. The influencing building must be unlockable on this
        /// map, and with showOnlyUnlockedBuildings it must also be unlocked already. The loop walks
        /// a copy of the configured list.
        /// </summary>
        public static List<InfluenceInfo> GetBuildingInfluences(this Building building, int sign, bool showOnlyUnlockedBuildings = false)
        {
            List<InfluenceInfo> influences = new List<InfluenceInfo>();

            // ----- Building influences ----- // 
            foreach (Building.BuildingInfluence b in new List<Building.BuildingInfluence>(building.BuildingInfluences))
            {
                if (b.buildingType != BuildingType.None)
                {
                    Building infBuilding = Configurations._configs.buildings.GetBuildingByType(b.buildingType);
                    // This deck lookup feeds the last InfluenceInfo argument below.
                    Deck infDeck = Configurations._configs.decks.GetDeckByType(infBuilding.MainBuildingInDeck);

                    // only ad influence when this building infBuilding can be unlocked
                    if (infBuilding.isUnlockable())
                    {
                        // only add influence if showOnlyUnlockedBuildings is true and the infBuilding is unlocked 
                        if (!showOnlyUnlockedBuildings || infBuilding.isUnlocked())
                        {
                            if (sign == 0 && b.points != 0 ||
                                sign > 0 && b.points > 0 ||
                                sign < 0 && b.points < 0)
                            {
                                // The unlocked flag tells the UI whether the influencing building
                                // is usable. When the building is locked but its deck is unlocked,
                                // the deck's loca is passed as the last argument; in every other
                                // case null is passed.
                                bool isUnlocked = infBuilding.isUnlocked();
                                influences.Add(new InfluenceInfo(InfluenceType.Building,
                                    infBuilding.BuildingLoca,
                                    infBuilding.TooltipLoca,
                                    infBuilding.Image,
                                    b.points,
                                    b.highlight,
                                    isUnlocked,
                                    !isUnlocked && infBuilding.MainBuildingInDeck.isUnlocked() ? infDeck.DeckLoca : null));
                            }
                        }
                    }
                }
            }

            // The list is sorted from high to low by points before returning, so callers of this
            // signed overload already get an ordered list.
            influences = influences.OrderByDescending(x => x.points).ToList();
            return influences;
        }

        // Return cont of building influences with building type not none
        public static int GetAllMergedBuildingInfluencesCount(this Building building)
        {
            // Counts merged-building influence entries whose type is not None.
            int count = 0;
            for (int i = 0; i < building.MergedBuildingInfluences.Count; i++)
            {
                if (building.MergedBuildingInfluences[i].mergedBuildingType != MergedBuildingType.None)
                    count++;
            }
            return count;
        }
        /// <summary>
        /// Combines positive and negative merged-building influences and sorts them by points, high
        /// to low. The signed overload on its own returns them in configured order.
        /// </summary>
        public static List<InfluenceInfo> GetMergedBuildingInfluences(this Building building, bool showOnlyUnlockedBuildings = false)
        {
            List<InfluenceInfo> influences = new List<InfluenceInfo>();

            influences.AddRange(building.GetMergedBuildingInfluences(1, showOnlyUnlockedBuildings));

            // Negative
            influences.AddRange(building.GetMergedBuildingInfluences(-1, showOnlyUnlockedBuildings));

            return influences.OrderByDescending(x => x.points).ToList();
        }

        /// <summary>
        /// A merged building counts only when every building in its formation is unlockable, and
        /// with showOnlyUnlockedBuildings all of them must also be unlocked. Types with no merged
        /// building config are skipped.
        /// </summary>
        public static List<InfluenceInfo> GetMergedBuildingInfluences(this Building building, int sign, bool showOnlyUnlockedBuildings = false)
        {
            List<InfluenceInfo> influences = new List<InfluenceInfo>();

            // ----- Building influences ----- // 
            foreach (Building.MergedBuildingInfluence b in new List<Building.MergedBuildingInfluence>(building.MergedBuildingInfluences))
            {
                if (b.mergedBuildingType != MergedBuildingType.None)
                {
                    MergedBuilding infMergedBuilding = Configurations._configs.mergedBuildings.GetMergedBuildingByType(b.mergedBuildingType);
                    if (infMergedBuilding != null)
                    {
                        // Both flags start true and are ANDed for each formation building, so one
                        // locked member makes the whole merged building count as locked. A
                        // formation that lists no buildings leaves both flags true.
                        bool allUnlocked = true, allUnlockable = true;

                        var buildingTypes = infMergedBuilding.GetBuildingsInFormation();
                        foreach (BuildingType buildingType in buildingTypes)
                        {
                            Building infBuilding = Configurations._configs.buildings.GetBuildingByType(buildingType);
                            allUnlockable &= infBuilding.isUnlockable();
                            allUnlocked &= infBuilding.isUnlocked();
                        }

                        // only ad influence when this building infBuilding can be unlocked
                        if (allUnlockable && (!showOnlyUnlockedBuildings || allUnlocked))
                        {
                            if (sign == 0 && b.points != 0 ||
                                sign > 0 && b.points > 0 ||
                                sign < 0 && b.points < 0)
                            {
                                bool isUnlocked = allUnlocked;
                                // No deck loca is passed for merged buildings, and the unlocked
                                // flag is the result over all members.
                                influences.Add(new InfluenceInfo(InfluenceType.MergedBuilding,
                                    infMergedBuilding.MergedBuildingLoca,
                                    infMergedBuilding.TooltipLoca,
                                    infMergedBuilding.Image,
                                    b.points,
                                    b.highlight,
                                    isUnlocked,
                                    null));
                            }
                        }
                    }
                }
            }

            return influences;
        }

        /// <summary>
        /// Feature influences for both signs, positives first and not sorted. Zero-point entries
        /// are left out.
        /// </summary>
        public static List<InfluenceInfo> GetFeatureInfluences(this Building building)
        {
            List<InfluenceInfo> influences = new List<InfluenceInfo>();

            influences.AddRange(building.GetFeatureInfluences(1));

            // Negative
            influences.AddRange(building.GetFeatureInfluences(-1));

            return influences;
        }

        /// <summary>
        /// Map feature influences have no unlock requirement, so each is marked unlocked and
        /// carries no deck loca. Entries whose feature type is None are skipped, and names and
        /// tooltips come from loca ids derived from the feature type.
        /// </summary>
        public static List<InfluenceInfo> GetFeatureInfluences(this Building building, int sign)
        {
            List<InfluenceInfo> influences = new List<InfluenceInfo>();

            // ----- Adjacent features ----- // 
            foreach (Building.MapFeatureInfluence m in new List<Building.MapFeatureInfluence>(building.MapFeatureInfluences))
            {
                if (m.featureType != HexCellFeature.None)
                {
                    if (sign == 0 && m.points != 0 ||
                        sign > 0 && m.points > 0 ||
                        sign < 0 && m.points < 0)
                    {
                        MapFeature feature = Configurations._configs.mapFeatures.GetMapFeatureByType(m.featureType);
                        influences.Add(new InfluenceInfo(InfluenceType.Feature, 
                            feature.FeatureType.ToLocaId(), 
                            feature.FeatureType.ToTooltipLocaId(), 
                            feature.Image, 
                            m.points, 
                            m.highlight, 
                            true, 
                            null));
                    }
                }
            }

            return influences;
        }

        /// <summary>
        /// Biome influences for both signs, positives first, in configured order.
        /// </summary>
        public static List<InfluenceInfo> GetBiomeInfluences(this Building building)
        {
            List<InfluenceInfo> influences = new List<InfluenceInfo>();

            influences.AddRange(building.GetBiomeInfluences(1));

            // Negative
            influences.AddRange(building.GetBiomeInfluences(-1));

            return influences;
        }

        /// <summary>
        /// Works like the feature version, with biomes looked up by type and always reported as
        /// unlocked.
        /// </summary>
        public static List<InfluenceInfo> GetBiomeInfluences(this Building building, int sign)
        {
            List<InfluenceInfo> influences = new List<InfluenceInfo>();

            // ----- Adjacent biomes ----- //
            foreach (Building.MapBiomeInfluence b in new List<Building.MapBiomeInfluence>(building.MapBiomeInfluences))
            {
                if (b.biomeType != HexCellBiome.None)
                {
                    if (sign == 0 && b.points != 0 ||
                        sign > 0 && b.points > 0 ||
                        sign < 0 && b.points < 0)
                    {
                        MapBiome biome = Configurations._configs.mapBiomes.GetBiomeByType(b.biomeType);
                        influences.Add(new InfluenceInfo(InfluenceType.Biome, 
                            biome.BiomeType.ToLocaId(), 
                            biome.BiomeType.ToTooltipLocaId(), 
                            biome.Image, 
                            b.points, 
                            b.highlight, 
                            true, 
                            null));
                    }
                }
            }
            return influences;
        }
        #endregion

        /// <summary>
        /// Unlike ContainsNotification, this finds matches by casting every entry. An entry of
        /// another type throws on the cast, the empty catch absorbs it and the scan moves on, so
        /// only deck unlock notifications can match.
        /// </summary>
        public static bool ContainsData(this List<NotificationData> notifications, UnlockDeckNotificationData data)
        {
            foreach (NotificationData n in notifications)
            {
                try
                {
                    if (((UnlockDeckNotificationData)n).newlyUnlockedDeck == data.newlyUnlockedDeck)
                        return true;
                }
                catch (System.Exception) { } // Throws exception when "UnlockDeckNotificationData n" is NOT of type UnlockDeckNotificationData
            }
            return false;
        }

        /// <summary>
        /// Matches on deck type, deck level and the number of newly unlocked buildings. The
        /// buildings themselves are not compared, so two notifications listing different buildings
        /// of equal count match.
        /// </summary>
        public static bool ContainsData(this List<NotificationData> notifications, UnlockBuildingNotificationData data)
        {
            foreach (NotificationData n in notifications)
            {
                try
                {
                    UnlockBuildingNotificationData unlockBuildingNotification = (UnlockBuildingNotificationData)n;
                    if (unlockBuildingNotification.deckType == data.deckType &&
                        unlockBuildingNotification.deckLevel == data.deckLevel &&
                        unlockBuildingNotification.newlyUnlockedBuildings.Count == data.newlyUnlockedBuildings.Count)
                    {
                        return true;
                    }
                }
                catch (System.Exception) { } // Throws exception when "UnlockBuildingNotificationData n" is NOT of type UnlockBuildingNotificationData
            }
            return false;
        }


        /// <summary>
        /// A formation on the map counts as present when its center cell, rotation direction and
        /// formation (checked with IsEqualTo) all match an existing entry.
        /// </summary>
        public static bool ContainsFormation(this List<MergedBuildingFormationOnMap> formationsOnMap, MergedBuildingFormationOnMap formationOnMap)
        {
            foreach (MergedBuildingFormationOnMap f in formationsOnMap)
            {
                if (f.centerCell == formationOnMap.centerCell &&
                    f.rotationDirection == formationOnMap.rotationDirection &&
                    f.formation.IsEqualTo(formationOnMap.formation))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Matches with IsEqualTo; ContainsSimilarFormation below uses IsSimilarTo instead.
        /// </summary>
        public static bool ContainsFormation(this List<MergedBuildingFormation> formations, MergedBuildingFormation formation)
        {
            foreach (var f in formations)
            {
                if (f.IsEqualTo(formation))
                    return true;
            }
            return false;
        }
        public static bool ContainsSimilarFormation(this List<MergedBuildingFormation> formations, MergedBuildingFormation formation)
        {
            foreach (var f in formations)
            {
                if (f.IsSimilarTo(formation))
                    return true;
            }
            return false;
        }


        // Formations
        public static List<MergedBuildingFormationOnMap> GetAllElementsInMergedBuildingShape(this HexCell hexCell, MergedBuilding possibleMergedBuilding)
        {
            // Lists every placement of the given merged building that would include hexCell. The
            // clicked cell must hold a building or one of the blockers in
            // validBlockersForMBFormations; otherwise the result is empty. Each rotation from
            // GetRotatedFormations is tried with the clicked cell and each of its neighbours as
            // center. A candidate is kept only when it contains the clicked cell and no used outer
            // hex sits across a map cliff or river, and duplicates are dropped.
            List<MergedBuildingFormationOnMap> possibleFormations = new List<MergedBuildingFormationOnMap>();

            // Validate HexCell
            if (hexCell != null && (hexCell.BuildingType != BuildingType.None ||
                MergedBuilding.validBlockersForMBFormations.Contains(hexCell.BlockerType)))
            {
                List<HexCell> possibleCenters = new List<HexCell>();
                // The clicked cell goes first, then its neighbours. Any null entry for a neighbour
                // missing at the map edge is skipped in the loop below.
                possibleCenters.Add(hexCell);
                possibleCenters.AddRange(hexCell.neighbors.ToList());
                // Logs the merged building type and how many rotated formations it has, on every
                // call.
                Debug.LogFormat("%%%% FORMATIONS MB {0}: {1}", possibleMergedBuilding.MergedBuildingType, possibleMergedBuilding.GetRotatedFormations().Count);
                // Works with all 6 rotations of a merged building formation, to detect all possible variants
                foreach (MergedBuildingFormation rotFormation in possibleMergedBuilding.GetRotatedFormations())
                {
                    // Works with all 7 hexes as possible center hexes of the merged building 
                    foreach (HexCell possibleCenter in possibleCenters)
                    {
                        if (possibleCenter != null)
                        {
                            // Check the wanted building/ blocker in the middle 
                            MergedBuildingFormationElement? centerElement = possibleMergedBuilding.Formation.centerElement;
                            // The center element comes from the unrotated Formation, because
                            // turning a formation does not move its center. An empty center
                            // element accepts any cell.
                            if (centerElement.Value.isEmpty ||
                                centerElement.Value.IsBuilding(possibleCenter.BuildingType) ||
                                centerElement.Value.IsBlocker(possibleCenter.BlockerType))
                            {
                                MergedBuildingFormation rotFormationOnPossibleCenter = new MergedBuildingFormation();
                                // Each candidate gets a fresh formation, whose outer slots are
                                // filled in the loop below.
                                rotFormationOnPossibleCenter.centerElement = new MergedBuildingFormationElement(centerElement.Value);

                                // Check if it includes the player build merged building
                                bool fitsTileBoarders = true;
                                // includesClickedCell depends on position alone: it is set when
                                // the clicked cell is this center or sits in one of the six
                                // surrounding slots, whatever element that slot expects.
                                bool includesClickedCell = possibleCenter == hexCell; // No neighbour needed, if clicked cell is center of the merged building

                                // Loop over all 6 neighbours of the possibleCenter and check if it is part of the merged building
                                for (int i = 0; i < 6; i++)
                                {
                                    // Index of the slot one step back around the ring: i = 0 gives
                                    // 5 and i = 3 gives 2. Adding 6 before the modulo keeps the
                                    // result non-negative.
                                    int previousNeighbourIndex = ((int)i + 6 - 1) % 6;
                                    MergedBuildingFormationElement neighbourElement = rotFormation.outerElements[i];
                                    HexCell possibleNeighbour = possibleCenter.GetNeighbor((HexDirection)i);

                                    // Check if the clicked building or blocker is part of the merged building
                                    includesClickedCell |= possibleNeighbour == hexCell;
                                    // A slot passes when it expects nothing, or when its cell
                                    // exists and holds the expected building or blocker. For a
                                    // non-empty slot, a missing neighbour fails.
                                    if (neighbourElement.isEmpty ||
                                        possibleNeighbour != null &&
                                        (neighbourElement.IsBuilding(possibleNeighbour.BuildingType) ||
                                        neighbourElement.IsBlocker(possibleNeighbour.BlockerType)))
                                    {
                                        // Validate if edges between hexes to std outwards from the merged building wont conflict with terrain eg. rivers etc.
                                        if (!neighbourElement.isEmpty)
                                        {
                                            // For a used slot, the edge between the center and
                                            // that neighbour must not be a map cliff or a river.
                                            // The flag is ANDed, so one bad edge rejects the whole
                                            // candidate.
                                            var edgeType = possibleCenter.GetEdgeType(possibleNeighbour);
                                            fitsTileBoarders &= (edgeType != HexEdgeType.CliffMap && edgeType != HexEdgeType.River);
                                            // The edge between this neighbour and the previous one
                                            // is also checked when both slots are used, so a river
                                            // or map cliff running between two outer hexes rejects
                                            // the formation too.
                                            // At the map border the previous cell is missing: its
                                            // slot cannot be filled there.
                                            HexCell previousNeighbour = possibleCenter.GetNeighbor((HexDirection)previousNeighbourIndex);
                                            fitsTileBoarders &= previousNeighbour != null || !rotFormation.outerElements[previousNeighbourIndex].IsValidElement();
                                            if (previousNeighbour != null && rotFormation.outerElements[previousNeighbourIndex].IsValidElement())
                                            {
                                                var edgeTypePrev = previousNeighbour.GetEdgeType(possibleNeighbour);
                                                fitsTileBoarders &= (edgeTypePrev != HexEdgeType.CliffMap && edgeTypePrev != HexEdgeType.River);
                                            }
                                        }
                                        
                                        // Set valid neighbours in the merged building formation
                                        if (neighbourElement.isEmpty || (possibleNeighbour != null &&
                                            (possibleNeighbour.BuildingType == neighbourElement.buildingType ||
                                            possibleNeighbour.BlockerType == neighbourElement.blockerType)))
                                        {
                                            // Only slots that are empty or match directly are
                                            // written into the candidate. This match compares the
                                            // exact buildingType and blockerType fields, not
                                            // IsBuilding and IsBlocker.
                                            rotFormationOnPossibleCenter.outerElements[i] = new MergedBuildingFormationElement(neighbourElement);
                                        }
                                    }
                                }

                                // Check if the validations passed
                                if (includesClickedCell && fitsTileBoarders)
                                {
                                    // Add the validated formation
                                    string debugFormat = ""; 
                                    for (int i = 0; i < 6; i++)
                                        debugFormat += rotFormationOnPossibleCenter.outerElements[i] + " ";
                                    // The candidate records its center cell, the rotation it came
                                    // from and the filled formation.
                                    MergedBuildingFormationOnMap formationOnMap = new MergedBuildingFormationOnMap()
                                    {
                                        centerCell = possibleCenter,
                                        rotationDirection = rotFormation.rotation,
                                        formation = rotFormationOnPossibleCenter
                                    };
                                    // ContainsFormation keeps a single copy of any candidate with
                                    // the same center, rotation and formation.
                                    if (!possibleFormations.ContainsFormation(formationOnMap))
                                        possibleFormations.Add(formationOnMap);
                                }
                            }
                        }
                    }
                }
            }

            return possibleFormations;
        }

        // Deck Building deterministics
        public static int GetBuildingDeterministicsValueByBuildingType(this List<Deterministics> buildingDeterministics, BuildingType type)
        {
            // Same lookup as GetCount, with the building type cast to its int value. Returns 0
            // when the type has no entry.
            for (int i = 0; i < buildingDeterministics.Count; i++)
            {
                if ((int)type == buildingDeterministics[i].enumValue)
                    return buildingDeterministics[i].count;
            }
            return 0;
        }

        #region  METAUNLOCK
        /// <summary>
        /// A map feature variant is available when it needs no meta unlock, or when its unlock
        /// objective is completed. A variant that needs one but has an empty UnlockID is
        /// unavailable.
        /// </summary>
        public static bool IsNotMetaUnlockableOrMetaUnlocked(this MapFeatureVariant variant)
        {
            if (!variant.IsUnlockable) // No Metaunlock for this variant
            {
                return true;
            }
            else
            {
                if (string.IsNullOrEmpty(variant.UnlockID))
                    return false; // Metaunlock needed - but no ID provided
                else
                {
                    // MULTIPLAYER METAUNLOCK ID LOGIC
                    if (GameData.loadedData.IsCurrentGameModeMultiplayer() &&
                        !Game.currentGame.localPlayer.GetPlayerIsHost())
                    {
                        // A client in a multiplayer game does not use its own progress. It looks
                        // up the ID among those from GetHostMetaUnlockIDs and uses the completion
                        // state of the first match. An ID missing from that list counts as locked.
                        var hostMetaUnlockIDs = Game.currentGame.localPlayer.GetHostMetaUnlockIDs();

                        for (int i = 0; i < hostMetaUnlockIDs.Count; i++)
                        {
                            if (hostMetaUnlockIDs[i].uniqueID == variant.UnlockID)
                                return hostMetaUnlockIDs[i].state == GameEvents.GameEventState.Completed;
                        }

                        return false;
                    }
                }
                // Hosts and single-player games check the local MetaProgression objective for the
                // UnlockID, which must be in the Completed state.
                return !variant.IsUnlockable || MetaProgression.GetObjectiveData(variant.UnlockID).state == GameEvents.GameEventState.Completed;
            }
        }
        /// <summary>
        /// Returns a new list of the available variants, in input order.
        /// </summary>
        public static List<MapFeatureVariant> GetAllNotMetaUnlockableOrMetaUnlocked(this List<MapFeatureVariant> variants)
        {
            List<MapFeatureVariant> list = new List<MapFeatureVariant>();
            for (int i = 0; i < variants.Count; i++)
            {
                if (variants[i].IsNotMetaUnlockableOrMetaUnlocked())
                    list.Add(variants[i]);
            }
            return list;
        }

        /// <summary>
        /// Same rule for a building's weighted prefab but without the multiplayer branch, so only
        /// local meta progression decides.
        /// </summary>
        public static bool IsNotMetaUnlockableOrMetaUnlocked(this Building.WeightedPrefab prefab)
        {
            if (!prefab.IsUnlockable) // No Metaunlock for this variant
            {
                return true;
            }
            else
            {
                if (string.IsNullOrEmpty(prefab.UnlockID))
                    return false; // Metaunlock needed - but no ID provided
            }
            return MetaProgression.GetObjectiveData(prefab.UnlockID).state == GameEvents.GameEventState.Completed;
        }
        /// <summary>
        /// Prefab version of the variant filter; it keeps input order.
        /// </summary>
        public static List<Building.WeightedPrefab> GetAllNotMetaUnlockableOrMetaUnlocked(this List<Building.WeightedPrefab> prefabs)
        {
            List<Building.WeightedPrefab> list = new List<Building.WeightedPrefab>();
            for (int i = 0; i < prefabs.Count; i++)
            {
                if (prefabs[i].IsNotMetaUnlockableOrMetaUnlocked())
                    list.Add(prefabs[i]);
            }
            return list;
        }
        /// <summary>
        /// Returns the positions of the available prefabs instead of the prefabs themselves, for
        /// example [0, 2] when only the first and third pass, so they index back into the original
        /// list.
        /// </summary>
        public static List<int> GetAllNotMetaUnlockableOrMetaUnlockedIndices(this List<Building.WeightedPrefab> prefabs)
        {
            List<int> list = new List<int>();
            for (int i = 0; i < prefabs.Count; i++)
            {
                if (prefabs[i].IsNotMetaUnlockableOrMetaUnlocked())
                    list.Add(i);
            }
            return list;
        }
        /// <summary>
        /// Same rule for an extra card: either no meta unlock is needed, or the UnlockID's local
        /// objective is Completed; an empty ID blocks the card. isUnlocked and isUnlockable run
        /// this check on an extra card before testing its dependencies.
        /// </summary>
        public static bool IsNotMetaUnlockableOrMetaUnlocked(this ExtraCard extra)
        {
            if (!extra.IsUnlockable) // No Metaunlock for this variant
            {
                return true;
            }
            else
            {
                if (string.IsNullOrEmpty(extra.UnlockID))
                    return false; // Metaunlock needed - but no ID provided
            }
            return !extra.IsUnlockable || MetaProgression.GetObjectiveData(extra.UnlockID).state == GameEvents.GameEventState.Completed;
        }
        #endregion
    }
}
