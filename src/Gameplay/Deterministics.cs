/*
 * Stores an enum as a plain int beside a count, so any enum type fits.
 */
using System;
using SelviNia.Configs;

namespace SelviNia.Gameplay
{
    [Serializable]
    public struct Deterministics
    {
        public int enumValue;
        public int count;
    }
}
