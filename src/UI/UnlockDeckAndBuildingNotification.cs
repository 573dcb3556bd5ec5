/*
 * Fills and opens a pop-up for a deck unlock or for building unlocks, reading deck and building
 * data from the global configurations. For building unlocks, one row per building is created from
 * a prefab, and every show destroys the rows from the previous one. Both show paths end in Show,
 * which stores the callback, opens the content and starts a short delay before isHideable turns
 * true. HideNotification cancels that delay, takes the callback once and passes it to
 * ActivateContent while closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Loca;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    /// <summary>
    /// Pop-up for a newly unlocked deck or for buildings newly unlocked in a deck. It stays until
    /// the player dismisses it (HideNotification); the callback given with the data then runs.
    /// </summary>
    public class UnlockDeckAndBuildingNotification : Panel
    {
        [SerializeField] private TMPLocalization headingText;
        [SerializeField] private TMPLocalization descriptionText;
        [SerializeField] private Image deckImage;
        [SerializeField] private SimpleTextAndImage buildingEntryPrefab;
        [SerializeField] private RectTransform buildingEntryContainer;
        [SerializeField, Tooltip("Seconds after showing before the player can dismiss it")] private float hideableDelay = 0.5f;
        [SerializeField] private string deckNotificationLocaId = "ui_notification_deck_unlocked";
        [SerializeField] private string buildingNotificationLocaId = "ui_notification_building_unlocked";

        public string DeckNotificationLocaId => deckNotificationLocaId;
        public string BuildingNotificationLocaId => buildingNotificationLocaId;

        /// <summary>
        /// This is reset to false on every show and every hide. It becomes true only after
        /// hideableDelay, or at once when the object is inactive.
        /// </summary>
        public bool isHideable { get; private set; }

        private Action onHidden;
        /// <summary>
        /// These are the rows of the last building pop-up. ClearBuildingEntries destroys them at
        /// the start of each show, so rows never pile up.
        /// </summary>
        private readonly List<SimpleTextAndImage> buildingEntries = new List<SimpleTextAndImage>();

        public void ShowDeckUnlockNotification(UnlockDeckNotificationData data, Action callback)
        {
            // When the deck is not found, the description is set to an empty id and the image
            // keeps its previous sprite.
            Deck deck = Configurations._configs.decks.GetDeckByType(data.newlyUnlockedDeck);
            ClearBuildingEntries();

            headingText.SetLoca(deckNotificationLocaId, data.GetLocaTags());
            if (descriptionText != null)
            {
                descriptionText.SetLoca(deck != null ? deck.DeckDescriptionLoca : "");
            }
            if (deckImage != null && deck != null)
            {
                deckImage.sprite = deck.Image;
            }

            Show(callback);
        }

        /// <summary>
        /// The heading names the deck and the first building; every unlocked building gets a row.
        /// </summary>
        public void ShowBuildingUnlockNotification(UnlockBuildingNotificationData data, Action callback)
        {
            Deck deck = Configurations._configs.decks.GetDeckByType(data.deckType);
            ClearBuildingEntries();

            // With an empty list the heading is not set and keeps its previous text. Otherwise the
            // tags come from index 0, the first building.
            if (data.newlyUnlockedBuildings.Count > 0)
            {
                headingText.SetLoca(buildingNotificationLocaId, data.GetLocaTags(0));
            }
            if (descriptionText != null)
            {
                // The building pop-up has no description, so any description left from a deck
                // pop-up is cleared.
                descriptionText.SetLoca("");
            }
            if (deckImage != null && deck != null)
            {
                deckImage.sprite = deck.Image;
            }

            foreach (BuildingType buildingType in data.newlyUnlockedBuildings)
            {
                Building building = Configurations._configs.buildings.GetBuildingByType(buildingType);
                // Buildings missing from the configuration are skipped, so there can be fewer rows
                // than unlocked buildings.
                if (building == null || buildingEntryPrefab == null)
                    continue;

                SimpleTextAndImage entry = Instantiate(buildingEntryPrefab, buildingEntryContainer);
                entry.gameObject.SetActive(true);
                entry.SetLoca(building.BuildingLoca);
                entry.SetImage(building.Image);
                buildingEntries.Add(entry);
            }

            Show(callback);
        }

        /// <summary>
        /// Closes the pop-up and runs its callback once. Does nothing while no pop-up is shown.
        /// </summary>
        public void HideNotification()
        {
            // The pending delay is stopped so it cannot set isHideable to true after the pop-up
            // has closed.
            StopAllCoroutines();
            isHideable = false;
            // A second call on a closed pop-up returns here, so its callback never runs twice.
            if (!isActive)
                return;

            Action callback = onHidden;
            onHidden = null;
            ActivateContent(false, callback);
        }

        private void Show(Action callback)
        {
            onHidden = callback;
            isHideable = false;
            ActivateContent(true);
            RebuildLayout();
            // A coroutine cannot run while the object is inactive, so the pop-up is made
            // dismissible at once instead.
            if (gameObject.activeInHierarchy)
                StartCoroutine(MakeHideableAfterDelay());
            else
                isHideable = true;
        }

        private IEnumerator MakeHideableAfterDelay()
        {
            yield return new WaitForSeconds(hideableDelay);
            isHideable = true;
        }

        private void ClearBuildingEntries()
        {
            foreach (SimpleTextAndImage entry in buildingEntries)
            {
                // Entries already destroyed elsewhere compare as null and are skipped.
                if (entry != null)
                    Destroy(entry.gameObject);
            }
            buildingEntries.Clear();
        }
    }
}
