/*
 * Builds the local player's per-turn offer of extra card stacks, applies the chosen stack, and
 * keeps the player's selectable buildings, selectable extra cards and game statistics up to date.
 * GetRandomSelectableExtraCardsByBudget first picks categories and then one extra type per
 * category, using the pick counts kept in extraCategoryDeterministics and extraDeterministics, and
 * sizes each stack with GetExtrasByBudget. OnExtraStackSelected spends the budget and stores what
 * is left in extraBudgetDeterministics, which the next offer adds to the level's base budget. The
 * merge methods add signed counts to stacks of the same type and drop stacks that reach zero. The
 * built-object accessors read GameData.loadedData and filter it by GetPlayerId, while the Add
 * methods forward to the player's On... handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using SelviNia.Configs;
using SelviNia.Gameplay;
using UnityEngine;
using UnityEngine.Serialization;

namespace SelviNia.Networking
{
    public partial class NetworkPlayer : NetworkBehaviour
    {
        /// <summary>
        /// Returns up to maxExtraCount stacks, each from a different category, and also stores them
        /// as currentSelectableExtraCardStacks. The budget is the level's deck budget plus the
        /// carried remainder: a base of 10 with a remainder of 2 gives 12, so only extras with
        /// ExtraValue 12 or less are offered. In both deterministics collections a count of 0 means
        /// the entry has not been offered since the last reset. Picking an entry raises its count,
        /// so repeated calls cycle through the options before any repeats.
        /// </summary>
        [Client]
        public List<CardStack> GetRandomSelectableExtraCardsByBudget(int maxExtraCount = 1)
        {
            float baseValue = GameHelper.GetDeckBudgetForLevel(GetCurrentLevel());
            int deviationAmount = extraBudgetDeterministics;
            int extraBudget = (int)baseValue + deviationAmount;
            List<CardStack> extras = new List<CardStack>();
            // With maxExtraCount of 0 or less nothing is drawn, and an empty list replaces the
            // current offer.
            if(maxExtraCount > 0)
            {
                List<ExtraCardCategory> categories = new List<ExtraCardCategory>();

                List<ExtraCardCategory> unlockedCategories = GetUnlockedExtraCategoriesTypesByKeepLevel(Game.currentGame.currentMapInfo, currentKeepLevel, true);
                List<Deterministics> notPickedCategDeterministics = extraCategoryDeterministics.Where(deterministics => deterministics.count == 0).ToList();
                
                List<ExtraCardType> extraTypes = new List<ExtraCardType>();
                List<ExtraCardType> unlockedExtras = GetUnlockedExtraTypesByKeepLevel(Game.currentGame.currentMapInfo, currentKeepLevel, true);
                
                
                // When every tracked category has already been offered, all counts are cleared so
                // the cycle starts over.
                if (notPickedCategDeterministics.Count == 0)
                {
                    extraCategoryDeterministics.SetCountToAll(0);
                }
                
                foreach (ExtraCardCategory category in unlockedCategories)
                {
                    // Registers each unlocked category with a count of 0 so that the candidate
                    // passes below can consider it.
                    extraCategoryDeterministics.TryAddWithCount((int)category, 0);
                }

                foreach (ExtraCardType unlockedExtra in unlockedExtras)
                {
                    // Registers each unlocked extra type with a count of 0 for the per-category
                    // draw further down.
                    extraDeterministics.TryAddWithCount((int)unlockedExtra, 0);
                }
                
                
                // The loop ends after maxExtraCount draws or once every unlocked category has been
                // chosen, because each chosen category is removed from unlockedCategories.
                if (categories.Count < maxExtraCount && unlockedCategories.Count > 0)
                {
                    // Generate categories list, so in each category only one extra is present
                    for (int j = 0; j < maxExtraCount && unlockedCategories.Count > 0; j++)
                    {
                        // First pass: categories not yet offered that hold at least one unlocked
                        // extra within budget.
                        notPickedCategDeterministics = new List<Deterministics>();
                        for (int i = 0; i < extraCategoryDeterministics.Count; i++)
                        {
                            if (extraCategoryDeterministics[i].count == 0)
                            {
                                bool extraInBudgetPresent = false;
                                // A category qualifies only if at least one of its extras is
                                // unlocked and affordable, so the offer never holds a category
                                // with nothing to show.
                                List<ExtraCard> extrasFromCategory = Configurations._configs.extraCards.GetExtrasByCategory((ExtraCardCategory)extraCategoryDeterministics[i].enumValue);
                                for (int k = 0; k < extrasFromCategory.Count; k++)
                                {
                                    if(extrasFromCategory[k].ExtraValue <= extraBudget && extrasFromCategory[k].isUnlocked(true))
                                    {
                                        extraInBudgetPresent = true;
                                        break;
                                    }
                                }
                                if (extraInBudgetPresent)
                                {
                                    notPickedCategDeterministics.Add(extraCategoryDeterministics[i]);
                                }
                            }
                        }
                        
                        // When no affordable category is left unoffered, all counts are cleared.
                        // The categories already chosen in this call are then marked as offered
                        // again, so the redraw cannot pick the same category twice in one offer.
                        if (notPickedCategDeterministics.Count == 0)
                        {
                            extraCategoryDeterministics.SetCountToAll(0);
                            foreach (ExtraCardCategory category in categories)
                            {
                                extraCategoryDeterministics.SetCount((int)category, 1);
                            }
                        }
                        
                        // Second pass repeats the same filter after any reset; only this list is
                        // drawn from.
                        notPickedCategDeterministics = new List<Deterministics>();
                        
                        for (int i = 0; i < extraCategoryDeterministics.Count; i++)
                        {
                            if (extraCategoryDeterministics[i].count == 0)
                            {
                                bool availableExtraPresent = false;
                                List<ExtraCard> extrasFromCategory = Configurations._configs.extraCards.GetExtrasByCategory((ExtraCardCategory)extraCategoryDeterministics[i].enumValue);
                                for (int k = 0; k < extrasFromCategory.Count; k++)
                                {
                                    if(extrasFromCategory[k].ExtraValue <= extraBudget && extrasFromCategory[k].isUnlocked(true))
                                    {
                                        availableExtraPresent = true;
                                        break;
                                    }
                                }
                                if (availableExtraPresent)
                                {
                                    notPickedCategDeterministics.Add(extraCategoryDeterministics[i]);
                                }
                            }
                        }
                        
                        // If no category qualifies even after the reset, this draw adds nothing,
                        // and the offer ends up with fewer stacks than maxExtraCount.
                        if (notPickedCategDeterministics.Count > 0)
                        {
                            int randomIndex = Utilities.Helper.RandomRange(0, notPickedCategDeterministics.Count);
                            ExtraCardCategory randomCategory = (ExtraCardCategory)notPickedCategDeterministics[randomIndex].enumValue;
                            unlockedCategories.Remove(randomCategory);
                            categories.Add(randomCategory);
                            // Raising the count also marks the category as offered for later
                            // calls, not just for this one.
                            extraCategoryDeterministics.AddCount((int)randomCategory, 1);
                        }
                    }
                }
                    
                // Generate extraTypes, so in each category only one extra is present
                for (int i = 0; i < categories.Count; i++)
                {
                    // For the current chosen category, collects the extras of that category that
                    // are affordable, unlocked and not yet offered.
                    List<Deterministics> notPickedExtrasDeterministics = new List<Deterministics>();
                    for (int j = 0; j < extraDeterministics.Count; j++)
                    {
                        ExtraCard extra = Configurations._configs.extraCards.GetExtraByType((ExtraCardType)extraDeterministics[j].enumValue);
                        // Tracked types that have no config entry are skipped.
                        if(extra != null)
                        {
                            if (extra.ExtraCategory == categories[i] && extra.ExtraValue <= extraBudget && extraDeterministics[j].count == 0 && extra.isUnlocked(true))
                            {
                                notPickedExtrasDeterministics.Add(extraDeterministics[j]);
                            }
                        }
                    }

                    // When every affordable extra in this category has been offered, only this
                    // category's counts are cleared, which leaves the cycles of other categories
                    // intact. Extras already chosen in this call are then set back to 1.
                    if (notPickedExtrasDeterministics.Count == 0)
                    {
                        for (int j = 0; j < extraDeterministics.Count; j++)
                        {
                            ExtraCard extra = Configurations._configs.extraCards.GetExtraByType((ExtraCardType)extraDeterministics[j].enumValue);
                            if(extra != null)
                            {
                                if (extra.ExtraCategory == categories[i])
                                {
                                    extraDeterministics.SetCount(extraDeterministics[j].enumValue, 0);
                                }
                            }
                        }
                        for (int j = 0; j < extraTypes.Count; j++)
                        {
                            extraDeterministics.SetCount((int)extraTypes[j], 1);
                        }
                    }
                    
                    notPickedExtrasDeterministics = new List<Deterministics>();

                    for (int j = 0; j < extraDeterministics.Count; j++)
                    {
                        ExtraCard extra = Configurations._configs.extraCards.GetExtraByType((ExtraCardType)extraDeterministics[j].enumValue);
                        if(extra != null)
                        {
                            if (extra.ExtraCategory == categories[i] && extra.ExtraValue <= extraBudget && extraDeterministics[j].count == 0 && extra.isUnlocked(true))
                            {
                                notPickedExtrasDeterministics.Add(extraDeterministics[j]);
                            }
                        }
                    }

                    // When no extra qualifies even after the reset, this category gets no stack.
                    if (notPickedExtrasDeterministics.Count > 0)
                    {
                        int randomIndex = Utilities.Helper.RandomRange(0, notPickedExtrasDeterministics.Count);
                        ExtraCardType randomExtra = (ExtraCardType)notPickedExtrasDeterministics[randomIndex].enumValue;
                        // The drawn type's count goes up by 1, which keeps it out of later draws
                        // until its category is reset or reduced.
                        extraDeterministics.AddCount((int)randomExtra, 1);
                        extraTypes.Add(randomExtra);
                        unlockedExtras.Remove(randomExtra);
                        // Set count of all extras with pickAfterCards to make the extras only be drawn after count of cards
                        List<ExtraCard> extrasOfCategory = Configurations._configs.extraCards.GetExtrasByCategory(categories[i]);
                        for (int k = 0; k < extrasOfCategory.Count; k++)
                        {
                            if(extrasOfCategory[k].CardType != randomExtra)
                            {
                                // Lowers every other extra in the category by its PickAfterCards,
                                // floored at 0. For example, an extra with count 2 and
                                // PickAfterCards 1 drops to 1, so it needs one more pick from this
                                // category before it reaches 0 and becomes eligible again. A
                                // PickAfterCards of 0 leaves the count unchanged.
                                int newCount = Mathf.Max(0,extraDeterministics.GetCount((int)extrasOfCategory[k].CardType) - extrasOfCategory[k].PickAfterCards);
                                extraDeterministics.SetCount((int)extrasOfCategory[k].CardType, newCount);
                            }
                        }
                    }
                }
                
                // Loop through all extra types and calculate the CardStack
                for (int i = 0; i < extraTypes.Count; i++)
                {
                    // Each stack is sized against the whole budget, not against a share of it.
                    CardStack cardStack = GetExtrasByBudget(extraTypes[i]);
                    extras.Add(cardStack);
                }
            }
            
            // The offer is stored even when it is empty, and it replaces the previous one.
            currentSelectableExtraCardStacks = extras;
            return extras;
        }

        /// <summary>
        /// The stack size is the whole number of copies the budget buys: a budget of 12 and an
        /// ExtraValue of 5 give 2 copies. Offered extras have an ExtraValue within the budget, so a
        /// positive value always yields at least one copy.
        /// </summary>
        [Client]
        public CardStack GetExtrasByBudget(ExtraCardType extraType)
        {
            ExtraCard extraCard = Configurations._configs.extraCards.GetExtraByType(extraType);
            
            int extraValue = extraCard.ExtraValue;
            int baseValue = GameHelper.GetDeckBudgetForLevel(GetCurrentLevel());
            int deviationAmount = extraBudgetDeterministics;
            
            int extraBudget = baseValue + deviationAmount;
            int extraCount = extraBudget / extraValue;
            return new CardStack(extraType, extraCount);
        }
        
        /// <summary>
        /// Applies the player's pick. It marks the turn's choice as made and replaces the carried
        /// remainder with the unspent budget, which the next offer adds to the level's base budget.
        /// For a stack from GetExtrasByBudget the remainder is the division remainder: a budget of
        /// 12, a value of 5 and a count of 2 leave 2.
        /// </summary>
        [Client]
        public void OnExtraStackSelected(CardStack cardStack)
        {
            choseDeckOrExtraThisTurn = true;

            ExtraCard extraCard = Configurations._configs.extraCards.GetExtraByType(cardStack.cardType);
            
            int extraValue = extraCard.ExtraValue;
            int baseValue = GameHelper.GetDeckBudgetForLevel(GetCurrentLevel());
            int deviationAmount = extraBudgetDeterministics;
            int extraBudget = baseValue + deviationAmount;
            // The old remainder is already part of extraBudget, so the result replaces it rather
            // than adding to it.
            int extraBudgetLeft = extraBudget - cardStack.count * extraValue;
                
            extraBudgetDeterministics = extraBudgetLeft;
            
            // Extras in the two pedestal categories are granted as selectable buildings of the
            // extra's BuildingType. The early return keeps them from also being added as extra
            // cards.
            if (extraCard.ExtraCategory == ExtraCardCategory.PasturesPedestal ||
                extraCard.ExtraCategory == ExtraCardCategory.PasturesPedestalMoss)
            {
                AddBuildings(new BuildingStack(extraCard.BuildingType, cardStack.count));
                return;
            }

            AddExtraCards(cardStack);
        }
        
        [Client]
        public void ResetCurrentSelectableDecks()
        {
            // Empties the deck offer by assigning a new list.
            currentSelectableDecks = new List<DeckType>();
        }
        
        [Client]
        public void ResetCurrentSelectableExtras()
        {
            // Empties the extra offer by assigning a new list.
            currentSelectableExtraCardStacks = new List<CardStack>();
        }

        public bool HasSelectableDecks()
        {
            if (currentSelectableDecks.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Merges signed counts into the selectable buildings by type. A matching stack gets the
        /// sum, floored at 0, and is removed when it reaches 0: a stack of 2 plus -3 becomes 0 and
        /// is dropped. A type not yet present is appended only when its count is positive, so a
        /// zero or negative input for it is ignored. The result is written back through
        /// SetCurrentSelectableBuildings.
        /// </summary>
        [Client]
        public void AddBuildings(List<BuildingStack> buildings)
        {
            List<BuildingStack> currentBuildings = GetCurrentSelectableBuildings();
            List<BuildingStack> newBuildings = new List<BuildingStack>();
            foreach (BuildingStack building in buildings)
            {
                bool buildingFound = false;
                int indexToRemove = -1;
                for (int i = 0; i < currentBuildings.Count; i++)
                {
                    if (building.buildingType == currentBuildings[i].buildingType)
                    {
                        int addedBudget = Mathf.Max(0, currentBuildings[i].count + building.count);
                        currentBuildings[i] = new BuildingStack(building.buildingType, addedBudget);
                        buildingFound = true;
                        if (addedBudget == 0)
                        {
                            indexToRemove = i;
                        }
                    }
                }

                if (!buildingFound && building.count > 0)
                {
                    newBuildings.Add(building);
                }
                else if (indexToRemove > -1)
                {
                    // Only a matched type can reach this point with an index set, because
                    // indexToRemove is assigned only inside a match.
                    currentBuildings.RemoveAt(indexToRemove);
                }
            }

            currentBuildings.AddRange(newBuildings);

            SetCurrentSelectableBuildings(currentBuildings);
        }
        
        /// <summary>
        /// Does the same merge for a single stack, and appends a new type directly.
        /// </summary>
        [Client]
        public void AddBuildings(BuildingStack building)
        {
            List<BuildingStack> currentBuildings = GetCurrentSelectableBuildings();
            
            bool buildingFound = false;
            int indexToRemove = -1;
            for (int i = 0; i < currentBuildings.Count; i++)
            {
                if (building.buildingType == currentBuildings[i].buildingType)
                {
                    int addedBudget = Mathf.Max(0, currentBuildings[i].count + building.count);
                    currentBuildings[i] = new BuildingStack(building.buildingType, addedBudget);
                    buildingFound = true;
                    if (addedBudget == 0)
                    {
                        indexToRemove = i;
                    }
                }
            }

            if (!buildingFound && building.count > 0)
            {
                currentBuildings.Add(building);
            }
            else if (indexToRemove > -1)
            {
                currentBuildings.RemoveAt(indexToRemove);
            }

            SetCurrentSelectableBuildings(currentBuildings);
        }

        /// <summary>
        /// Does the same merge as the building version, applied to the selectable extra cards and
        /// written back through SetCurrentSelectableExtraCards.
        /// </summary>
        [Client]
        public void AddExtraCards(List<CardStack> extraCards)
        {
            List<CardStack> currentExtraCards = GetCurrentSelectableExtraCards();
            List<CardStack> newExtraCards = new List<CardStack>();
            foreach (CardStack extraCard in extraCards)
            {
                bool extraFound = false;
                int indexToRemove = -1;
                for (int i = 0; i < currentExtraCards.Count; i++)
                {
                    if (extraCard.cardType == currentExtraCards[i].cardType)
                    {
                        int addedBudget = Mathf.Max(0, currentExtraCards[i].count + extraCard.count);
                        currentExtraCards[i] = new CardStack(extraCard.cardType, addedBudget);
                        extraFound = true;
                        if (addedBudget == 0)
                        {
                            indexToRemove = i;
                        }
                    }
                }

                if (!extraFound && extraCard.count > 0)
                {
                    newExtraCards.Add(extraCard);
                }
                else if (indexToRemove > -1)
                {
                    currentExtraCards.RemoveAt(indexToRemove);
                }
            }

            currentExtraCards.AddRange(newExtraCards);

            SetCurrentSelectableExtraCards(currentExtraCards);
        }

        /// <summary>
        /// Merges a single stack. A positive count adds copies, and a negative count removes copies
        /// down to 0, dropping the stack when it reaches 0. OnExtraStackSelected uses this
        /// overload.
        /// </summary>
        [Client]
        public void AddExtraCards(CardStack extraCards)
        {
            List<CardStack> currentExtraCards = GetCurrentSelectableExtraCards();
            
            bool extraFound = false;
            int indexToRemove = -1;
            for (int i = 0; i < currentExtraCards.Count; i++)
            {
                if (extraCards.cardType == currentExtraCards[i].cardType)
                {
                    int addedBudget = Mathf.Max(0, currentExtraCards[i].count + extraCards.count);
                    currentExtraCards[i] = new CardStack(extraCards.cardType, addedBudget);
                    extraFound = true;
                    if (addedBudget == 0)
                    {
                        indexToRemove = i;
                    }
                }
            }

            if (!extraFound && extraCards.count > 0)
            {
                currentExtraCards.Add(extraCards);
            }
            else if (indexToRemove > -1)
            {
                currentExtraCards.RemoveAt(indexToRemove);
            }

            SetCurrentSelectableExtraCards(currentExtraCards);
        }

        /// <summary>
        /// Returns the loaded data's own list, which holds the buildings of every player, so any
        /// change made through it changes the loaded game data.
        /// </summary>
        [Client]
        public List<BuiltBuilding> GetBuiltBuildings()
        {
            return GameData.loadedData.builtBuildings;
        }
        
        /// <summary>
        /// Builds a new list of the entries whose playerId equals this player's id, and leaves the
        /// shared list unchanged.
        /// </summary>
        [Client]
        public List<BuiltBuilding> GetOwnBuiltBuildings()
        {
            List<BuiltBuilding> builtBuildings = new List<BuiltBuilding>();
            for (int i = 0; i < GameData.loadedData.builtBuildings.Count; i++)
            {
                if (GameData.loadedData.builtBuildings[i].playerId == GetPlayerId())
                {
                    builtBuildings.Add(GameData.loadedData.builtBuildings[i]);
                }
            }

            return builtBuildings;
        }
        
        /// <summary>
        /// Records stats unless addToStats is false, then hands the building to
        /// OnPlayerBuiltMergedBuilding.
        /// </summary>
        [Client]
        public void AddBuiltMergedBuilding(BuiltMergedBuilding builtMergedBuilding, bool addToStats = true)
        {
            if(addToStats)
                AddGameStats(builtMergedBuilding.buildingType);
            OnPlayerBuiltMergedBuilding(builtMergedBuilding);
        }
        
        [Client]
        public List<BuiltMergedBuilding> GetBuiltMergedBuildings()
        {
            // Returns the shared loaded list, not a copy.
            return GameData.loadedData.builtMergedBuildings;
        }
        
        /// <summary>
        /// Builds a new list filtered to this player's merged buildings.
        /// </summary>
        [Client]
        public List<BuiltMergedBuilding> GetOwnBuiltMergedBuildings()
        {
            List<BuiltMergedBuilding> builtMergedBuildings = new List<BuiltMergedBuilding>();
            for (int i = 0; i < GameData.loadedData.builtMergedBuildings.Count; i++)
            {
                if (GameData.loadedData.builtMergedBuildings[i].playerId == GetPlayerId())
                {
                    builtMergedBuildings.Add(GameData.loadedData.builtMergedBuildings[i]);
                }
            }

            return builtMergedBuildings;
        }
        
        
        /// <summary>
        /// By default, takes one copy of the extra out of the selectable extra cards and counts it
        /// in the stats before OnPlayerBuiltExtra handles it. Each of these two steps can be turned
        /// off with its flag.
        /// </summary>
        [Client]
        public void AddBuiltExtra(BuiltExtra builtExtra, bool reduceCurrentSelectableCount = true, bool addToStats = true)
        {
            if(reduceCurrentSelectableCount)
                ReduceCurrentSelectableExtraCard(builtExtra.extraType, 1);
            if(addToStats)
                AddGameStats(builtExtra.extraType);
            OnPlayerBuiltExtra(builtExtra);
        }
        
        [Client]
        public List<BuiltExtra> GetBuiltExtras()
        {
            // Returns the shared loaded list, not a copy.
            return GameData.loadedData.builtExtras;
        }
        
        /// <summary>
        /// Builds a new list filtered to this player's built extras.
        /// </summary>
        [Client]
        public List<BuiltExtra> GetOwnBuiltExtras()
        {
            List<BuiltExtra> builtExtras = new List<BuiltExtra>();
            for (int i = 0; i < GameData.loadedData.builtExtras.Count; i++)
            {
                if (GameData.loadedData.builtExtras[i].playerId == GetPlayerId())
                {
                    builtExtras.Add(GameData.loadedData.builtExtras[i]);
                }
            }
            return builtExtras;
        }
        
        /// <summary>
        /// Forwards to OnPlayerPlacedMarker without changing the stats or the selectable counts.
        /// </summary>
        [Client]
        public void AddPlacedMarker(PlacedMapMarker placedMarker)
        {
            OnPlayerPlacedMarker(placedMarker);
        }
        
        [Client]
        public List<PlacedMapMarker> GetPlacedMarkers()
        {
            // Returns the shared loaded list, not a copy.
            return GameData.loadedData.placedMarkers;
        }
        
        /// <summary>
        /// Builds a new list filtered to this player's markers.
        /// </summary>
        [Client]
        public List<PlacedMapMarker> GetOwnPlacedMarkers()
        {
            List<PlacedMapMarker> placedMarkers = new List<PlacedMapMarker>();
            for (int i = 0; i < GameData.loadedData.placedMarkers.Count; i++)
            {
                if (GameData.loadedData.placedMarkers[i].playerId == GetPlayerId())
                {
                    placedMarkers.Add(GameData.loadedData.placedMarkers[i]);
                }
            }

            return placedMarkers;
        }
        
        [Client]
        public void AddPing(HexCoordinates coordinates)
        {
            // Forwards the pinged cell to OnPlayerPinged.
            OnPlayerPinged(coordinates);
        }
        
        [Client]
        public GameStats GetGameStats()
        {
            // Returns the gameStats field itself.
            return gameStats;
        }

        /// <summary>
        /// Records one built building scoring points in four places: its per-type entry, the
        /// quality tally (skipped for flags), the overall best score, and the points total of its
        /// main deck.
        /// </summary>
        [Client]
        public void AddGameStats(BuildingType buildingType, int points)
        {
            Building building = Configurations._configs.buildings.GetBuildingByType(buildingType);
            int index = gameStats.builtBuildings.FindIndex(buildingStats => buildingStats.buildingType == buildingType);
            if (index > -1)
            {
                BuildingCount buildingCount = gameStats.builtBuildings[index];
                buildingCount.count++;
                buildingCount.overallPoints += points;
                // A tie counts as a new best. With highestPoints 5 and points 5, prevHighestPoints
                // becomes 5 and highestPoints stays 5; with points 7 they become 5 and 7.
                if (points >= buildingCount.highestPoints)
                {
                    buildingCount.prevHighestPoints = buildingCount.highestPoints;
                    buildingCount.highestPoints = points;
                }
                // Stores the changed entry back at the same index so the list holds the new
                // values.
                gameStats.builtBuildings[index] = buildingCount;
            }
            else
            {
                // The first building of a type starts at count 1, with its points as both the
                // highest and the overall total; prevHighestPoints keeps its default.
                gameStats.builtBuildings.Add(new BuildingCount(){buildingType = buildingType, count = 1, highestPoints = points, overallPoints = points});
            }

            // Flags are left out of the quality tally, but their points still count toward the
            // type entry, the overall best and the deck total.
            if (buildingType != BuildingType.Flag)
            {
                int maxPossiblePoints = building.QualityPoints;
                // The quality grade comes from the points measured against the building's
                // QualityPoints, and each grade keeps one tally entry that is counted up.
                PointsQuality quality = Configurations._configs.buildings.GetPointsQuality(points, maxPossiblePoints);
                int qualityIndex = gameStats.buildingQualities.FindIndex(qualityStats => qualityStats.quality == quality);

                if (qualityIndex > -1)
                {
                    BuildingQuality buildingQuality = gameStats.buildingQualities[qualityIndex];
                    buildingQuality.count++;
                    gameStats.buildingQualities[qualityIndex] = buildingQuality;
                }
                else
                {
                    gameStats.buildingQualities.Add(new BuildingQuality(){quality = quality, count = 1});
                }
            }

            // The comparison is strictly greater, so an equal score leaves the best unchanged.
            if (points > gameStats.highestBuildingPoints)
            {
                gameStats.highestBuildingPoints = points;
            }

            // The deck named by MainBuildingInDeck gets an entry on first use. Only its
            // overallPoints is changed here.
            int deckIndex = gameStats.drawnDecks.FindIndex(deckStats => deckStats.deckType == building.MainBuildingInDeck);
            if (deckIndex == -1)
            {
                DeckCount deckCount = new DeckCount()
                {
                    deckType = building.MainBuildingInDeck,
                }; 
                gameStats.drawnDecks.Add(deckCount);
                deckIndex = gameStats.drawnDecks.Count - 1;
            }

            DeckCount deck = gameStats.drawnDecks[deckIndex];
            deck.overallPoints += points;
            gameStats.drawnDecks[deckIndex] = deck;
        }
    }
}
