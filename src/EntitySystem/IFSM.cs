/*
 * State machine contract that switches an entity's state to a given state or without one, and
 * supplies its next target position.
 */
using UnityEngine;

namespace SelviNia.EntitySystem
{
    public interface IFSM
    {
        void OnChangeState<T>(T newState, IEntity entity) where T : IFSMState;
        void OnChangeState(IEntity entity);

        Vector3 GetNextTarget(IEntity entity);
        IFSMState GetNodeBehaviorState(IEntity entity);
    }
}
