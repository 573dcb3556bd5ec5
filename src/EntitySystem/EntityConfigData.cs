using System;

namespace SelviNia.EntitySystem
{
    /// <summary>
    /// Settings of one kind of entity (a creature moved over meta nodes); a spawner node may
    /// give its own.
    /// </summary>
    [Serializable]
    public class EntityConfigData
    {
    }
}
