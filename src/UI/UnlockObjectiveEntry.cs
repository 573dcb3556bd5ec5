/*
 * Shows one objective's description and progress as localized text, then rebuilds the listed
 * layouts so their sizes follow the new text. The same text is rebuilt whenever the language
 * changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SelviNia.Loca;
using SelviNia.Utilities;
using SelviNia.Objectives;
using SelviNia.Settings;

namespace SelviNia.UI
{
    public class UnlockObjectiveEntry : MonoBehaviour
    {
        [SerializeField] private TMPLocalization locaText;
        /// <summary>
        /// These are rebuilt in list order after every text change.
        /// </summary>
        [SerializeField] [Tooltip("Will be rebuild in this exact order!")] protected List<RectTransform> forcedRebuildTransforms = new();
        [SerializeField] private Image image;

        private DisplayedObjective objective;

        private void OnDestroy()
        {
            CurrentSettings.languageChangeEvent -= UpdateLoca;
        }

        private void UpdateLoca()
        {
            // Composed the same way as in SetObjective, from the objective's current description
            // and progress.
            string text = objective.GetDesciption + " " + objective.GetProgressDisplay;
            locaText.SetLoca(text);

            Helper.ForceRebuildLayouts(forcedRebuildTransforms);
        }

        /// <summary>
        /// Returns the text it set and subscribes UpdateLoca to language changes; OnDestroy removes
        /// that subscription.
        /// </summary>
        public string SetObjective(DisplayedObjective objective)
        {
            this.objective = objective;

            string text = this.objective.GetDesciption + " " + this.objective.GetProgressDisplay;
            locaText.SetLoca(text);

            Helper.ForceRebuildLayouts(forcedRebuildTransforms);

            CurrentSettings.languageChangeEvent += UpdateLoca;
            return text;
        }
    }
}
