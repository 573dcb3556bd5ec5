/*
 * Serializable quality preset holding a qualityLoca string, an integer level and a post-processing
 * VolumeProfile.
 */
using System;
using UnityEngine.Rendering;

namespace SelviNia.Settings
{
    [Serializable]
    public struct GraphicQuality
    {
        public string qualityLoca;
        public int qualityLevel;
        public VolumeProfile ppVolume;
    }
}
