/*
 * Base behaviour for a map selection button that sits on the same object as a Toggle. It keeps
 * unlock state, shows either a ranking row or a tier badge, and shows a highscore label. Each
 * setter updates the visuals, then rebuilds the configured layout transforms twice: once
 * immediately and once at the end of the frame. Initialize caches the Toggle and hooks
 * OnToggleValueChange, which subclasses can override.
 */
using System.Collections;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Loca;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace SelviNia.UI
{
    [RequireComponent(typeof(Toggle))]
    public class MapToggleButton : MonoBehaviour
    {
        /// <summary>
        /// Unlock flag and id as last passed to SetUnlocked, read back through IsSetUnlocked and
        /// UnlockID.
        /// </summary>
        protected bool isUnlocked;
        protected string unlockId = "";
        /// <summary>
        /// Ranking and tier exclude each other: SetRanking resets tier to None, and SetTier resets
        /// ranking to None.
        /// </summary>
        protected MapRanking mapRanking;
        protected TierType tier;

        //
        // Loca
        //
        [Header("Loca")]
        [SerializeField]
        protected string highscoreLocaId = "ui_map_highscore";

        //
        // UI references & co
        //
        [Header("UI references & co")]
        [SerializeField]
        protected TMPLocalization nameLoca;
        [SerializeField]
        protected Image mapIcon;

        [SerializeField]
        protected RectTransform lockedRect;

        [SerializeField]
        protected TMPLocalization highscoreLoca;

        [SerializeField, Tooltip("make sure to serialize them in the correct order 1->3")]
        protected Transform[] mapRankingTransforms;

        [SerializeField]
        protected GameObject tierContainer;
        [SerializeField, FormerlySerializedAs("tierIcon")]
        protected Image tierImage;
        [SerializeField]
        protected Image tierBackground;

        [SerializeField]
        protected Image backgroundImage;
        [SerializeField]
        protected Color lockedBackgroundColor;
        protected Color defaultBackgroundColor;

        public Toggle toggle;

        /// <summary>
        /// The whole list is passed to Helper.ForceRebuildLayouts on every RebuildLayout call.
        /// </summary>
        [Header("Layout"), SerializeField, Tooltip("Will be rebuild in this exact order!")]
        private List<RectTransform> forcedRebuildTransforms = new List<RectTransform>();

        //
        // Accessors
        //
        public bool IsSetUnlocked => isUnlocked;
        public string UnlockID => unlockId;

        //
        // Methods
        //
        protected void Initialize()
        {
            toggle = GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.onValueChanged.AddListener(OnToggleValueChange);
            }
            // Stores the background color as it is at initialization.
            defaultBackgroundColor = backgroundImage.color;
            RebuildLayout();
            RebuildLayoutAtEndOfFrame();
        }
        public virtual void SetUnlocked(bool unlocked, string unlockId)
        {
            // Sets clickability as well as the stored flag, so a locked button can't be toggled
            // unless a caller changes interactable afterwards.
            toggle.interactable = unlocked;
            isUnlocked = unlocked;
            this.unlockId = unlockId;
            RebuildLayout();
            RebuildLayoutAtEndOfFrame();
        }
        public void SetRanking(MapRanking mapRanking)
        {
            this.mapRanking = mapRanking;
            tier = TierType.None;
            for (int i = 0; i < mapRankingTransforms.Length; i++)
            {
                // Shows the first (int)mapRanking markers: a ranking that casts to 2 turns on
                // indices 0 and 1 and hides the rest, which is why the array order matters.
                mapRankingTransforms[i].gameObject.SetActive(i < (int)mapRanking);
            }
            tierImage.gameObject.SetActive(false);
            RebuildLayout();
            RebuildLayoutAtEndOfFrame();
        }
        public void SetTier(TierType reachedTier)
        {
            mapRanking = MapRanking.None;
            tier = reachedTier;
            for (int i = 0; i < mapRankingTransforms.Length; i++)
            {
                mapRankingTransforms[i].gameObject.SetActive(false);
            }

            // A None tier hides the whole tier container. Otherwise the icon and background color
            // come from the tier config, and either image may be absent.
            if (reachedTier != TierType.None)
            {
                Tier tierData = Configurations._configs.tiers.GetTierByType(reachedTier);
                if (tierImage != null)
                {
                    tierImage.sprite = tierData.Icon;
                    tierImage.gameObject.SetActive(true);
                }
                if (tierBackground != null)
                {
                    tierBackground.color = tierData.BackgroundColor;
                }
                tierContainer.gameObject.SetActive(true);
            }
            else
            {
                tierContainer.gameObject.SetActive(false);
            }

            RebuildLayout();
            RebuildLayoutAtEndOfFrame();
        }
        public void SetHighscore(int highscore)
        {

            // Zero or negative scores hide the label. A positive score passes the loca id and the
            // number joined by a space, so 1500 with the default id gives "ui_map_highscore 1500".
            if (highscore > 0)
            {
                highscoreLoca.SetLoca($"{highscoreLocaId} {highscore}");
                highscoreLoca.gameObject.SetActive(true);
            }
            else
            {
                highscoreLoca.gameObject.SetActive(false);
            }

            RebuildLayout();
            RebuildLayoutAtEndOfFrame();
        }
        /// <summary>
        /// Empty hook that runs on every value change of the toggle; subclasses override it to
        /// react.
        /// </summary>
        protected virtual void OnToggleValueChange(bool toggled)
        {

        }
        protected void RebuildLayoutAtEndOfFrame()
        {
            // Coroutines cannot start on an inactive object; the immediate rebuild covers that case.
            if (gameObject.activeInHierarchy)
                StartCoroutine(RebuildLayoutAtEndOfFrameCoroutine());
        }
        protected IEnumerator RebuildLayoutAtEndOfFrameCoroutine()
        {
            yield return new WaitForEndOfFrame();
            RebuildLayout();
        }
        protected void RebuildLayout()
        {
            Helper.ForceRebuildLayouts(forcedRebuildTransforms);
        }
    }
}
