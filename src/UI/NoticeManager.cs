/*
 * Shows short notices for medals, tiers, selection slots, merged buildings and recycling points.
 * Each one is a fresh copy of noticePrefab, placed at a position, given loca text and a sprite,
 * then destroyed after noticeDuration. The public methods only choose the text, sprite and
 * position, and all of them end in ShowNotice. The instance is set in Awake or found lazily,
 * including inactive objects, so callers reach it through Instance.
 */
using System.Collections;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.UI;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Notice
{
    /// <summary>
    /// Short notices that pop up and vanish by themselves after noticeDuration seconds: medal and
    /// tier reached, new selection slots (at the keep level widget), a merged building (over the
    /// map) and recycling points (at the recycled card).
    /// </summary>
    public class NoticeManager : MonoBehaviour
    {
        /// <summary>
        /// When unset, ShowNotice returns at once and no notice of any kind appears.
        /// </summary>
        [SerializeField] private SimpleTextAndImage noticePrefab;
        [SerializeField] private RectTransform noticeContainer;
        [SerializeField] private float noticeDuration = 2f;
        [SerializeField] private float slotNoticeDelay = 1f;
        /// <summary>
        /// Indexed by the ranking's integer value, so a ranking of 2 reads element 2.
        /// </summary>
        [SerializeField] private Sprite[] medalSprites = new Sprite[0];

        [SerializeField] private string medalNoticeLocaId = "ui_notice_medal";
        [SerializeField] private string tierNoticeLocaId = "ui_notice_tier";
        [SerializeField] private string deckSelectionSlotLocaId = "ui_notice_deck_selection_slot";
        [SerializeField] private string extraSelectionSlotLocaId = "ui_notice_extra_selection_slot";

        private static NoticeManager instance;

        public static NoticeManager Instance
        {
            get
            {
                // The true argument also finds a manager whose object is inactive.
                if (instance == null)
                    instance = FindObjectOfType<NoticeManager>(true);
                return instance;
            }
        }

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }

        /// <summary>
        /// The sprite comes from medalSprites by the ranking's value (1 = bronze ... 3 = gold).
        /// </summary>
        public void ShowMedalNotice(MapRanking ranking)
        {
            int index = (int)ranking;
            // With three sprites, a ranking of 3 falls outside the array, so the notice shows with
            // no sprite.
            Sprite sprite = index >= 0 && index < medalSprites.Length ? medalSprites[index] : null;
            // The notice id and the ranking's loca id are joined by a space into one string for
            // SetLoca.
            string text = $"{medalNoticeLocaId} {ranking.ToLocaId()}";
            ShowNotice(text, sprite, DefaultPosition());
        }

        public void ShowTierNotice(TierType tierType)
        {
            Tier tier = Configurations._configs.tiers.GetTierByType(tierType);
            // A tier type with no configured tier shows nothing.
            if (tier == null)
                return;
            ShowNotice($"{tierNoticeLocaId} {tier.TierLoca}", tier.Icon, DefaultPosition());
        }

        public void ShowDeckSelectionSlotNotice(RectTransform anchor)
        {
            ShowNotice(deckSelectionSlotLocaId, null, AnchorPosition(anchor));
        }

        public void ShowExtraSelectionSlotNotice(RectTransform anchor)
        {
            ShowNotice(extraSelectionSlotLocaId, null, AnchorPosition(anchor));
        }

        /// <summary>
        /// Waits slotNoticeDelay seconds so it does not cover the deck slot notice shown just
        /// before.
        /// </summary>
        public void ShowExtraSelectionSlotNoticeWithDelay(RectTransform anchor)
        {
            // StartCoroutine cannot run on an inactive object, so the notice is then shown at once
            // without the delay.
            if (gameObject.activeInHierarchy)
                StartCoroutine(ShowAfterDelay(slotNoticeDelay, () => ShowExtraSelectionSlotNotice(anchor)));
            else
                ShowExtraSelectionSlotNotice(anchor);
        }

        /// <summary>
        /// Shown over the map at the merged building's centre.
        /// </summary>
        public void ShowMergedBuildingNotice(MergedBuilding mergedBuilding, MergedBuildingFormationOnMap formationOnMap, Vector3 mergedBuildingCenterPosition)
        {
            if (mergedBuilding == null)
                return;
            // Without a main camera, the notice falls back to the container position.
            Vector3 position = Camera.main != null ? Camera.main.WorldToScreenPoint(mergedBuildingCenterPosition) : DefaultPosition();
            ShowNotice(mergedBuilding.MergedBuildingLoca, mergedBuilding.Image, position);
        }

        public void ShowRecyclingNoticeAtCard(BuildingType buildingType, int points)
        {
            ShowRecyclingNotice(Game.currentGame.gameMenu.GetBuildingButtonCardByType(buildingType), points);
        }

        public void ShowRecyclingNoticeAtCard(ExtraCardType cardType, int points)
        {
            ShowRecyclingNotice(Game.currentGame.gameMenu.GetExtraButtonCardByType(cardType), points);
        }

        private void ShowRecyclingNotice(CardButton cardButton, int points)
        {
            // A missing card, or a type with no card, puts the notice at the default position.
            Vector3 position = cardButton != null ? cardButton.transform.position : DefaultPosition();
            // For example, 5 points gives the text "+5", which goes through SetLoca like a loca
            // id.
            ShowNotice($"+{points}", null, position);
        }

        private void ShowNotice(string locaId, Sprite sprite, Vector3 position)
        {
            if (noticePrefab == null)
                return;

            SimpleTextAndImage notice = Instantiate(noticePrefab, noticeContainer != null ? noticeContainer : transform);
            notice.transform.position = position;
            notice.gameObject.SetActive(true);
            notice.SetLoca(locaId);
            notice.SetImage(sprite);
            // Each notice is its own object, and the delayed Destroy removes it; nothing is
            // pooled.
            Destroy(notice.gameObject, noticeDuration);
        }

        private Vector3 DefaultPosition()
        {
            return noticeContainer != null ? noticeContainer.position : transform.position;
        }

        private static Vector3 AnchorPosition(RectTransform anchor)
        {
            // A null anchor yields zero here, not DefaultPosition as elsewhere.
            return anchor != null ? anchor.position : Vector3.zero;
        }

        private IEnumerator ShowAfterDelay(float delay, System.Action show)
        {
            yield return new WaitForSeconds(delay);
            // If this object is deactivated or destroyed during the wait, the coroutine stops and
            // the notice never appears.
            show();
        }
    }
}
