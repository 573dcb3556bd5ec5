using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    /// <summary>
    /// The deck draw: one button per offered deck and one per offered extra card stack. Picking one
    /// hands it to the game, which then closes the draw. Option hotkeys pick by index.
    /// </summary>
    public class DeckSelectionPanel : Panel
    {
        [SerializeField] private DeckSelectionButton deckSelectionButtonPrefab;
        [SerializeField] private ExtraSelectionButton extraSelectionButtonPrefab;
        [SerializeField] private RectTransform deckSelectionContainer;
        [SerializeField] private RectTransform extraSelectionContainer;
        [SerializeField, Tooltip("Seconds between the appearance of two buttons")] private float appearDelayStep = 0.1f;

        private readonly List<SelectionButton> selectionButtons = new List<SelectionButton>();

        /// <summary>
        /// animate uses the panel's hide animation; without it the panel switches at once (pause).
        /// </summary>
        public void ShowSelectionPanel(bool show, bool animate)
        {
            ActivateContent(show, null, animate);
        }

        /// <summary>
        /// Replaces the offered decks and extra cards. The "newly unlocked" lists mark the
        /// buttons: icons for all new unlocks, effects for those not shown in a draw before.
        /// </summary>
        public void AddDeckSelection(List<DeckType> decks, List<DeckType> newlyUnlockedDecks, List<DeckType> newlyUnlockedBuildingDecks,
            List<DeckType> currentNewlyUnlockedDecks, List<DeckType> currentNewlyUnlockedBuildingDecks, List<CardStack> extraCardStacks)
        {
            ClearSelection();

            float delay = 0f;
            foreach (DeckType deckType in decks)
            {
                DeckSelectionButton deckButton = Instantiate(deckSelectionButtonPrefab, deckSelectionContainer);
                deckButton.onDeckSelectedCallback = OnDeckSelected;
                WireClick(deckButton, deckButton.SelectDeck);
                deckButton.SetDeck(deckType, delay);
                deckButton.ShowNewUnlockIcon(Contains(newlyUnlockedDecks, deckType));
                deckButton.ShowNewUnlockedBuildingIcon(Contains(newlyUnlockedBuildingDecks, deckType));
                deckButton.ShowNewUnlockVfx(Contains(currentNewlyUnlockedDecks, deckType));
                deckButton.ShowNewUnlockedBuildingVfx(Contains(currentNewlyUnlockedBuildingDecks, deckType));
                selectionButtons.Add(deckButton);
                delay += appearDelayStep;
            }

            if (extraCardStacks != null)
            {
                foreach (CardStack cardStack in extraCardStacks)
                {
                    ExtraSelectionButton extraButton = Instantiate(extraSelectionButtonPrefab, extraSelectionContainer != null ? extraSelectionContainer : deckSelectionContainer);
                    extraButton.onExtraSelectedCallback = OnExtraSelected;
                    WireClick(extraButton, extraButton.SelectExtra);
                    extraButton.SetExtra(cardStack, delay);
                    selectionButtons.Add(extraButton);
                    delay += appearDelayStep;
                }
            }

            RebuildLayout();
        }

        /// <summary>
        /// Picks the button at index (decks first, then extra cards) as a click would.
        /// </summary>
        public void SelectDeck(int index)
        {
            if (!isActive || !IsPanelInteractable())
                return;

            if (index >= 0 && index < selectionButtons.Count && selectionButtons[index] != null)
            {
                selectionButtons[index].SelectDeckWithAnimations();
            }
        }

        public void SetDecksToNotInteractable()
        {
            foreach (SelectionButton selectionButton in selectionButtons)
            {
                if (selectionButton != null)
                    selectionButton.SetToNotInteractable();
            }
        }

        /// <summary>
        /// The click wiring of the button prefab: a click on any of its buttons runs the pick,
        /// which acts once.
        /// </summary>
        private static void WireClick(SelectionButton selectionButton, UnityEngine.Events.UnityAction select)
        {
            foreach (Button button in selectionButton.GetComponentsInChildren<Button>(true))
                button.onClick.AddListener(select);
        }

        private void OnDeckSelected(DeckType deckType)
        {
            Game.currentGame.OnDeckSelected(deckType);
        }

        private void OnExtraSelected(CardStack cardStack)
        {
            Game.currentGame.OnExtraCardStackSelected(cardStack);
        }

        private void ClearSelection()
        {
            foreach (SelectionButton selectionButton in selectionButtons)
            {
                if (selectionButton != null)
                    Destroy(selectionButton.gameObject);
            }
            selectionButtons.Clear();
        }

        private static bool Contains(List<DeckType> list, DeckType deckType)
        {
            return list != null && list.Contains(deckType);
        }
    }
}
