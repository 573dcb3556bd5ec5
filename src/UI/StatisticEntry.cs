/*
 * Shows one statistic as a localized label and a value string, with an optional tooltip. SetValues
 * keeps the last loca id and value and updates a text component only when its input changed, then
 * rebuilds the listed layouts once if anything changed.
 */
using System.Collections.Generic;
using SelviNia.Loca;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;

namespace SelviNia.UI
{
    public class StatisticEntry : MonoBehaviour
    {
        [SerializeField]
        private List<RectTransform> rebuildTransforms = new List<RectTransform>();
        [SerializeField]
        private TMPLocalization statsLoca = null;
        [SerializeField]
        private TextMeshProUGUI valueField = null;
        [SerializeField]
        private TooltipTrigger tooltipTrigger = null;

        private string locaID = string.Empty;
        private string value = string.Empty;

        public void SetValues(string statsLocaId, string value, LocaTag[] styleTags)
        {
            bool layoutRebuildNeeded = false;

            // statsLocaId must not be null because Equals is called on it. Style tags are applied
            // only together with a new id.
            if (statsLocaId.Equals(locaID) == false)
            {
                layoutRebuildNeeded = true;
                locaID = statsLocaId;
                statsLoca.SetLoca(statsLocaId, styleTags);
            }
            if (this.value != value)
            {
                layoutRebuildNeeded = true;
                this.value = value;
                valueField.text = value;
            }

            if (layoutRebuildNeeded)
            {
                Helper.ForceRebuildLayouts(rebuildTransforms);
            }
        }

        public void SetTooltip(string locaID, bool state)
        {
            // A null or empty id always hides the tooltip. Otherwise state sets visibility, and
            // the id is applied even when the tooltip is hidden.
            if (string.IsNullOrEmpty(locaID))
            {
                tooltipTrigger.gameObject.SetActive(false);
                return;
            }

            tooltipTrigger.gameObject.SetActive(state);
            tooltipTrigger.OverrideLocaId(locaID);
        }
    }
}
