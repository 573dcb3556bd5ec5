using System;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelviNia.UI
{
    /// <summary>
    /// Class for a preset control for a upcoming map type that allows to select a landscape type and ranking for the map of the respective type.
    /// </summary>
    public class MapPreset : MapToggleButton
    {
        [SerializeField]
        protected bool tintBackground;

        private Configs.Map mapConfig;
        private Action<Configs.Map> onPresetSelected;

        #region public functions

        /// <summary>
        /// Updates the loca and illustration of the preset depending on the given <paramref name="mapConfig"/> and the highscore of the given <paramref name="highscoreData"/>.
        /// </summary>
        /// <param name="mapConfig"></param>
        /// <param name="highscoreData"></param>
        public void Initialize(Configs.Map mapConfig, HighscoreEntryData highscoreData, Action<Configs.Map> onPresetSelected = null)
        {
            Initialize();

            InitializeMapConfig(mapConfig, onPresetSelected);

            // Highscore data whose ranking is Locked or lower is treated like missing data: the
            // preset shows Locked with a score of 0.
            if (highscoreData != null && highscoreData.ranking > MapRanking.Locked)
            {
                SetRanking(highscoreData.ranking);

                SetHighscore(highscoreData.highscore);
            }
            else
            {
                SetRanking(MapRanking.Locked);
                SetHighscore(0);
            }

            if (tintBackground)
            {
                backgroundImage.color = mapConfig.Color;
            }

            // The layout is rebuilt now and again at the end of the frame, so sizes that only
            // settle later in the frame are picked up too.
            RebuildLayout();
            RebuildLayoutAtEndOfFrame();
        }

        /// <summary>
        /// Updates the loca and illustration of the preset depending on the given <paramref name="mapConfig"/> and the highscore of the given <paramref name="tierHighscoreData"/>.
        /// </summary>
        /// <param name="mapConfig"></param>
        /// <param name="tierHighscoreData"></param>
        public void Initialize(Configs.Map mapConfig, TierHighscoreEntryData tierHighscoreData, Action<Configs.Map> onPresetSelected = null)
        {
            Initialize();

            InitializeMapConfig(mapConfig, onPresetSelected);

            if (tierHighscoreData != null)
            {
                // The null check here repeats the outer one, so the tier always comes from the
                // data at this point.
                TierType tier = tierHighscoreData != null ? tierHighscoreData.tier : TierType.None;
                SetTier(tier);
                SetHighscore(tierHighscoreData.highscore);
            }
            else
            {
                SetTier(TierType.None);
                SetHighscore(0);
            }

            // The tint needs mapConfig, so InitializeMapConfig must run before this.
            if (tintBackground)
            {
                backgroundImage.color = mapConfig.Color;
            }

            RebuildLayout();
            RebuildLayoutAtEndOfFrame();
        }

        /// <summary>
        /// Initializes the map config and its callback action.
        /// </summary>
        private void InitializeMapConfig(Configs.Map mapConfig, Action<Configs.Map> onPresetSelected)
        {
            this.mapConfig = mapConfig;
            this.onPresetSelected = onPresetSelected;

            nameLoca.SetLoca(mapConfig.Loca);
            mapIcon.sprite = mapConfig.MapIcon;
        }

        /// <summary>
        /// Returns whether this preset is unlocked or not.
        /// </summary>
        /// <param name="metaUniqueID"></param>
        /// <returns></returns>
        public bool IsUnlocked(string metaUniqueID)
        {
            // A preset with no unlock id is always unlocked.
            if (string.IsNullOrEmpty(metaUniqueID)) return true;
            // Only unlocked, if metaprogression says so
            return MetaProgression.IsObjectiveCompleted(metaUniqueID);
        }

        /// <summary>
        /// Sets this preset to unlocked or locked and saves it internally,
        /// </summary>
        /// <param name="unlocked"></param>
        public override void SetUnlocked(bool unlocked, string unlockId)
        {
            this.unlockId = unlockId;
            isUnlocked = unlocked;

            RebuildLayout();
            RebuildLayoutAtEndOfFrame();

            mapIcon.gameObject.SetActive(unlocked);
            lockedRect.gameObject.SetActive(!unlocked);

            if (unlocked)
            {
                // Needs mapConfig to be set when tinting is on, so Initialize must run before
                // this.
                backgroundImage.color = tintBackground ? mapConfig.Color : defaultBackgroundColor;
            }
            else
            {
                backgroundImage.color = lockedBackgroundColor;
            }
        }

        #endregion

        #region callbacks

        /// <summary>
        /// Logic when the toggle is changed.
        /// </summary>
        /// <param name="toggled"></param>
        protected override void OnToggleValueChange(bool toggled)
        {
            // fire the callback only when toggled on
            if (toggled)
            {
                Select();
            }
        }

        /// <summary>
        /// Callback to update the preiew map config on selection.
        /// </summary>
        public void Select()
        {
            // Updates the config preview
            onPresetSelected?.Invoke(mapConfig);
        }

        #endregion
    }
}
