/*
 * Keeps one networked player's client-side deck state: which decks are newly unlocked, whether a
 * keep upgrade or new deck choice is open, and the lists of buildings and extra cards the player
 * may still place. Decks are offered through GetRandomSelectableDecks. A taken deck goes to
 * GetRandomDeckBuildings, which deals its buildings into the selectable list through AddBuildings.
 * The Reduce methods then use them up. Three counters persist between calls so that draws rotate
 * rather than repeat: deckDeterministics for offered decks, buildingDeterministics for dealt
 * buildings, and deckBudgetDeterministics for budget carried per deck.
 */
using System;
using UnityEngine;
using Mirror;
using SelviNia.Gameplay;
using System.Collections.Generic;
using System.Linq;
using SelviNia.Configs;
using SelviNia.Utilities;


namespace SelviNia.Networking
{
    public partial class NetworkPlayer : NetworkBehaviour
    {
        /// <summary>
        /// Adds the deck only when absent, so the list holds each deck once. It returns the
        /// player's own list rather than a copy, so callers that edit it change this state.
        /// </summary>
        [Client]
        public List<DeckType> AddNewlyUnlockedDeck(DeckType newlyUnlockedDeck)
        {
            if (!newlyUnlockedDecks.Contains(newlyUnlockedDeck))
            {
                newlyUnlockedDecks.Add(newlyUnlockedDeck);
            }
            return newlyUnlockedDecks;
        }

        [Client]
        public void RemoveNewlyUnlockedDeck(DeckType deck)
        {
            // Because AddNewlyUnlockedDeck never stores duplicates, removing the first occurrence
            // clears the deck completely.
            if (newlyUnlockedDecks.Contains(deck))
            {
                newlyUnlockedDecks.Remove(deck);
            }
        }

        [Client]
        public void RemoveNewlyUnlockedDecks(List<DeckType> decks)
        {
            // List.Remove ignores decks that are not present. A null list throws when enumerated.
            foreach (DeckType item in decks)
            {
                newlyUnlockedDecks.Remove(item);
            }
        }

        [Client]
        public void ResetNewlyUnlockedDecks()
        {
            newlyUnlockedDecks.Clear();
        }

        /// <summary>
        /// Maps each newly unlocked building to the deck configured as its MainBuildingInDeck,
        /// keeping first-seen order. Two new buildings from the same deck yield one entry.
        /// </summary>
        [Client]
        public List<DeckType> GetNewlyUnlockedBuildingDecks()
        {
            List<DeckType> list = new List<DeckType>();
            foreach (BuildingType newlyUnlockedBuilding in newlyUnlockedBuildings)
            {
                DeckType mainBuildingInDeck = Configurations._configs.buildings.GetBuildingByType(newlyUnlockedBuilding).MainBuildingInDeck;
                if (!list.Contains(mainBuildingInDeck))
                {
                    list.Add(mainBuildingInDeck);
                }
            }
            return list;
        }

        [Client]
        public bool HasReachedMinDeckPoints()
        {
            // Equal values count as reached. For example, 100 points against a threshold of 100
            // returns true.
            return currentPoints >= currentDeckThreshhold;
        }

        [Client]
        public void SetHasDeckChoice(bool hasDeckChoice)
        {
            this.hasDeckChoice = hasDeckChoice;
        }

        [Client]
        public bool HasDeckChoice()
        {
            return hasDeckChoice;
        }

        /// <summary>
        /// True only when the next keep step needs a higher player level than the current one and
        /// the points meet that level's deck threshold. In challenge modes both steps come from
        /// GameManager.GetChallengeKeepUpgradeStep, so when that returns the same step twice the
        /// levels match and this is false.
        /// </summary>
        public bool CanChooseNewDeck()
        {
            KeepUpgradeStep currentStep = GetCurrentKeepUpgradeStep();
            KeepUpgradeStep? desc = GetNextKeepUpgradeStep();
            if (desc != null && desc.Value.playerLevel > currentStep.playerLevel && currentPoints >= GameHelper.GetDeckThreshholdForLevel(desc.Value.playerLevel))
            {
                return true;
            }
            return false;
        }

        public bool HasKeep()
        {
            // A keep means at least one Keep owned by this player.
            if (GetOwnBuiltBuildings().GetAllOwnByType(playerData.playerId, BuildingType.Keep).Count <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Needs an owned keep and a next step of higher player level. The very first upgrade needs
        /// no points: keep level 0 with a current step at level 0 and a next step at level 1
        /// returns true even at 0 points. Any later upgrade needs points at or above the next
        /// level's deck threshold.
        /// </summary>
        public bool CanUpgradeKeep()
        {
            if (HasKeep())
            {
                KeepUpgradeStep currentStep = GetCurrentKeepUpgradeStep();
                KeepUpgradeStep? next = GetNextKeepUpgradeStep();
                if (next.HasValue && currentStep.playerLevel < next.Value.playerLevel && ((GetCurrentKeepLevel() == 0 && currentStep.playerLevel == 0) || GameHelper.GetDeckThreshholdForLevel(next.Value.playerLevel) <= currentPoints))
                {
                    return true;
                }
            }
            return false;
        }

        public KeepUpgradeStep GetCurrentKeepUpgradeStep()
        {
            // Free, MultiplayerVS, MultiplayerCoop and Sandbox read steps from the current map by
            // keep level. Every other mode uses the single challenge step.
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop || GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
            {
                return Game.currentGame.currentMapInfo.GetKeepUpgradeStepByKeepLevel(GetCurrentKeepLevel());
            }
            return GameManager.GetChallengeKeepUpgradeStep();
        }

        public KeepUpgradeStep GetNextKeepUpgradeStep()
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop || GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
            {
                // The next step is the map's entry for the keep level one above the current one.
                return Game.currentGame.currentMapInfo.GetKeepUpgradeStepByKeepLevel(GetCurrentKeepLevel() + 1);
            }
            return GameManager.GetChallengeKeepUpgradeStep();
        }

        [Client]
        public bool HasCurrentSelectableBuildingsOrExtraCards()
        {
            // Checks only whether the lists are non-empty, so a list holding only zero-count
            // stacks still returns true.
            return currentSelectableBuildings.Count > 0 || currentSelectableExtraCards.Count > 0;
        }

        [Client]
        public List<BuildingStack> GetCurrentSelectableBuildings()
        {
            // Returns the live list, so edits by callers change the player's selectable buildings.
            return currentSelectableBuildings;
        }

        [Client]
        public bool HasCurrentSelectableBuilding(BuildingType type)
        {
            for (int i = 0; i < currentSelectableBuildings.Count; i++)
            {
                // Requires a positive count. A stack of the type with count 0 gives false here,
                // while GetCurrentSelectableBuildingCount returns its 0.
                if (currentSelectableBuildings[i].buildingType == type && currentSelectableBuildings[i].count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        [Client]
        public int GetCurrentSelectableBuildingCount(BuildingType type)
        {
            for (int i = 0; i < currentSelectableBuildings.Count; i++)
            {
                if (currentSelectableBuildings[i].buildingType == type)
                {
                    // Returns the count of the first stack of that type and ignores any later
                    // stack of the same type.
                    return currentSelectableBuildings[i].count;
                }
            }
            return 0;
        }

        [Client]
        public void SetCurrentSelectableBuildings(List<BuildingStack> currentSelectableBuildings)
        {
            // Replaces the reference and then calls CheckUpdatePlayerGameData.
            // ReduceCurrentSelectableBuilding edits the list in place without that call.
            this.currentSelectableBuildings = currentSelectableBuildings;
            CheckUpdatePlayerGameData();
        }

        [Client]
        public void ReduceCurrentSelectableBuilding(BuildingType buildingType, int count = 1)
        {
            // Removal works by adding a negated amount, so count 2 passes -2 to
            // AddOrRemoveBuilding.
            currentSelectableBuildings.AddOrRemoveBuilding(buildingType, -1 * count);
        }

        [Client]
        public List<CardStack> GetCurrentSelectableExtraCards()
        {
            return currentSelectableExtraCards;
        }

        [Client]
        public CardStack GetCurrentSelectableExtraCards(ExtraCardType type)
        {
            // When the type is missing, returns a new stack of that type with count 0 instead of
            // failing.
            int index = currentSelectableExtraCards.FindIndex((CardStack x) => x.cardType == type);
            if (index > -1)
            {
                return currentSelectableExtraCards[index];
            }
            return new CardStack(type, 0);
        }

        [Client]
        public bool HasCurrentSelectableExtraCard(ExtraCardType type)
        {
            for (int i = 0; i < currentSelectableExtraCards.Count; i++)
            {
                if (currentSelectableExtraCards[i].cardType == type && currentSelectableExtraCards[i].count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        [Client]
        public int GetCurrentSelectableExtraCardCount(ExtraCardType type)
        {
            for (int i = 0; i < currentSelectableExtraCards.Count; i++)
            {
                if (currentSelectableExtraCards[i].cardType == type)
                {
                    return currentSelectableExtraCards[i].count;
                }
            }
            return 0;
        }


        [Client]
        public void SetCurrentSelectableExtraCards(List<CardStack> currentSelectableExtraCards)
        {
            this.currentSelectableExtraCards = currentSelectableExtraCards;
            CheckUpdatePlayerGameData();
        }

        [Client]
        public void ReduceCurrentSelectableExtraCard(ExtraCardType extraType, int count = 1)
        {
            // Same negation as for buildings: count 3 passes -3 to AddOrRemoveExtra.
            currentSelectableExtraCards.AddOrRemoveExtra(extraType, -1 * count);
        }

        [Client]
        public int GetNumberOfLeftDeckSelections(int? points = null)
        {
            // The base level is the current level. In MultiplayerCoop it is raised to the highest
            // level any player reached.
            int num = GetCurrentLevel();
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop && playerGameData.overallHighestPlayerLevel > currentLevel)
            {
                num = playerGameData.overallHighestPlayerLevel;
            }
            int level = num;
            int num2 = GetCurrentPoints();
            if (points.HasValue)
            {
                // Given points replace both the starting level and the points tested, using the
                // level GameHelper derives from them.
                level = GameHelper.GetLevelFromPoints_WrongCalc(points.Value);
                num2 = points.Value;
            }
            if (num2 > 0)
            {
                int num3 = level;
                // Counts up from the starting level while the points meet that level's threshold.
                // For example, with base and start level 2, thresholds of 100 at level 2, 200 at 3
                // and 300 at 4, and 250 points, the loop reaches 4 and returns 4 - 2 = 2.
                while (num2 >= GameHelper.GetDeckThreshholdForLevel(num3))
                {
                    int num4 = num3 + 1;
                    num3 = num4;
                }
                return num3 - num;
            }
            // Zero or negative points give no selections.
            return 0;
        }

        [Client]
        public List<DeckType> GetCurrentSelectableDeckTypes()
        {
            return currentSelectableDecks;
        }

        [Client]
        public List<CardStack> GetCurrentSelectableExtraCardStacks()
        {
            return currentSelectableExtraCardStacks;
        }

        [Client]
        public List<DeckType> GetRandomSelectableDecks(List<DeckType> guaranteedDecks = null, List<BuildingType> guaranteedBuildings = null, int maxDeckCount = 1)
        {
            List<DeckType> list = new List<DeckType>();
            List<DeckType> unlockedDecks = new List<DeckType>(GetUnlockedDecksWithoutKeep());
            // When no deck counter is 0, every tracked deck has been offered, so all counters
            // restart at 0.
            if (deckDeterministics.Where((Deterministics x) => x.count == 0).ToList().Count == 0)
            {
                deckDeterministics.SetCountToAll(0);
            }
            foreach (DeckType unlockedDeck in unlockedDecks)
            {
                // Unlocked decks not yet tracked join at count 0, which makes them eligible at
                // once.
                deckDeterministics.TryAddWithCount((int)unlockedDeck, 0);
            }
            // Guaranteed decks enter first, each at most once and marked as offered. They can make
            // the list longer than maxDeckCount.
            if (guaranteedDecks != null)
            {
                foreach (DeckType guaranteedDeck in guaranteedDecks)
                {
                    if (guaranteedDeck == DeckType.None)
                    {
                        continue;
                    }
                    if (!list.Contains(guaranteedDeck))
                    {
                        list.Add(guaranteedDeck);
                        deckDeterministics.AddCount((int)guaranteedDeck, 1);
                    }
                    if (unlockedDecks.Contains(guaranteedDeck))
                    {
                        unlockedDecks.Remove(guaranteedDeck);
                    }
                }
            }
            if (guaranteedBuildings != null)
            {
                foreach (BuildingType guaranteedBuilding in guaranteedBuildings)
                {
                    if (guaranteedBuilding == BuildingType.None)
                    {
                        continue;
                    }
                    // A guaranteed building guarantees its main deck, handled like a guaranteed
                    // deck.
                    DeckType mainBuildingInDeck = Configurations._configs.buildings.GetBuildingByType(guaranteedBuilding).MainBuildingInDeck;
                    if (!list.Contains(mainBuildingInDeck))
                    {
                        list.Add(mainBuildingInDeck);
                        deckDeterministics.AddCount((int)mainBuildingInDeck, 1);
                    }
                    if (unlockedDecks.Contains(mainBuildingInDeck))
                    {
                        unlockedDecks.Remove(mainBuildingInDeck);
                    }
                }
            }
            if (list.Count < maxDeckCount && unlockedDecks.Count > 0)
            {
                for (int num = maxDeckCount - list.Count; num > 0; num--)
                {
                    if (unlockedDecks.Count <= 0)
                    {
                        continue;
                    }
                    // Before each pick, when no zero-count entry remains apart from one whose
                    // value equals BuildingType.Cannon, the counters reset. The decks already in
                    // the list are set to 1 so this offer cannot repeat them.
                    if (deckDeterministics.Where((Deterministics x) => x.count == 0 && x.enumValue != (int)BuildingType.Cannon).ToList().Count == 0)
                    {
                        deckDeterministics.SetCountToAll(0);
                        foreach (DeckType item in list)
                        {
                            deckDeterministics.SetCount((int)item, 1);
                        }
                    }
                    // Candidates are decks still at count 0 and still unlocked and not yet chosen.
                    // An empty candidate set leaves the slot unfilled, so fewer than maxDeckCount
                    // decks can be returned.
                    List<Deterministics> list2 = deckDeterministics.Where((Deterministics x) => x.count == 0 && unlockedDecks.Contains((DeckType)x.enumValue)).ToList();
                    if (list2.Count <= 0)
                    {
                        continue;
                    }
                    // The pick is uniform among the candidates. Marking it with count 1 keeps it
                    // out of later offers until the next reset.
                    int index = Helper.RandomRange(0, list2.Count);
                    DeckType value = (DeckType)list2[index].enumValue;
                    deckDeterministics.AddCount((int)value, 1);
                    list.Add(value);
                    unlockedDecks.Remove(value);
                    if (unlockedDecks.Count <= 0)
                    {
                        break;
                    }
                }
            }
            // Stores a copy as the current offer and returns that stored list.
            currentSelectableDecks = new List<DeckType>(list);
            return currentSelectableDecks;
        }

        /// <summary>
        /// Deals the cards of the deck the player took (Game.AddDeck). The deck's buildings reached
        /// by its deck level are drawn one card at a time, by weight, until the deck budget of the
        /// player's level is spent; a card costs the points of its building value. Newly unlocked
        /// buildings of the deck are dealt first. A building can be dealt again once its count in
        /// buildingDeterministics is back at its pickAfterCards (see OnDeckBuildingPicked). What is
        /// left of the budget, or owed, carries over to the next draw of this deck. The cards join
        /// the selectable buildings; the out values tell the menu whether the deck and which of its
        /// buildings are newly unlocked, and both stop being new here.
        /// </summary>
        [Client]
        public List<BuildingStack> GetRandomDeckBuildings(DeckType deckType, out bool isNewlyUnlockedDeck, out List<BuildingType> newlyUnlockedBuildingsInDeck)
        {
            // Set before the null check, so even an unknown deck marks the choice as made this
            // turn.
            choseDeckOrExtraThisTurn = true;
            List<BuildingStack> drawnBuildings = new List<BuildingStack>();
            isNewlyUnlockedDeck = newlyUnlockedDecks.Contains(deckType);
            newlyUnlockedBuildingsInDeck = new List<BuildingType>();
            Deck deck = Configurations._configs.decks.GetDeckByType(deckType);
            if (deck == null)
            {
                // An unknown deck returns no cards, with isNewlyUnlockedDeck computed and an empty
                // new-building list.
                return drawnBuildings;
            }

            int deckLevel = GetCurrentDeckLevel(deckType);
            // Only buildings whose deckUnlockLevel is at or below the player's level for this deck
            // can be dealt.
            List<DeckBuilding> unlockedBuildings = deck.DeckBuildings.Where(x => x.deckUnlockLevel <= deckLevel).ToList();
            // The carry is added to the level budget. For example, a level budget of 10 with -2
            // carried gives 8.
            int budget = GameHelper.GetDeckBudgetForLevel(GetCurrentLevel()) + deckBudgetDeterministics.GetCount((int)deckType);
            foreach (DeckBuilding unlockedBuilding in unlockedBuildings)
            {
                // A building new to the rotation can be dealt at once.
                buildingDeterministics.TryAddWithCount((int)unlockedBuilding.buildingType, unlockedBuilding.pickAfterCards);
            }

            foreach (DeckBuilding unlockedBuilding in unlockedBuildings)
            {
                // Newly unlocked buildings are dealt without checking the budget. Their cost can
                // push it below zero, and that debt is carried over.
                if (newlyUnlockedBuildings.Contains(unlockedBuilding.buildingType) && !newlyUnlockedBuildingsInDeck.Contains(unlockedBuilding.buildingType))
                {
                    newlyUnlockedBuildingsInDeck.Add(unlockedBuilding.buildingType);
                    budget -= GetDeckBuildingCost(unlockedBuilding.buildingType);
                    drawnBuildings.AddOrRemoveBuilding(unlockedBuilding.buildingType, 1);
                    OnDeckBuildingPicked(unlockedBuilding.buildingType, unlockedBuildings);
                }
            }

            while (budget > 0)
            {
                int leftBudget = budget;
                // A candidate must fit the remaining budget and have its counter at or above its
                // pickAfterCards.
                List<DeckBuilding> candidates = unlockedBuildings.Where(x => GetDeckBuildingCost(x.buildingType) <= leftBudget &&
                    buildingDeterministics.GetCount((int)x.buildingType) >= x.pickAfterCards).ToList();
                if (candidates.Count == 0)
                {
                    break;
                }
                // Weights below 1 count as 1. With weights 3, 0 and 2, the total is 6. A roll of 3
                // is still 0 after the first candidate and reaches -1 at the second, so the second
                // candidate is picked.
                int roll = Helper.RandomRange(0, candidates.Sum(x => Mathf.Max(x.weight, 1)));
                // The last candidate is the fallback when subtracting every weight never takes the
                // roll below zero.
                DeckBuilding picked = candidates[candidates.Count - 1];
                foreach (DeckBuilding candidate in candidates)
                {
                    roll -= Mathf.Max(candidate.weight, 1);
                    if (roll < 0)
                    {
                        picked = candidate;
                        break;
                    }
                }
                // Every cost is at least 1, so each pass lowers the budget and the loop ends.
                budget -= GetDeckBuildingCost(picked.buildingType);
                drawnBuildings.AddOrRemoveBuilding(picked.buildingType, 1);
                OnDeckBuildingPicked(picked.buildingType, unlockedBuildings);
            }

            // Stores what remains: zero, a debt from newly unlocked buildings, or a positive rest
            // too small for any eligible building.
            deckBudgetDeterministics.SetCount((int)deckType, budget);
            // These buildings and the deck stop counting as new, and the deck leaves the
            // guaranteed set, before the cards join the selectable buildings.
            RemoveNewlyUnlockedBuildings(newlyUnlockedBuildingsInDeck);
            RemoveNewlyUnlockedDeck(deckType);
            RemoveGuaranteedDeck(deckType);
            AddBuildings(drawnBuildings);
            return drawnBuildings;
        }

        /// <summary>
        /// Costs the building's value points, with a floor of 1. A building missing from the
        /// configuration costs 1.
        /// </summary>
        private int GetDeckBuildingCost(BuildingType buildingType)
        {
            Building building = Configurations._configs.buildings.GetBuildingByType(buildingType);
            return building != null ? Mathf.Max(1, Configurations._configs.buildings.GetPointsByBuildingValue(building.BuildingValue)) : 1;
        }

        /// <summary>
        /// The picked building's counter drops by its pickAfterCards, floored at 0, while every
        /// other unlocked building of the deck gains 1. For example, with pickAfterCards 2 and
        /// counter 2, the counter goes to 0, and two other picks bring it back to 2. A
        /// pickAfterCards of 0 keeps the building always eligible.
        /// </summary>
        [Client]
        private void OnDeckBuildingPicked(BuildingType deckBuilding, List<DeckBuilding> unlockedBuildings)
        {
            foreach (DeckBuilding unlockedBuilding in unlockedBuildings)
            {
                if (unlockedBuilding.buildingType == deckBuilding)
                {
                    int value = Mathf.Max(0, buildingDeterministics.GetCount((int)unlockedBuilding.buildingType) - unlockedBuilding.pickAfterCards);
                    buildingDeterministics.SetCount((int)unlockedBuilding.buildingType, value);
                }
                else
                {
                    buildingDeterministics.AddCount((int)unlockedBuilding.buildingType, 1);
                }
            }
        }
    }
}
