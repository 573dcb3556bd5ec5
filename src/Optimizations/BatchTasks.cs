/*
 * Provides two BatchTask kinds. One applies an action to a GameObject stored at construction. The
 * other runs nothing and only adds one fixed-update wait to an operation.
 */
using System;
using UnityEngine;

namespace SelviNia.Optimizations
{
    public class GameObjectBatchTask : BatchTask
    {
        Action<GameObject> task;
        GameObject gameObject;
        BatchOperation.BatchTaskType type = BatchOperation.BatchTaskType.WaitForFixedUpdate;

        public GameObjectBatchTask()
        {

        }

        public GameObjectBatchTask(Action<GameObject> task, GameObject gameObject, BatchOperation.BatchTaskType type = BatchOperation.BatchTaskType.WaitForFixedUpdate)
        {
            this.task = task;
            this.gameObject = gameObject;
            this.type = type;
        }

        public override void Invoke()
        {
            // The GameObject captured in the constructor is passed to the action.
            task?.Invoke(gameObject);
        }

        public override BatchOperation.BatchTaskType GetBatchTaskType()
        {
            return type;
        }
    }

    /// <summary>
    /// ObjectPoolConfig puts one of these in front of each real task. The operation then waits one
    /// fixed update for this task and another for the real one, so the real work runs two fixed
    /// updates after the start.
    /// </summary>
    public class WaitForFixedUpdateBatchTask : BatchTask
    {
        public override void Invoke()
        {
        }

        public override BatchOperation.BatchTaskType GetBatchTaskType()
        {
            return BatchOperation.BatchTaskType.WaitForFixedUpdate;
        }
    }
}
