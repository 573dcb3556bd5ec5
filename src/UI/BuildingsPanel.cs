/*
 * Keeps the hand's card buttons in two lists of entries, one keyed by building type and one by
 * extra card type, each entry holding its button and whether its stack is endless. Incoming stacks
 * go through AddOrUpdateBuilding or AddOrUpdateExtra, which either change an existing card or
 * create one, and every public add then calls SortCards so the list order and the sibling order in
 * the containers agree. Counts go down through the Reduce methods, which remove a card once its
 * button reports it empty, and RemoveCard is the one place where entries leave the lists, the
 * selection is cleared and card objects are destroyed. The panel tracks at most one selected card
 * and remembers the interactable state so that cards created later get the same state.
 */
using System.Collections.Generic;
using System.Linq;
using SelviNia.Configs;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    /// <summary>
    /// The hand: one card per building stack and one per extra card stack, building cards first,
    /// each group sorted by type. Adding to a stack that has a card changes its count; a stack
    /// that runs out loses its card.
    /// </summary>
    public class BuildingsPanel : Panel
    {
        /// <summary>
        /// Links a building type to its card; infinite mirrors the stack so that reductions leave
        /// the card alone.
        /// </summary>
        public class BuildingCardEntry
        {
            public BuildingType buildingType;
            public BuildingCardButton button;
            public bool infinite;
        }

        public class ExtraCardEntry
        {
            public ExtraCardType cardType;
            public ExtraCardButton button;
            public bool infinite;
        }

        [SerializeField] private BuildingCardButton buildingCardPrefab;
        [SerializeField] private ExtraCardButton extraCardPrefab;
        [SerializeField] private RectTransform buildingsContainer;
        [SerializeField] private RectTransform extraCardsContainer;

        /// <summary>
        /// Each type has at most one entry, because AddOrUpdateBuilding looks the type up before
        /// creating a card.
        /// </summary>
        private readonly List<BuildingCardEntry> buildingCardButtons = new List<BuildingCardEntry>();
        private readonly List<ExtraCardEntry> extraCardButtons = new List<ExtraCardEntry>();
        /// <summary>
        /// Null when nothing is selected; RemoveCard clears it when the selected card goes away.
        /// </summary>
        private CardButton currentSelectedCard;
        /// <summary>
        /// The last value given to SetCardsInteractable, applied to each card as it is created.
        /// </summary>
        private bool cardsInteractable = true;

        /// <summary>
        /// A read-only view whose order is the building-type order that SortCards sets.
        /// </summary>
        public IReadOnlyList<BuildingCardEntry> BuildingCardButtons => buildingCardButtons;

        #region Adding cards

        /// <summary>
        /// With isNew the cards of newBuildings (all added cards when it is null) are marked as
        /// newly unlocked.
        /// </summary>
        public void AddDeckBuildings(List<BuildingStack> buildingStacks, bool isNew = false, List<BuildingType> newBuildings = null)
        {
            // A null list changes nothing and skips the sort.
            if (buildingStacks == null)
                return;

            foreach (BuildingStack buildingStack in buildingStacks)
            {
                BuildingCardButton card = AddOrUpdateBuilding(buildingStack);
                // The card is null when the stack only took cards back or created nothing; an
                // existing card that got more cards is returned too, so it can be highlighted. For
                // example, with isNew true and newBuildings holding only type A, stacks of A and B
                // highlight only A's card.
                if (card != null && isNew && (newBuildings == null || newBuildings.Contains(buildingStack.buildingType)))
                {
                    card.HighlightNewUnlock(true);
                }
            }
            // Sorting once after the whole batch avoids reordering the containers for every stack.
            SortCards();
        }

        public void AddDeckBuilding(BuildingStack buildingStack)
        {
            AddOrUpdateBuilding(buildingStack);
            SortCards();
        }

        public void AddExtraCards(List<CardStack> cardStacks)
        {
            if (cardStacks == null)
                return;

            foreach (CardStack cardStack in cardStacks)
            {
                AddOrUpdateExtra(cardStack);
            }
            SortCards();
        }

        /// <summary>
        /// Replaces all building cards with the given stacks, e.g. for a loaded game.
        /// </summary>
        public void SetCurrentSelectableBuildings(List<BuildingStack> buildings)
        {
            // ToList takes a copy because RemoveCard removes entries from buildingCardButtons,
            // which would break a loop over the list itself.
            foreach (BuildingCardEntry entry in buildingCardButtons.ToList())
            {
                RemoveCard(entry.button);
            }
            // isNew is left false, so the replacement cards get no new-unlock highlight; a null
            // list leaves the hand without building cards.
            AddDeckBuildings(buildings);
        }

        public void SetCurrentSelectableExtraCards(List<CardStack> extraCards)
        {
            foreach (ExtraCardEntry entry in extraCardButtons.ToList())
            {
                RemoveCard(entry.button);
            }
            AddExtraCards(extraCards);
        }

        /// <summary>
        /// A negative count takes cards back. Returns the card, or null when the stack has none.
        /// </summary>
        private BuildingCardButton AddOrUpdateBuilding(BuildingStack buildingStack)
        {
            BuildingCardEntry entry = buildingCardButtons.FirstOrDefault(x => x.buildingType == buildingStack.buildingType);
            if (entry != null)
            {
                // An endless stack makes the card endless; its count is not added, and nothing
                // here turns an endless card back.
                if (buildingStack.infinite)
                {
                    entry.infinite = true;
                    entry.button.SetInfinite(true);
                }
                else if (buildingStack.count < 0)
                {
                    // A negative count takes cards back, so a count of -2 reduces by 2 without the
                    // disappear animation; null is returned even when the card remains.
                    ReduceBuildingCount(buildingStack.buildingType, -buildingStack.count, false);
                    return null;
                }
                else
                {
                    // A count of zero adds nothing but still returns the card.
                    entry.button.AddCount(buildingStack.count);
                }
                return entry.button;
            }

            // A type with no card needs a positive count or an endless stack, so a count of 0 or
            // -3 creates nothing.
            if (!buildingStack.infinite && buildingStack.count <= 0)
                return null;

            BuildingCardButton card = Instantiate(buildingCardPrefab, buildingsContainer);
            // The copy is switched on explicitly, since Instantiate keeps whatever active state
            // the prefab has.
            card.gameObject.SetActive(true);
            card.Intialize(buildingStack, buildingsContainer);
            // The new card follows the current lock state, so a card added while the hand is
            // locked stays locked.
            SetCardInteractable(card, cardsInteractable);
            buildingCardButtons.Add(new BuildingCardEntry { buildingType = buildingStack.buildingType, button = card, infinite = buildingStack.infinite });
            return card;
        }

        private ExtraCardButton AddOrUpdateExtra(CardStack cardStack)
        {
            ExtraCardEntry entry = extraCardButtons.FirstOrDefault(x => x.cardType == cardStack.cardType);
            if (entry != null)
            {
                if (cardStack.infinite)
                {
                    entry.infinite = true;
                    entry.button.SetInfinite(true);
                }
                else if (cardStack.count < 0)
                {
                    ReduceExtraCardCount(cardStack.cardType, -cardStack.count, false);
                    return null;
                }
                else
                {
                    entry.button.AddCount(cardStack.count);
                }
                return entry.button;
            }

            if (!cardStack.infinite && cardStack.count <= 0)
                return null;

            // Without a separate container, extra cards sit among the building cards.
            ExtraCardButton card = Instantiate(extraCardPrefab, extraCardsContainer != null ? extraCardsContainer : buildingsContainer);
            card.gameObject.SetActive(true);
            card.Intialize(cardStack, buildingsContainer);
            SetCardInteractable(card, cardsInteractable);
            extraCardButtons.Add(new ExtraCardEntry { cardType = cardStack.cardType, button = card, infinite = cardStack.infinite });
            return card;
        }

        #endregion

        #region Counts

        /// <summary>
        /// Returns true when no card of the type is left; the card is then removed, after its
        /// disappear animation with useDisappearVFX.
        /// </summary>
        public bool ReduceBuildingCount(BuildingType type, int count = 1, bool useDisappearVFX = false)
        {
            BuildingCardEntry entry = buildingCardButtons.FirstOrDefault(x => x.buildingType == type);
            // A type that has no card counts as already empty, so the method returns true and
            // removes nothing.
            if (entry == null)
                return true;
            // An endless stack never runs out (its ReduceCount reports true all the same).
            if (entry.infinite)
                return false;

            // ReduceCount reports true when the card is out of cards; only then is the card
            // removed and true returned.
            if (entry.button.ReduceCount(count))
            {
                RemoveEmptyCard(entry.button, useDisappearVFX);
                return true;
            }
            return false;
        }

        public bool ReduceExtraCardCount(ExtraCardType type, int count = 1, bool useDisappearVFX = false)
        {
            ExtraCardEntry entry = extraCardButtons.FirstOrDefault(x => x.cardType == type);
            if (entry == null)
                return true;
            if (entry.infinite)
                return false;

            if (entry.button.ReduceCount(count))
            {
                RemoveEmptyCard(entry.button, useDisappearVFX);
                return true;
            }
            return false;
        }

        private void RemoveEmptyCard(CardButton card, bool useDisappearVFX)
        {
            // The animation is used only for a card that is active in the hierarchy; otherwise
            // removal happens at once.
            if (useDisappearVFX && card.gameObject.activeInHierarchy)
            {
                // Removal waits for the animation, so until then the entry stays in its list and
                // lookups still find the card.
                card.PlayDisappearVFX(() => RemoveCard(card));
            }
            else
            {
                RemoveCard(card);
            }
        }

        private void RemoveCard(CardButton card)
        {
            // Clearing the selection here keeps DeselectCurrentButtonCard from later touching a
            // destroyed card.
            if (currentSelectedCard == card)
                currentSelectedCard = null;

            // Both lists are cleared of the card, since the caller does not say which kind it is.
            buildingCardButtons.RemoveAll(x => x.button == card);
            extraCardButtons.RemoveAll(x => x.button == card);
            if (card != null)
                Destroy(card.gameObject);
            RebuildLayout();
        }

        #endregion

        #region Selection and lookup

        /// <summary>
        /// The hand order: building cards, then extra cards. Null past the last card.
        /// </summary>
        public CardButton GetCardButtonBySortedIndex(int index)
        {
            // With two building cards and one extra card, index 2 gives the extra card and index 3
            // gives null.
            List<CardButton> sorted = GetSortedCards();
            return index >= 0 && index < sorted.Count ? sorted[index] : null;
        }

        public CardButton GetBuildingButtonCardByType(BuildingType type)
        {
            return buildingCardButtons.FirstOrDefault(x => x.buildingType == type)?.button;
        }

        public CardButton GetExtraButtonCardByType(ExtraCardType type)
        {
            return extraCardButtons.FirstOrDefault(x => x.cardType == type)?.button;
        }

        public void SelectBuildingButtonCardByType(BuildingType type, bool selected = true)
        {
            SelectCard(GetBuildingButtonCardByType(type), selected);
        }

        public void SelectExtraButtonCardByType(ExtraCardType type, bool selected = true)
        {
            SelectCard(GetExtraButtonCardByType(type), selected);
        }

        public void DeselectCurrentButtonCard()
        {
            if (currentSelectedCard != null)
                currentSelectedCard.SetSelected(false);
            currentSelectedCard = null;
        }

        /// <summary>
        /// Only one card is selected at a time.
        /// </summary>
        private void SelectCard(CardButton card, bool selected)
        {
            if (card == null)
                return;

            if (selected)
            {
                // Selecting another card turns the previous one off first; selecting the current
                // card again keeps it selected.
                if (currentSelectedCard != card)
                    DeselectCurrentButtonCard();
                card.SetSelected(true);
                currentSelectedCard = card;
            }
            else
            {
                // Deselecting a card that is not the current one turns off only that card and
                // leaves the current selection alone.
                card.SetSelected(false);
                if (currentSelectedCard == card)
                    currentSelectedCard = null;
            }
        }

        #endregion

        public void SetCardsInteractable(bool interactable)
        {
            // Stored first, so cards created afterwards follow the same state.
            cardsInteractable = interactable;
            foreach (CardButton card in GetSortedCards())
            {
                SetCardInteractable(card, interactable);
            }
        }

        public void HideOnGameOver()
        {
            // Deselecting first keeps a card from staying selected while the hand is locked and
            // hidden.
            DeselectCurrentButtonCard();
            SetCardsInteractable(false);
            ActivateContent(false, null, true);
        }

        private static void SetCardInteractable(CardButton card, bool interactable)
        {
            // Inactive children are included, so buttons hidden now are locked too and stay locked
            // when shown.
            foreach (Button button in card.GetComponentsInChildren<Button>(true))
            {
                button.interactable = interactable;
            }
        }

        private List<CardButton> GetSortedCards()
        {
            List<CardButton> cards = new List<CardButton>();
            // Building cards come before extra cards, the same order that SortCards gives the
            // containers.
            cards.AddRange(buildingCardButtons.Select(x => (CardButton)x.button));
            cards.AddRange(extraCardButtons.Select(x => (CardButton)x.button));
            return cards;
        }

        /// <summary>
        /// Orders both lists by type and puts the cards in that order in their containers.
        /// </summary>
        private void SortCards()
        {
            // Both lists are ordered by the numeric values of their enums.
            buildingCardButtons.Sort((a, b) => ((int)a.buildingType).CompareTo((int)b.buildingType));
            extraCardButtons.Sort((a, b) => ((int)a.cardType).CompareTo((int)b.cardType));

            int index = 0;
            foreach (BuildingCardEntry entry in buildingCardButtons)
                entry.button.transform.SetSiblingIndex(index++);
            // Extra cards in their own container start again at sibling 0; in a shared container
            // they follow the building cards. With three building cards and two extra cards,
            // shared siblings are 3 and 4, separate ones 0 and 1.
            if (extraCardsContainer != null && extraCardsContainer != buildingsContainer)
                index = 0;
            foreach (ExtraCardEntry entry in extraCardButtons)
                entry.button.transform.SetSiblingIndex(index++);

            RebuildLayout();
        }
    }
}
