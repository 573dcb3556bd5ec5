/*
 * Serializable pair of a string id and a GameObject reference.
 */
using System;
using UnityEngine;

namespace SelviNia.Animations
{
    [Serializable]
    public struct VfxObject
    {
        public string id;
        public GameObject gameobject;
    }
}
