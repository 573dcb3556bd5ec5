/*
 * Calls onDestroy with the stored placeable when this component is destroyed; Unity also adds the
 * required collider and rigidbody.
 */
using System;
using UnityEngine;

namespace SelviNia.Gameplay
{
    [RequireComponent(typeof(Collider))]
    [RequireComponent(typeof(Rigidbody))]
    public class Collidable : MonoBehaviour
    {
        [HideInInspector]
        public Placeable placeable;
        public Action<Placeable> onDestroy;

        private void OnDestroy()
        {
            onDestroy?.Invoke(placeable);
        }
    }
}
