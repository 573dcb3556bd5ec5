using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.Configs.Objectives
{
    /// <summary>
    /// Objectives config: every objective setting and the sound played when a map goal completes.
    /// </summary>
    [Serializable]
    public class ObjectiveSettings
    {
        [SerializeField] private List<ObjectiveSetting> settings = new List<ObjectiveSetting>();
        [SerializeField] private AudioClip completedAudioClip;
        [SerializeField] private float completedVolume = 1f;

        [NonSerialized] private List<GameEventSetting> allSettings;

        /// <summary>
        /// Null for an unknown id.
        /// </summary>
        public ObjectiveSetting GetSettingByID(string id)
        {
            for (int i = 0; i < settings.Count; i++)
            {
                if (settings[i].GetID == id)
                {
                    return settings[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The same list on every call, in config order.
        /// </summary>
        public List<GameEventSetting> GetAllSettings()
        {
            if (allSettings == null || allSettings.Count != settings.Count)
            {
                allSettings = new List<GameEventSetting>(settings);
            }
            return allSettings;
        }

        public AudioClip GetCompletedAudioClip()
        {
            return completedAudioClip;
        }

        public float GetCompletedVolume()
        {
            return completedVolume;
        }
    }
}
