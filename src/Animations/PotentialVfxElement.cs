/*
 * A serializable inspector entry that holds either a VisualEffect or a GameObject with particle
 * systems, chosen by one flag, plus start and stop chances clamped to 0..1.
 */
using MyBox;
using System;
using SelviNia.Configs;
using SelviNia.Optimizations;
using UnityEngine;
using UnityEngine.VFX;

namespace SelviNia.Animations
{
    [Serializable]
    public struct PotentialVfxElement
    {
        public string id;

        public bool useParticleSystemsInstead;

        /// <summary>
        /// The true argument inverts the check, so this shows only while useParticleSystemsInstead
        /// is off.
        /// </summary>
        [ConditionalField(nameof(useParticleSystemsInstead), true)]
        public VisualEffect effect;
        [ConditionalField(nameof(useParticleSystemsInstead))]
        public GameObject objectWithParticleSystems;

        [Range(0, 1)] public float startChance;
        [Range(0, 1)] public float stopChance;

        /// <summary>
        /// Private and without SerializeField, so Unity does not save these two fields.
        /// </summary>
        private Vector3 effectLocalPosition;
        private ObjectPoolConfig poolConfig;
    }
}
