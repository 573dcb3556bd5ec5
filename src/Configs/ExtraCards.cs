/*
 * Describes the extra cards and the building and extra card stacks a player holds. Each
 * BuildingStack or CardStack pairs a type with a count. The extension methods keep at most one
 * stack per type, as long as the list is edited only through them, and remove a stack once it runs
 * out. Endless stacks ignore additions and removals, though SetBuilding and SetExtra still
 * overwrite or remove them. ExtraCards is the catalogue of card configs and meta slots; it is
 * searched linearly and the first match wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelviNia.Map;

namespace SelviNia.Configs
{
    [Serializable]
    public class BuildingStack
    {
        public BuildingType buildingType;
        public int count;
        // An endless stack (sandbox): count stays 1 and taking a card does not use it up.
        public bool infinite;

        public BuildingStack()
        {
        }

        public BuildingStack(BuildingType buildingType, int count)
        {
            this.buildingType = buildingType;
            this.count = count;
        }

        public BuildingStack(BuildingType buildingType, bool infinite)
        {
            this.buildingType = buildingType;
            // Count is 1 so the stack is never empty; AddOrRemoveBuilding then leaves it
            // untouched.
            this.count = 1;
            this.infinite = infinite;
        }
    }

    [Serializable]
    public class CardStack
    {
        public ExtraCardType cardType;
        public int count;
        /// <summary>
        /// Same meaning as BuildingStack.infinite: AddOrRemoveExtra skips such a stack.
        /// </summary>
        public bool infinite;

        public CardStack()
        {
        }

        public CardStack(ExtraCardType cardType, int count)
        {
            this.cardType = cardType;
            this.count = count;
        }

        public CardStack(ExtraCardType cardType, bool infinite)
        {
            this.cardType = cardType;
            this.count = 1;
            this.infinite = infinite;
        }
    }

    public static class CardStackExtensions
    {
        // Sets the count of the type's stack; a count of 0 or less removes the stack.
        public static void SetBuilding(this List<BuildingStack> stacks, BuildingType type, int count)
        {
            // FindIndex returns the first stack of the type, or -1 when there is none.
            int index = stacks.FindIndex(x => x.buildingType == type);
            // SetBuilding(House, 0) removes a House stack if there is one and otherwise does
            // nothing. SetBuilding(House, 3) with no House stack adds a new one of 3. Endless
            // stacks are overwritten or removed here too, and they keep their infinite flag when
            // the count is set.
            if (count <= 0)
            {
                if (index > -1)
                    stacks.RemoveAt(index);
            }
            else if (index > -1)
                stacks[index].count = count;
            else
                stacks.Add(new BuildingStack(type, count));
        }

        // Adds delta cards (negative: takes them); an emptied stack is removed, endless stacks stay.
        public static void AddOrRemoveBuilding(this List<BuildingStack> stacks, BuildingType type, int delta)
        {
            int index = stacks.FindIndex(x => x.buildingType == type);
            // If the type has no stack, a zero or negative delta changes nothing, so taking a card
            // the player lacks does nothing.
            if (index > -1)
            {
                // Endless stacks are left unchanged for any delta, whether positive or negative.
                if (stacks[index].infinite)
                    return;
                // A stack of 2 with a delta of -3 ends at -1 and is removed, so taking too many
                // cards just empties the stack.
                stacks[index].count += delta;
                if (stacks[index].count <= 0)
                    stacks.RemoveAt(index);
            }
            else if (delta > 0)
                stacks.Add(new BuildingStack(type, delta));
        }

        /// <summary>
        /// Same rules as SetBuilding, applied to extra card stacks.
        /// </summary>
        public static void SetExtra(this List<CardStack> stacks, ExtraCardType type, int count)
        {
            int index = stacks.FindIndex(x => x.cardType == type);
            if (count <= 0)
            {
                if (index > -1)
                    stacks.RemoveAt(index);
            }
            else if (index > -1)
                stacks[index].count = count;
            else
                stacks.Add(new CardStack(type, count));
        }

        /// <summary>
        /// Same rules as AddOrRemoveBuilding, including the skip for endless stacks and the removal
        /// once the count reaches 0 or below.
        /// </summary>
        public static void AddOrRemoveExtra(this List<CardStack> stacks, ExtraCardType type, int delta)
        {
            int index = stacks.FindIndex(x => x.cardType == type);
            if (index > -1)
            {
                if (stacks[index].infinite)
                    return;
                stacks[index].count += delta;
                if (stacks[index].count <= 0)
                    stacks.RemoveAt(index);
            }
            else if (delta > 0)
                stacks.Add(new CardStack(type, delta));
        }
    }

    // When a map offers an extra card: always, or by keep level in [keepUnlockLevel, keepLockedAgainLevel).
    [Serializable]
    public struct ExtraUnlockData
    {
        public ExtraCardType extraType;
        public bool unlockByKeep;
        public int keepUnlockLevel;
        public int keepLockedAgainLevel;
    }

    // Extra card slots of the meta progression: Amount slots, open once UnlockID is completed
    // (or always, without an ID).
    [Serializable]
    public class ExtraCardSlot
    {
        public string UnlockID;
        /// <summary>
        /// Defaults to a single slot per entry.
        /// </summary>
        public int Amount = 1;
    }

    [Serializable]
    public class ExtraCard
    {
        public ExtraCardType CardType;
        public ExtraCardCategory ExtraCategory;
        public string CardName;
        public string CardLoca;
        public string CardTooltip;
        public Sprite Image;
        public GameObject Prefab;
        public GameObject PreviewPrefab;
        public bool UseCustomColor;
        public Color CustomColor = Color.white;

        public bool Buildable = true;
        public bool Selectable = true;
        public bool AvailableInSandbox = true;
        public GroundType GroundType;
        // Building extras (IsBuildingExtra) hand out cards of this building.
        public bool IsBuildingExtra;
        /// <summary>
        /// Read together with IsBuildingExtra by GetBuildingExtraByType.
        /// </summary>
        public BuildingType BuildingType;

        public int Points;
        public int RecyclePoints;
        // Budget cost of one card when extras are dealt by budget.
        public int ExtraValue = 1;
        public int PickAfterCards;

        public bool ChangeMapBiomeOnPreview;
        public HexCellBiome ChangedMapBiome;
        public HexCellFeature SpawnFeature;

        public AudioClip BuildSfx;
        public float BuildSfxVolumeScale = 1f;

        public bool IsUnlockable;
        public string UnlockID;

        public bool HasDeckDependencyAnd;
        public List<DeckType> DeckDependenciesAnd = new List<DeckType>();
        public bool HasDeckDependencyOr;
        public List<DeckType> DeckDependenciesOr = new List<DeckType>();
        public bool HasBuildingDependency;
        public BuildingType BuildingDependency;
    }

    [Serializable]
    public class ExtraCards
    {
        public List<ExtraCard> extraCards = new List<ExtraCard>();
        public List<ExtraCardSlot> extraCardSlots = new List<ExtraCardSlot>();
        public Sprite UnlockCardSlotIcon;
        public string UnlockCardTooltipLocaID;
        public string UnlockSlotTitleLocaID;
        public string UnlockSlotTooltipLocaID;

        public ExtraCard GetExtraByType(ExtraCardType type)
        {
            // The first card of the type wins; if the catalogue has none, the result is null.
            for (int i = 0; i < extraCards.Count; i++)
                if (extraCards[i].CardType == type)
                    return extraCards[i];
            return null;
        }

        // The building extra that hands out cards of the building, or null.
        public ExtraCard GetBuildingExtraByType(BuildingType type)
        {
            // Both conditions must hold, so a card with a matching BuildingType that is not marked
            // IsBuildingExtra is skipped.
            for (int i = 0; i < extraCards.Count; i++)
                if (extraCards[i].IsBuildingExtra && extraCards[i].BuildingType == type)
                    return extraCards[i];
            return null;
        }

        public List<ExtraCard> GetAllExtras()
        {
            // Returns a new list, so callers can add or remove entries without changing the
            // catalogue; the ExtraCard objects are the same ones.
            return new List<ExtraCard>(extraCards);
        }

        public List<ExtraCard> GetAllSelectableExtras()
        {
            // Like the other filters, Where with ToList builds a new list on each call.
            return extraCards.Where(x => x.Selectable).ToList();
        }

        public List<ExtraCard> GetAllSandboxExtras()
        {
            return extraCards.Where(x => x.AvailableInSandbox).ToList();
        }

        public List<ExtraCard> GetExtrasByCategory(ExtraCardCategory category)
        {
            return extraCards.Where(x => x.ExtraCategory == category).ToList();
        }

        public List<ExtraCardSlot> GetExtraCardSlots()
        {
            // A copy, so the catalogue's slot order and count stay fixed whatever the caller does
            // with the list.
            return new List<ExtraCardSlot>(extraCardSlots);
        }
    }
}
