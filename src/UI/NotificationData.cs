/*
 * Carries the data of queued notification pop-ups: an abstract base with one subclass each for a
 * newly unlocked deck, newly unlocked buildings, a keep upgrade and a completed quest. The unlock
 * and upgrade classes turn their data into LocaTag arrays that fill the {Deck}, {Building} and
 * {Number} tags of a message. Names and colours are looked up in the deck and building configs
 * each time tags are built. A type missing from the configs falls back to its enum name and white.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Loca;
using SelviNia.Objectives;
using UnityEngine;

namespace SelviNia.UI
{
    /// <summary>
    /// One queued pop-up of the notification history. The subclass tells which pop-up shows it.
    /// </summary>
    public abstract class NotificationData
    {
    }

    public class UnlockDeckNotificationData : NotificationData
    {
        public DeckType newlyUnlockedDeck;

        public UnlockDeckNotificationData(DeckType newlyUnlockedDeck)
        {
            this.newlyUnlockedDeck = newlyUnlockedDeck;
        }

        /// <summary>
        /// The deck name for the {Deck} tag, in the deck's colour.
        /// </summary>
        public LocaTag[] GetLocaTags()
        {
            Deck deck = Configurations._configs.decks.GetDeckByType(newlyUnlockedDeck);
            string deckLoca = deck != null ? deck.DeckLoca : newlyUnlockedDeck.ToString();
            Color color = deck != null ? deck.Color : Color.white;
            return new LocaTag[] { new LocaTagStyle(deckLoca, LocaTagType.Deck, color) };
        }
    }

    public class UnlockBuildingNotificationData : NotificationData
    {
        public DeckType deckType;
        public int deckLevel;
        public List<BuildingType> newlyUnlockedBuildings;

        public UnlockBuildingNotificationData(DeckType deckType, int deckLevel, List<BuildingType> newlyUnlockedBuildings)
        {
            this.deckType = deckType;
            this.deckLevel = deckLevel;
            // A null list is stored as an empty one, so Count and loops on newlyUnlockedBuildings
            // need no null check.
            this.newlyUnlockedBuildings = newlyUnlockedBuildings ?? new List<BuildingType>();
        }

        /// <summary>
        /// The name of building i for the {Building} tag and its deck for the {Deck} tag.
        /// </summary>
        public LocaTag[] GetLocaTags(int i)
        {
            Deck deck = Configurations._configs.decks.GetDeckByType(deckType);
            // The building and deck tags both use the deck's colour, so the building name is
            // tinted like its deck.
            Color color = deck != null ? deck.Color : Color.white;
            // i must lie in 0 to Count minus one; for a list of two buildings, i = 1 names the
            // second, and i = 2 throws ArgumentOutOfRangeException from the list indexer.
            Building building = Configurations._configs.buildings.GetBuildingByType(newlyUnlockedBuildings[i]);
            string buildingLoca = building != null ? building.BuildingLoca : newlyUnlockedBuildings[i].ToString();
            string deckLoca = deck != null ? deck.DeckLoca : deckType.ToString();
            return new LocaTag[]
            {
                new LocaTagStyle(buildingLoca, LocaTagType.Building, color),
                new LocaTagStyle(deckLoca, LocaTagType.Deck, color)
            };
        }
    }

    public class UpgradeKeepNotificationData : NotificationData
    {
        public KeepUpgradeStep keepUpgradeStep;

        public UpgradeKeepNotificationData(KeepUpgradeStep keepUpgradeStep)
        {
            this.keepUpgradeStep = keepUpgradeStep;
        }

        /// <summary>
        /// The keep level the upgrade reaches, for the {Number} tag.
        /// </summary>
        public LocaTag[] GetLocaTags()
        {
            // The level is shown as plain digits in white, e.g. keepLevel 3 becomes "3".
            return new LocaTag[] { new LocaTagStyle(keepUpgradeStep.keepLevel.ToString(), LocaTagType.Number, Color.white) };
        }
    }

    public class QuestCompletedNotificationData : NotificationData
    {
        public QuestObjective questObjective;

        public QuestCompletedNotificationData(QuestObjective questObjective)
        {
            this.questObjective = questObjective;
        }
    }
}
