/*
 * Drives the glossary tab that lists the decks and shows the selected deck's name and main-deck
 * buildings. Locked decks and buildings are shown with a locked label unless the alwaysShow flags
 * are set. Initialize must be called to subscribe to the game's unlock events and build the deck
 * buttons. OnDestroy removes those subscriptions. Unlock events mark decks in decksWithNewUnlocks,
 * which drives the indicator on each deck button. Viewing a deck clears its mark. Each activation
 * refreshes the button texts and redraws the last shown deck.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using UnityEngine;

namespace SelviNia.UI
{
    public class GlossaryDecksPanel : TabPanel
    {
        [SerializeField] public string headingLocaId = "ui_decks";
        [SerializeField] public string lockedLocaId = "ui_locked_deck";

        [SerializeField] private Loca.TMPLocalization deckNameLoca;
        [SerializeField] private RectTransform decksListContainer;
        [SerializeField] private GlossaryScrollEntry deckButtonPrefab;
        [SerializeField] private GameObject listSeperatorPrefab;
        [SerializeField] private GlossaryBuildingListItem buildingListItemPrefab;
        [SerializeField] private RectTransform buildingListItemsContent;

        [SerializeField] private bool alwaysShowDecks;
        [SerializeField] private bool alwaysShowBuildings;

        /// <summary>
        /// Building rows of the deck currently shown. They are destroyed and recreated on each
        /// ShowDeck.
        /// </summary>
        private List<GlossaryBuildingListItem> buildingListItems = new List<GlossaryBuildingListItem>();
        /// <summary>
        /// Deck buttons in list order. GetDeckButton finds them by the GameObject name set at
        /// creation.
        /// </summary>
        private List<GlossaryScrollEntry> locaTextButtons = new List<GlossaryScrollEntry>();
        /// <summary>
        /// Decks with an unseen unlock. Each deck is held at most once, because every add checks
        /// Contains first.
        /// </summary>
        private List<DeckType> decksWithNewUnlocks = new List<DeckType>();

        /// <summary>
        /// Deck to redraw on activation. It can be null if ShowDeck was given null.
        /// </summary>
        private Deck lastDeck;

        public void Initialize()
        {
            Game.currentGame.onBuildingUnlocked += OnBuildingUnlocked;
            Game.currentGame.onDeckUnlocked += OnDeckUnlocked;
            CreateDecksList();
        }

        /// <summary>
        /// Both OnEnable and the onActivated event refresh the panel. Unlocks that happened while
        /// it was hidden therefore appear when it is next shown.
        /// </summary>
        private void OnEnable()
        {
            OnActivate();
        }

        public override void Start()
        {
            base.Start();
            onActivated += OnActivate;
        }

        protected override void OnDestroy()
        {
            Game.currentGame.onBuildingUnlocked -= OnBuildingUnlocked;
            Game.currentGame.onDeckUnlocked -= OnDeckUnlocked;
            base.OnDestroy();
        }

        private void OnActivate()
        {
            UpdateDeckButtons();
            ShowDeck(lastDeck);
        }

        public void CreateDecksList()
        {
            List<Deck> decks = Configurations._configs.decks.GetAllDecksExceptKeep();
            if (decks.Count > 0)
            {
                TabBar tabBar = decksListContainer.GetComponent<TabBar>();
                for (int i = 0; i < decks.Count; i++)
                {
                    // Copied into a local so each click handler shows its own deck and not the one
                    // from the last loop pass.
                    DeckType type = decks[i].DeckType;
                    GlossaryScrollEntry newDeckButton = Instantiate(deckButtonPrefab, decksListContainer);
                    // The button is added to the list and named before SetButtonText runs.
                    // GetDeckButton searches this list by name, so reversing the order would leave
                    // the new button without text.
                    locaTextButtons.Add(newDeckButton);
                    newDeckButton.name = "DeckButton_" + type.ToString();

                    SetButtonText(decks[i], alwaysShowDecks || decks[i].isUnlocked());

                    newDeckButton.onClick += () => { ShowDeck(type); };

                    if (tabBar != null)
                    {
                        TabButton tabButton = newDeckButton.GetComponent<TabButton>();
                        if (tabButton != null)
                        {
                            tabBar.AddTabButton(tabButton);
                            // The first deck's tab starts selected, matching the
                            // ShowDeck(decks[0]) call after the loop.
                            if (i == 0)
                            {
                                tabButton.SelectAndShow(true, false, null);
                            }
                        }
                    }

                    // Separators go only between buttons. For example, three decks give three
                    // buttons and two separators.
                    if (i < decks.Count - 1)
                    {
                        Instantiate(listSeperatorPrefab, decksListContainer);
                    }
                }
            }

            if (decks.Count > 0)
            {
                ShowDeck(decks[0]);
            }
        }

        private void ShowDeck(DeckType deckType)
        {
            Deck deck = Configurations._configs.decks.GetDeckByType(deckType);
            ShowDeck(deck);
        }

        private void ShowDeck(Deck deck)
        {
            // The deck is stored even when it is null, so a later activation repeats the same
            // empty view.
            lastDeck = deck;
            if (deck == null) return;

            SetText(deck, alwaysShowDecks || deck.isUnlocked());
            SetDeckBuildings(deck);

            // Viewing a deck counts as seeing its new unlock. The mark is removed and the button
            // indicator is hidden.
            if (decksWithNewUnlocks.Contains(deck.DeckType))
            {
                decksWithNewUnlocks.Remove(deck.DeckType);
                GetDeckButton(deck.DeckType).SetIndicatorVisible(false);
            }

            RebuildLayout();
        }

        private void SetDeckBuildings(Deck deck)
        {
            for (int i = 0; i < buildingListItems.Count; i++)
            {
                Destroy(buildingListItems[i].gameObject);
            }
            buildingListItems.Clear();

            // Only main-deck buildings are listed. Each row shows its details only when the
            // building is unlocked or alwaysShowBuildings is set.
            List<Building> buildings = deck.GetMainDeckBuildings();
            for (int i = 0; i < buildings.Count; i++)
            {
                GlossaryBuildingListItem newBuilding = Instantiate(buildingListItemPrefab, buildingListItemsContent);
                newBuilding.SetBuilding(buildings[i], alwaysShowBuildings || buildings[i].isUnlocked(false));
                buildingListItems.Add(newBuilding);
            }
        }

        private void UpdateDeckButtons()
        {
            List<Deck> decks = Configurations._configs.decks.GetAllDecksExceptKeep();
            if (decks.Count > 0)
            {
                for (int i = 0; i < decks.Count; i++)
                {
                    SetButtonText(decks[i], alwaysShowDecks || decks[i].isUnlocked());
                }
            }
        }

        private void SetText(Deck deck, bool showInfo)
        {
            if (showInfo)
            {
                deckNameLoca.SetLoca(deck.DeckLoca);
            }
            else
            {
                deckNameLoca.SetLoca(lockedLocaId);
            }
        }

        private void SetButtonText(Deck deck, bool showInfo)
        {
            bool newUnlock = decksWithNewUnlocks.Contains(deck.DeckType);
            if (showInfo)
            {
                GetDeckButton(deck.DeckType)?.SetLocaAndIndicator(deck.DeckLoca, newUnlock);
            }
            else
            {
                GetDeckButton(deck.DeckType)?.SetLocaAndIndicator(lockedLocaId, newUnlock);
            }
        }

        private GlossaryScrollEntry GetDeckButton(DeckType deckType)
        {
            // Must build the name exactly as CreateDecksList does. Returns null when no button
            // matches, which the callers in SetButtonText tolerate through the null-conditional
            // call.
            string name = "DeckButton_" + deckType.ToString();
            for (int i = 0; i < locaTextButtons.Count; i++)
            {
                if (locaTextButtons[i].name == name)
                {
                    return locaTextButtons[i];
                }
            }
            return null;
        }

        private void OnDeckUnlocked(DeckType deckType)
        {
            if (!decksWithNewUnlocks.Contains(deckType))
            {
                decksWithNewUnlocks.Add(deckType);
            }
            // While the panel is hidden only the mark is recorded. The button text is updated by
            // OnActivate on the next show.
            if (isActive)
            {
                Deck deck = Configurations._configs.decks.GetDeckByType(deckType);
                bool showInfo = alwaysShowDecks || deck.isUnlocked();
                SetButtonText(deck, showInfo);
                // Redraws the open deck so its name switches from the locked label right away.
                if (lastDeck.DeckType == deck.DeckType)
                {
                    ShowDeck(deck);
                }
            }
        }

        private void OnBuildingUnlocked(BuildingType buildingType)
        {
            // A building type found in several decks marks every one of those decks as having a
            // new unlock.
            List<Deck> decks = Configurations._configs.decks.GetAllDecksExceptKeep();
            for (int i = 0; i < decks.Count; i++)
            {
                if (decks[i].GetMainDeckBuildingTypes().Contains(buildingType))
                {
                    if (!decksWithNewUnlocks.Contains(decks[i].DeckType))
                    {
                        decksWithNewUnlocks.Add(decks[i].DeckType);
                    }

                    if (isActive)
                    {
                        bool showInfo = alwaysShowDecks || decks[i].isUnlocked();
                        SetButtonText(decks[i], showInfo);
                        if (lastDeck.DeckType == decks[i].DeckType)
                        {
                            ShowDeck(decks[i]);
                        }
                    }
                }
            }
        }
    }
}
