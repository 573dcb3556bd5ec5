using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelviNia.Map;

namespace SelviNia.Configs
{
    // A building a deck deals: unlocked once the deck level (its accumulated deck points)
    // reaches deckUnlockLevel.
    [Serializable]
    public class DeckBuilding
    {
        public BuildingType buildingType;
        public int deckUnlockLevel;
        public int weight = 1;
        // After being picked, the building waits this many cards before it can be dealt again.
        public int pickAfterCards;
    }

    [Serializable]
    public class DeckLevel
    {
        public DeckType deckType;
        // The deck points the player has gathered in this deck.
        public int level;

        public DeckLevel()
        {
        }

        public DeckLevel(DeckType deckType, int level)
        {
            this.deckType = deckType;
            this.level = level;
        }
    }

    // When a map offers a deck: always, or by keep level in [keepUnlockLevel, keepLockedAgainLevel).
    [Serializable]
    public struct DeckUnlockData
    {
        public DeckType deckType;
        public bool unlockByKeep;
        public int keepUnlockLevel;
        public int keepLockedAgainLevel;
    }

    [Serializable]
    public class Deck
    {
        public DeckType DeckType;
        public string DeckName;
        public string DeckLoca;
        public string DeckDescriptionLoca;
        public string TooltipLoca;
        public Sprite Image;
        public Sprite ImageDisabled;
        public Color Color = Color.white;
        public Color TintColor = Color.white;
        public bool RandomSelectable = true;
        public int StartDeckLevel;
        public List<HexCellBiome> DeckBiomeSynergies = new List<HexCellBiome>();
        public List<HexCellFeature> DeckFeaturesSynergies = new List<HexCellFeature>();
        public List<DeckBuilding> DeckBuildings = new List<DeckBuilding>();

        // The distinct unlock levels of the deck, ascending.
        private List<int> GetUnlockLevels()
        {
            return DeckBuildings.Select(x => x.deckUnlockLevel).Distinct().OrderBy(x => x).ToList();
        }

        private bool IsMainBuilding(DeckBuilding deckBuilding)
        {
            Building building = Configurations._configs.buildings.GetBuildingByType(deckBuilding.buildingType);
            return building != null && building.MainBuildingInDeck == DeckType;
        }

        // The deck level at which this deck deals the building; int.MaxValue if it never does.
        public int GetDeckUnlockLevelOfBuilding(BuildingType type)
        {
            foreach (DeckBuilding deckBuilding in DeckBuildings)
                if (deckBuilding.buildingType == type)
                    return deckBuilding.deckUnlockLevel;
            return int.MaxValue;
        }

        // The next unlock level above the given deck level; -1 at the highest level.
        public int GetNextDeckUnlockLevel(int level)
        {
            foreach (int unlockLevel in GetUnlockLevels())
                if (unlockLevel > level)
                    return unlockLevel;
            return -1;
        }

        // The highest unlock level reached at the given deck level; 0 if none.
        public int GetPreviousDeckUnlockLevel(int level)
        {
            int previous = 0;
            foreach (int unlockLevel in GetUnlockLevels())
                if (unlockLevel <= level)
                    previous = unlockLevel;
            return previous;
        }

        // Index of the highest unlock level reached (0 = the first one).
        public int GetCurrentLevelIndex(int level)
        {
            return Mathf.Max(0, GetUnlockLevels().Count(x => x <= level) - 1);
        }

        public List<DeckBuilding> GetUnlockedMainDeckWeightedBuildings(int level)
        {
            return DeckBuildings.Where(x => x.deckUnlockLevel <= level && IsMainBuilding(x)).ToList();
        }

        public List<Building> GetMainDeckBuildings()
        {
            return DeckBuildings.Where(IsMainBuilding)
                .Select(x => Configurations._configs.buildings.GetBuildingByType(x.buildingType)).ToList();
        }

        public List<BuildingType> GetMainDeckBuildingTypes()
        {
            return DeckBuildings.Where(IsMainBuilding).Select(x => x.buildingType).ToList();
        }
    }

    [Serializable]
    public class Decks
    {
        public List<Deck> decks = new List<Deck>();
        public Sprite DefaultImage;
        public DeckType StartDeck = DeckType.Basic;
        public int DeckSelectionCount = 2;
        // When set, the number of decks to choose from comes from the keep upgrade step.
        public bool DetermineDeckSelectionCountByKeepUpgrade;

        public Deck GetDeckByType(DeckType type)
        {
            for (int i = 0; i < decks.Count; i++)
                if (decks[i].DeckType == type)
                    return decks[i];
            return null;
        }

        public List<Deck> GetAllDecks()
        {
            return new List<Deck>(decks);
        }

        public List<Deck> GetAllDecksExceptKeep()
        {
            return decks.Where(x => x.DeckType != DeckType.Keep).ToList();
        }
    }
}
