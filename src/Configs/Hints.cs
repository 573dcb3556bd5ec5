using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.Configs
{
    /// <summary>
    /// Hints config: the hint settings in the order hints are created, and the tooltip panel
    /// prefab used when the scene has none.
    /// </summary>
    [Serializable]
    public class Hints
    {
        [SerializeField] private List<GameEventSetting> settings = new List<GameEventSetting>();
        [SerializeField] private List<PrefabComponentData> tooltipPrefab = new List<PrefabComponentData>();

        [NonSerialized] private GameObject tooltipTemplate;

        public List<GameEventSetting> GetAllSettings()
        {
            return settings;
        }

        /// <summary>
        /// Null when no tooltip prefab is configured.
        /// </summary>
        public GameObject GetTooltipPrefab()
        {
            if (tooltipTemplate == null && tooltipPrefab != null && tooltipPrefab.Count > 0)
            {
                tooltipTemplate = PrefabComponentData.Build("HintTooltipPanel", tooltipPrefab);
            }
            return tooltipTemplate;
        }
    }
}
