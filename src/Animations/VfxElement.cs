/*
 * Serializable pair of a string id and a VisualEffect reference.
 */
using System;
using UnityEngine.VFX;

namespace SelviNia.Animations
{
    [Serializable]
    public struct VfxElement
    {
        public string id;
        public VisualEffect effect;
    }
}
