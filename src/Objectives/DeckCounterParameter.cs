/*
 * Configures a deck-based objective counter and computes its current value from the local player's
 * game stats. Normal options read deck data: GetNormalCardCount returns 1 or 0 for the unlocked
 * and all-placed checks, or points or draw counts from drawnDecks. Special options read built
 * extra cards through GetSpecialCardCount. Every computation needs Game.currentGame and its
 * localPlayer to exist.
 */
using UnityEngine;
using SelviNia.Configs;
using MyBox;
using SelviNia.Gameplay;
using System.Collections.Generic;

namespace SelviNia.Objectives
{
    [System.Serializable]
    public class DeckCounterParameter : CounterParameter
    {
        public enum DeckCounterType { Normal, Special }
        public enum DeckCount { DrawnDecks, OverallPoints, AllFromDeckPlaced, Unlocked }

        [SerializeField] private DeckCounterType option;
        /// <summary>
        /// The inspector shows deckType and deckCount only for Normal, and extraCardType only for
        /// Special.
        /// </summary>
        [SerializeField, ConditionalField(nameof(option), false, DeckCounterType.Normal)] private DeckType deckType;
        [SerializeField, ConditionalField(nameof(option), false, DeckCounterType.Normal)] private DeckCount deckCount;

        [SerializeField, ConditionalField(nameof(option), false, DeckCounterType.Special)] private ExtraCardType extraCardType;

        public DeckCounterType GetOption => option;
        public DeckType GetDeckType => deckType;
        public ExtraCardType GetExtraCardType => extraCardType;
        public bool UseOverallPoints => deckCount == DeckCount.OverallPoints;
        public bool UseDrawnDecks => deckCount == DeckCount.DrawnDecks;
        public bool UseAllFromDeckPlaced => deckCount == DeckCount.AllFromDeckPlaced;

        public bool UnlockedDeck => deckCount == DeckCount.Unlocked;

        public int GetSpecialCardCount()
        {
            GameStats playerStats = Gameplay.Game.currentGame.localPlayer.GetGameStats();

            int countToReturn = 0;

            for (int i = 0; i < playerStats.builtExtras.Count; i++)
            {
                // Any sums the counts of every built extra entry; counts of 2 and 3 give 5.
                if (GetExtraCardType == ExtraCardType.Any)
                {
                    countToReturn += playerStats.builtExtras[i].count;
                }
                else if (playerStats.builtExtras[i].extraType == GetExtraCardType)
                {
                    // A specific type returns the count of the first entry with that type, or 0 if
                    // no entry matches.
                    return playerStats.builtExtras[i].count;
                }
            }

            return countToReturn;
        }

        public int GetNormalCardCount()
        {
            // The unlocked and all-placed checks take precedence; any other deckCount goes to
            // GetDeckPoints.
            if (UnlockedDeck)
                return NewlyUnlockedDeck();

            if (UseAllFromDeckPlaced)
                return AllFromDeckPlaced();

            return GetDeckPoints();
        }

        private int NewlyUnlockedDeck()
        {
            List<DeckType> newlyUnlocked = Gameplay.Game.currentGame.localPlayer.GetNewlyUnlockedDecks();

            for (int i = 0; i < newlyUnlocked.Count; i++)
            {
                // Returns 1 as soon as the configured deck appears among the decks
                // GetNewlyUnlockedDecks reports, and 0 otherwise.
                if (newlyUnlocked[i] == deckType) 
                    return 1;
            }

            return 0;
        }

        private int AllFromDeckPlaced()
        {
            GameStats playerStats = Game.currentGame.localPlayer.GetGameStats();

            int numberOfFoundBuildings = 0;

            Deck deckConfig = Configurations._configs.decks.GetDeckByType(GetDeckType);

            // Counts pairs of built building and deck building that share a type and have a
            // positive built count. A deck of 3 buildings with only 2 of them built gives 2, so 0
            // is returned.
            for (int i = 0; i < playerStats.builtBuildings.Count; i++)
            {
                for (int e = 0; e < deckConfig.DeckBuildings.Count; e++)
                {
                    if (playerStats.builtBuildings[i].buildingType == deckConfig.DeckBuildings[e].buildingType && playerStats.builtBuildings[i].count > 0)
                    {
                        numberOfFoundBuildings++;
                    }
                }
            }

            if (numberOfFoundBuildings != deckConfig.DeckBuildings.Count)
                return 0;

            return 1;
        }

        private int GetDeckPoints()
        {
            GameStats playerStats = Game.currentGame.localPlayer.GetGameStats();

            for (int i = 0; i < playerStats.drawnDecks.Count; i++)
            {
                if (playerStats.drawnDecks[i].deckType == GetDeckType)
                {
                    // The first drawnDecks entry for the deck decides the result: OverallPoints
                    // returns its points and DrawnDecks its draw count. Any other deckCount keeps
                    // searching and ends at 0.
                    if (UseOverallPoints)
                    {
                        return playerStats.drawnDecks[i].overallPoints;
                    }

                    if (UseDrawnDecks)
                    {
                        return playerStats.drawnDecks[i].count;
                    }
                }
            }

            return 0;
        }
    }
}
