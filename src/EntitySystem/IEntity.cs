/*
 * Contract for a game entity that carries a transform, an animator, a component list, a start
 * node, life and speed state, and a state machine accessor.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using UnityEngine;

namespace SelviNia.EntitySystem
{
    public interface IEntity
    {
        IMetaNode InitialNode { get; set; }
        List<IEntityComponent> Components { get; set; }
        EntityConfigData EntityConfigData { get; }
        Transform Transform { get; set; }
        Animator Animator { get; set; }

        bool Alive { get; set; }
        bool Empty { get; set; }
        float MoveSpeed { get; set; }

        T GetComponent<T>() where T : IEntityComponent;
        IFSM GetStateMachine();
        bool TryTriggerAnimation(NodeBehaviorType behaviorType, float animationSpeed = 1);
        void Kill();
        void Destroy();
        /// <summary>
        /// Returns an IEntity rather than void, matching the component and state OnUpdate
        /// signatures that also return the entity.
        /// </summary>
        IEntity Update(int index);
        void PlayClickAction();
    }
}
