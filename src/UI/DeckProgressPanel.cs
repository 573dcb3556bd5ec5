using System.Collections.Generic;
using System.Linq;
using SelviNia.Configs;
using UnityEngine;

namespace SelviNia.UI
{
    /// <summary>
    /// One progress bar per deck of the player, filling toward the deck's next building unlock.
    /// Bars below showProgressLimit are hidden; the shown ones are ordered by progress, highest
    /// first.
    /// </summary>
    public class DeckProgressPanel : Panel
    {
        [SerializeField] private DeckProgress deckProgressPrefab;
        [SerializeField] private RectTransform deckProgressContainer;
        [SerializeField, Tooltip("Holds the drop slots that give the bars their places")] private RectTransform deckProgressDummyContainer;
        [SerializeField, Range(0, 1)] private float showProgressLimit = 0f;

        private readonly List<DeckProgress> deckProgresses = new List<DeckProgress>();

        /// <summary>
        /// Adds the bar of a deck, or updates it without animation when the deck has one.
        /// </summary>
        public DeckProgress AddDeckProgress(DeckLevel deckLevel)
        {
            DeckProgress deckProgress = GetDeckProgressByType(deckLevel.deckType);
            if (deckProgress != null)
            {
                deckProgress.SetProgress(deckLevel, false);
                return deckProgress;
            }

            Deck deck = Configurations._configs.decks.GetDeckByType(deckLevel.deckType);
            if (deck == null)
                return null;

            deckProgress = Instantiate(deckProgressPrefab, deckProgressContainer);
            deckProgress.gameObject.SetActive(true);
            deckProgresses.Add(deckProgress);
            deckProgress.Initialize(deckLevel.deckType, deckLevel.level, deck.GetNextDeckUnlockLevel(deckLevel.level),
                deck.GetPreviousDeckUnlockLevel(deckLevel.level), deckProgressDummyContainer, showProgressLimit, OnManualValueUpdate);
            SortDeckProgresses();
            return deckProgress;
        }

        public DeckProgress GetDeckProgressByType(DeckType deckType)
        {
            return deckProgresses.FirstOrDefault(x => x != null && x.deckType == deckType);
        }

        /// <summary>
        /// Only a shown bar counts as active.
        /// </summary>
        public DeckProgress GetActiveDeckProgressByType(DeckType deckType)
        {
            DeckProgress deckProgress = GetDeckProgressByType(deckType);
            return deckProgress != null && deckProgress.IsVisible ? deckProgress : null;
        }

        public List<DeckProgress> GetActiveDeckProgresses()
        {
            return deckProgresses.Where(x => x != null && x.IsVisible).ToList();
        }

        public void UpdateDeckProgress(DeckLevel deckLevel, bool withAnimation = true)
        {
            DeckProgress deckProgress = GetDeckProgressByType(deckLevel.deckType);
            if (deckProgress == null)
            {
                AddDeckProgress(deckLevel);
                return;
            }

            deckProgress.SetProgress(deckLevel, withAnimation, progress => SortDeckProgresses());
            SortDeckProgresses();
        }

        private void OnManualValueUpdate(DeckProgress deckProgress)
        {
            SortDeckProgresses();
        }

        /// <summary>
        /// Moves every bar to its place in the order of progress (highest first); a bar already
        /// in place does not move.
        /// </summary>
        private void SortDeckProgresses()
        {
            deckProgresses.RemoveAll(x => x == null);
            List<DeckProgress> sorted = deckProgresses.OrderByDescending(x => x.progress).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                sorted[i].MoveToSiblingIndex(i);
            }
        }
    }
}
