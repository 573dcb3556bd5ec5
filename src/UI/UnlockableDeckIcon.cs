/*
 * Shows a deck's icon and tooltip in one of two states, chosen by whether the map's highest keep
 * upgrade step has reached the keep level the deck needs. Both SetData overloads record the deck
 * type and hand the deck to UpdateDeckData. That method either shows the unlockable object with
 * the deck's image and name tooltip, or shows the available object with the disabled image and a
 * tooltip that combines the deck name with the locked text.
 */
using SelviNia.Configs;
using SelviNia.Loca;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class UnlockableDeckIcon : MonoBehaviour
    {
        [SerializeField]
        public DeckType deckType;
        [SerializeField]
        public GameObject unlockableDeckObject;
        [SerializeField]
        public Image unlockableDeckImage;
        [SerializeField]
        public GameObject availableDeckObject;
        [SerializeField]
        public Image availableDeckImage;
        [SerializeField]
        private string lockedLocaId = "ui_locked";
        [SerializeField]
        public TooltipTrigger tooltipTrigger;

        public void SetData(DeckType deckType, Configs.Map mapConfig)
        {
            this.deckType = deckType;

            // The deck is looked up by type in the global configurations.
            Deck deck = Configurations._configs.decks.GetDeckByType(this.deckType);
            UpdateDeckData(deck, mapConfig);
        }

        public void SetData(Deck deck, Configs.Map mapConfig)
        {
            deckType = deck.DeckType;
            UpdateDeckData(deck, mapConfig);
        }

        void UpdateDeckData(Deck deck, Configs.Map mapConfig)
        {
            DeckUnlockData? deckUnlockData = mapConfig.GetDeckUnlockDataByType(deck.DeckType);

            // A deck with no unlock data on this map leaves the objects, images and tooltip as
            // they were.
            if (deckUnlockData != null)
            {
                KeepUpgradeStep keepUpgradeStep = mapConfig.GetHighestKeepUpgradeStep();
                int currentKeepLevel = keepUpgradeStep.keepLevel;

                // E.g. an unlock level of 2 with a current keep level of 3 takes this branch,
                // while an unlock level of 4 takes the other.
                if (deckUnlockData.Value.keepUnlockLevel <= currentKeepLevel)
                {
                    tooltipTrigger.OverrideLocaId(deck.DeckLoca);
                    unlockableDeckImage.sprite = deck.Image;
                    unlockableDeckObject.SetActive(true);
                    availableDeckObject.SetActive(false);
                }
                else
                {
                    // The tooltip id is a template of two tags, the name followed by the mod in
                    // parentheses. The parameters below fill the name tag with the deck's loca id
                    // and the mod tag with lockedLocaId.
                    string combinedtooltipStyleTag = $"{LocaTagType.Name.ToStringTag()} ({LocaTagType.Mod.ToStringTag()})";
                    LocaTagStyle[] combinedTags = new LocaTagStyle[]
                    {
                            new LocaTagStyle() { locaID = deck.DeckLoca, locaTagType = LocaTagType.Name },
                            new LocaTagStyle() { locaID = lockedLocaId, locaTagType = LocaTagType.Mod }
                    };
                    tooltipTrigger.OverrideLocaId(combinedtooltipStyleTag);
                    tooltipTrigger.OverrideLocaParams(combinedTags);

                    availableDeckImage.sprite = deck.ImageDisabled;
                    unlockableDeckObject.SetActive(false);
                    availableDeckObject.SetActive(true);
                }
            }
        }
    }
}
