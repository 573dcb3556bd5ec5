/*
 * Serializable pair of an ExtraCardType and an integer count.
 */
using SelviNia.Configs;
using UnityEngine;

namespace SelviNia.Gameplay
{
    [System.Serializable]
    public struct ExtraCount
    {
        public ExtraCardType extraType;
        public int count;
    }
}
