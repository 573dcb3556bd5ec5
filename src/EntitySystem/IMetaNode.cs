/*
 * A map node with an id, behavior type, hash code, world position and occupancy flag, alongside
 * Take and Release calls and access to its FSM state and state id.
 */
using SelviNia.Configs;
using UnityEngine;

namespace SelviNia.EntitySystem
{
    public interface IMetaNode
    {
        int ID { get; set; }
        NodeBehaviorType BehaviorType { get; set; }
        int HashCode { get; set; }
        bool IsOccupied { get; set; }
        Vector3 WorldPosition { get; set; }

        void Take();
        void Release();

        IFSMState GetState();
        int GetStateID();
    }
}
