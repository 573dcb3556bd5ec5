/*
 * A spawner contract giving a parent Transform, a HasCustomSettings flag, and custom config data
 * built from an Entities argument.
 */
using SelviNia.Configs;
using UnityEngine;

namespace SelviNia.EntitySystem
{
    public interface ISpawnerNode
    {
        bool HasCustomSettings { get; }

        EntityConfigData GetCustomConfigData(Entities entities);
        Transform GetParent();
    }
}
