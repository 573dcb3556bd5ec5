/*
 * Abstract base for serialized counter settings that carry an inspector-set active flag; CanCreate
 * allows creation unless a subclass overrides it.
 */
using UnityEngine;

namespace SelviNia.Objectives
{
    public abstract class CounterParameter
    {
        [SerializeField]
        private bool active = false;

        public bool Active { get => active; set => active = value; }

        public virtual bool CanCreate()
        {
            return true;
        }
    }
}
