using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using UnityEngine;

namespace SelviNia.UI
{
    /// <summary>
    /// Choice of the deck that a keep upgrade unlocks: one choice button per offered deck; the
    /// chosen deck goes to the game, which then closes the panel.
    /// </summary>
    public class DeckChoicePanel : Panel
    {
        [SerializeField] private DeckChoiceButton deckChoiceButtonPrefab;
        [SerializeField] private RectTransform deckChoiceContainer;

        private readonly List<DeckChoiceButton> choiceButtons = new List<DeckChoiceButton>();
        private bool choiceMade;

        /// <summary>
        /// animate uses the panel's hide animation; without it the panel switches at once.
        /// </summary>
        public void ShowChoicePanel(bool show, bool animate)
        {
            ActivateContent(show, null, animate);
        }

        /// <summary>
        /// Replaces the offered decks.
        /// </summary>
        public void AddDeckChoice(List<DeckType> decks)
        {
            foreach (DeckChoiceButton choiceButton in choiceButtons)
            {
                if (choiceButton != null)
                    Destroy(choiceButton.gameObject);
            }
            choiceButtons.Clear();
            choiceMade = false;

            foreach (DeckType deckType in decks)
            {
                DeckChoiceButton choiceButton = Instantiate(deckChoiceButtonPrefab, deckChoiceContainer);
                choiceButton.gameObject.SetActive(true);
                choiceButton.onSelectedCallback = OnDeckChosen;
                // The click wiring of the button prefab; the choice acts once (see OnDeckChosen).
                if (choiceButton.button != null)
                    choiceButton.button.onClick.AddListener(choiceButton.SelectDeck);
                choiceButton.ShowDeckChoice(deckType);
                choiceButtons.Add(choiceButton);
            }

            RebuildLayout();
        }

        public void SetDecksToNotInteractable()
        {
            foreach (DeckChoiceButton choiceButton in choiceButtons)
            {
                if (choiceButton != null)
                    choiceButton.SetToNotInteractable();
            }
        }

        /// <summary>
        /// Only the first choice counts: the buttons are locked before the game takes it.
        /// </summary>
        private void OnDeckChosen(DeckType deckType)
        {
            if (choiceMade)
                return;

            choiceMade = true;
            SetDecksToNotInteractable();
            Game.currentGame.OnDeckChosen(deckType);
        }
    }
}
