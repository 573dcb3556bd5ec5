/*
 * Holds everything saved and loaded for one player: points, deck thresholds, levels, the
 * buildings, cards and decks on offer, unlocks, stats, notifications, the Deterministics lists and
 * objectives. The parameterless constructor gives a fresh player with empty lists, the copy
 * constructor duplicates another PlayerData, and the full constructor builds one from separate
 * values. The constructors differ in which lists they rebuild and which they store as given, so a
 * caller that later changes a passed-in list may or may not change this object.
 */
#region

using System;
using System.Collections.Generic;
using Mirror;
using SelviNia.Audio;
using SelviNia.Configs;
using SelviNia.Map;
using SelviNia.Objectives;
using SelviNia.UI;
using SelviNia.Utilities;
using UnityEngine;

#endregion

namespace SelviNia.Gameplay
{
    [Serializable]
    public class PlayerData
    {
        //this is basically like the PlayerState in Game
        //it should contain all data that is necessary to save and load a player properly
        //for now don't split this up into specialiced data blocks please
        public string      playerId;
        public int         currentPoints;
        /// <summary>
        /// Previous and current thresholds are kept as a pair, and each constructor sets both.
        /// </summary>
        public int         previousDeckThreshhold;
        public int         currentDeckThreshhold;
        public int         currentLevel;
        /// <summary>
        /// Keep levels start at -1 in a fresh player, while currentLevel starts at 0.
        /// </summary>
        public int         currentKeepLevel;
        public int         previousKeepLevel;
        /// <summary>
        /// Both the copy constructor and the full constructor rebuild these four selectable lists
        /// as new lists.
        /// </summary>
        public List<BuildingStack> currentSelectableBuildings;
        public List<CardStack>     currentSelectableExtraCards;
        public List<DeckType>      currentSelectableDecks;
        public List<CardStack>     currentSelectableExtraCardStacks;
        public GameOverState     gameOverState;
        public bool              hasDeckChoice;
        public List<DeckLevel>   deckLevels;
        public List<DeckType>    unlockedDecks;
        public List<BuildingType>newlyUnlockedBuildings;
        public List<DeckType>    newlyUnlockedDecks;
        public GameStats         gameStats;
        public List<NotificationEntryData> notificationEntryDatas;
        /// <summary>
        /// There are five Deterministics lists. The copy constructor rebuilds each one, while the
        /// full constructor stores the caller's lists as they are.
        /// </summary>
        public List<Deterministics>        deckDeterministics;
        public List<Deterministics>        deckBudgetDeterministics;
        public List<Deterministics>        buildingDeterministics;
        public List<Deterministics>        extraCategoryDeterministics;
        public List<Deterministics>        extraDeterministics;
        
        /// <summary>
        /// Objectives start empty, and the copy constructor copies them into a new list.
        /// </summary>
        public List<ObjectiveData> objectives;

        public
            PlayerData()
            //game data
        {
            // Every list is created empty here, so a fresh player has no null collections;
            // gameOverState starts at running and hasDeckChoice at false.
            playerId           = "";
            currentPoints      = 0;
            previousDeckThreshhold = 0;
            currentDeckThreshhold = 0;
            currentLevel       = 0;
            currentKeepLevel   = -1;
            previousKeepLevel  = -1;
            currentSelectableBuildings = new List<BuildingStack>();
            currentSelectableExtraCards =
                new List<CardStack>();
            currentSelectableDecks = new List<DeckType>();
            currentSelectableExtraCardStacks =
                new List<CardStack>();
            gameOverState = GameOverState.running;
            hasDeckChoice = false;
            unlockedDecks = new List<DeckType>();
            deckLevels    = new List<DeckLevel>();
            newlyUnlockedBuildings = new List<BuildingType>();
            newlyUnlockedDecks = new List<DeckType>();
            gameStats          = new GameStats(true);
            notificationEntryDatas = new List<NotificationEntryData>();
            
            deckDeterministics = new List<Deterministics>();
            deckBudgetDeterministics = new List<Deterministics>();
            buildingDeterministics = new List<Deterministics>();
            extraCategoryDeterministics = new List<Deterministics>();
            extraDeterministics = new List<Deterministics>();

            objectives = new List<ObjectiveData>();

        }

        public
            PlayerData(PlayerData player)
        {
            // Throws if player is null or if any of its lists is null, since each list goes
            // through the List<T> copy constructor.
            playerId           = player.playerId;
            currentPoints      = player.currentPoints;
            previousDeckThreshhold = player.previousDeckThreshhold;
            currentDeckThreshhold = player.currentDeckThreshhold;
            currentLevel       = player.currentLevel;
            currentKeepLevel   = player.currentKeepLevel;
            previousKeepLevel  = player.previousKeepLevel;
            // Each list here is a new List holding the source's elements, so adding to or removing
            // from one player's lists leaves the other player's lists unchanged.
            currentSelectableBuildings =
                new List<BuildingStack>(
                    player.currentSelectableBuildings);
            currentSelectableExtraCards =
                new List<CardStack>(
                    player.currentSelectableExtraCards);
            currentSelectableDecks =
                new List<DeckType>(player.currentSelectableDecks);
            currentSelectableExtraCardStacks =
                new List<CardStack>(
                    player.currentSelectableExtraCardStacks);
            gameOverState = player.gameOverState;
            hasDeckChoice = player.hasDeckChoice;
            unlockedDecks =
                new List<DeckType>(player.unlockedDecks);
            deckLevels = new List<DeckLevel>(player.deckLevels);
            newlyUnlockedBuildings =
                new List<BuildingType>(
                    player.newlyUnlockedBuildings);
            newlyUnlockedDecks =
                new List<DeckType>(player.newlyUnlockedDecks);
            // gameStats is assigned as it is, unlike the lists around it.
            gameStats = player.gameStats;
            notificationEntryDatas =
                new List<NotificationEntryData>(player
                    .notificationEntryDatas);
            
            deckDeterministics = new List<Deterministics>(player.deckDeterministics);
            deckBudgetDeterministics = new List<Deterministics>(player.deckBudgetDeterministics);
            buildingDeterministics = new List<Deterministics>(player.buildingDeterministics);
            extraCategoryDeterministics = new List<Deterministics>(player.extraCategoryDeterministics);
            extraDeterministics = new List<Deterministics>(player.extraDeterministics);
            
            objectives = new List<ObjectiveData>(player.objectives);

        }

        /// <summary>
        /// The parameters list buildingDeterministics before deckBudgetDeterministics, unlike the
        /// field order, so positional callers must follow this signature.
        /// </summary>
        public
            PlayerData(string playerId, int currentPoints, int previousDeckThreshhold, int currentDeckThreshhold, int currentLevel, int currentKeepLevel,int previousKeepLevel,
                List<BuildingStack>    currentSelectableBuildings,
                List<CardStack>        currentSelectableExtraCards,
                List<DeckType>         currentSelectableDecks,
                List<CardStack>        currentSelectableExtraCardStacks,
                GameOverState          gameOverState,
                bool                   hasDeckChoice,
                List<DeckType>         unlockedDecks,
                List<DeckLevel>        deckLevels,
                List<BuildingType>     newlyUnlockedBuildings,
                List<DeckType>         newlyUnlockedDecks,
                GameStats              gameStats,
                List<NotificationEntryData> notificationEntryDatas,
                List<Deterministics>   deckDeterministics,
                List<Deterministics>   buildingDeterministics,
                List<Deterministics> deckBudgetDeterministics,
                List<Deterministics> extraCategoryDeterministics,
                List<Deterministics> extraDeterministics,
                List<ObjectiveData> objectives
                )
        {
            this.playerId           = playerId;
            this.currentPoints      = currentPoints;
            this.previousDeckThreshhold = previousDeckThreshhold;
            this.currentDeckThreshhold = currentDeckThreshhold;
            this.currentLevel       = currentLevel;
            this.currentKeepLevel   = currentKeepLevel;
            this.previousKeepLevel = previousKeepLevel;
            // The first eight lists are copied into new lists, so passing null for any of them
            // throws.
            this.currentSelectableBuildings =
                new List<BuildingStack>(
                    currentSelectableBuildings);
            this.currentSelectableExtraCards =
                new List<CardStack>(
                    currentSelectableExtraCards);
            this.currentSelectableDecks =
                new List<DeckType>(currentSelectableDecks);
            this.currentSelectableExtraCardStacks =
                new List<CardStack>(
                    currentSelectableExtraCardStacks);
            this.gameOverState = gameOverState;
            this.hasDeckChoice = hasDeckChoice;
            this.unlockedDecks =
                new List<DeckType>(unlockedDecks);
            this.deckLevels = new List<DeckLevel>(deckLevels);
            this.newlyUnlockedBuildings =
                new List<BuildingType>(
                    newlyUnlockedBuildings);
            this.newlyUnlockedDecks =
                new List<DeckType>(newlyUnlockedDecks);
            this.gameStats = gameStats;
            // From here on, the notifications, the five Deterministics lists and the objectives
            // are stored by reference, so they stay shared with the caller and may be null.
            this.notificationEntryDatas = notificationEntryDatas;

            this.deckDeterministics = deckDeterministics;
            this.deckBudgetDeterministics = deckBudgetDeterministics;
            this.buildingDeterministics = buildingDeterministics;
            this.extraCategoryDeterministics = extraCategoryDeterministics;
            this.extraDeterministics = extraDeterministics;
            this.objectives = objectives;
        }

    }
}
