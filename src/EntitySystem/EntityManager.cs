using UnityEngine;

namespace SelviNia.EntitySystem
{
    /// <summary>
    /// Keeps the entity quality level that the settings choose; it decides how many entities the
    /// spawner nodes bring onto the map.
    /// </summary>
    public static class EntityManager
    {
        public static int EntityQualityLevel { get; private set; }

        public static void UpdateEntityQuality(int level)
        {
            EntityQualityLevel = level;
            Debug.LogFormat("ENTITIES: quality level {0}", level);
        }
    }
}
