using System;
using UnityEngine;

namespace SelviNia.EntitySystem
{
    /// <summary>
    /// The entities config (asset Entities in Resources): the entity amount levels offered in the
    /// settings, one per entity quality level. Spawner nodes read their entity settings from it.
    /// </summary>
    [CreateAssetMenu(fileName = "Entities", menuName = "SelviNia/Configs/Entities")]
    public class Entities : ScriptableObject
    {
        [Serializable]
        public class AmountSetting
        {
            [SerializeField] private string locaID = string.Empty;
            [SerializeField] private int qualityLevel;

            public string LocaID => locaID;

            public bool IsQualityLevel(int level)
            {
                return qualityLevel == level;
            }
        }

        [SerializeField] private AmountSetting[] amountQualitySettings = new AmountSetting[0];

        /// <summary>
        /// Ordered by quality level, so an index is also a level.
        /// </summary>
        public AmountSetting[] GetAmountQualitySettings()
        {
            return amountQualitySettings;
        }
    }
}
