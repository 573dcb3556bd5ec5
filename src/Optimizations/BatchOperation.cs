/*
 * Runs a list of BatchTask items one at a time so the work is spread over time. It runs either as
 * a coroutine hosted on the Batcher singleton or as a chain of async calls. Each task's type sets
 * the wait before that task runs. In coroutine mode the wait is none, one frame or one fixed
 * update. In async mode it is none or a fixed 0.033 s. Progress rises as index divided by
 * targetCount. Tasks can be inserted at the current position during a run, and Restart runs every
 * task again from the first one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelviNia.Utilities;
using UnityEngine;
using static SelviNia.Optimizations.BatchOperation;

namespace SelviNia.Optimizations
{
    /// <summary>
    /// The parameterless constructor leaves the action null, so Invoke then does nothing.
    /// </summary>
    public class BatchBasicTask : BatchTask
    {
        Action task;
        BatchTaskType type = BatchTaskType.WaitForFixedUpdate;
        public BatchBasicTask()
        {

        }

        public BatchBasicTask(Action task, BatchTaskType type = BatchTaskType.WaitForFixedUpdate)
        {
            this.task = task;
            this.type = type;
        }

        public override void Invoke()
        {
            task?.Invoke();
        }

        public override BatchTaskType GetBatchTaskType()
        {
            return type;
        }
    }

    [Serializable]
    public class BatchOperation
    {
        public enum BatchTaskType
        {
            Immediate,
            WaitForUpdate,
            WaitForFixedUpdate,
        }

        /// <summary>
        /// Start has no branch for the third value, so choosing it only sets Started.
        /// </summary>
        public enum BatchOperationExecutionType
        {
            Coroutine,
            Async,
            Induvidual_NOTSUPORTEDYET,
        }
        BatchOperationExecutionType batchOperationExecutionType;

        /// <summary>
        /// Defaults to WaitForUpdate and can only be read from outside. Nothing in this class
        /// changes it or uses it for scheduling.
        /// </summary>
        private BatchTaskType type = BatchTaskType.WaitForUpdate;
        public BatchTaskType Type
        {
            get { return type; }
        }

        List<BatchTask> batchTasks;
        Action onComplete;

        /// <summary>
        /// 0 to 1. The completion of the batch operation.
        /// </summary>
        public float Progress { get; private set; }
        /// <summary>
        /// True only once Progress is exactly 1. Both completion paths set it to 1 directly.
        /// </summary>
        public bool IsDone
        {
            get
            {
                if (Progress == 1)
                {
                    return true;
                }

                return false;
            }
        }

        public bool Started { get; private set; }

        /// <summary>
        /// index is the next task to run, and targetCount is where a run stops. The coroutine
        /// handle is kept so Restart can stop a run.
        /// </summary>
        int index;
        int targetCount;
        Coroutine coroutine;

        public BatchOperation()
        {

        }

        public BatchOperation(List<BatchTask> batchTasks, Action onComplete = null, BatchOperationExecutionType batchOperationExecutionType = BatchOperationExecutionType.Coroutine)
        {
            this.batchTasks = batchTasks;
            this.onComplete = onComplete;
            this.batchOperationExecutionType = batchOperationExecutionType;

            // The count is taken once here; InsertNewAtCurrentIndex raises it for each inserted
            // task, so the last tasks still run.
            targetCount = this.batchTasks.Count;
        }

        public void InsertNewAtCurrentIndex(BatchTask batchTask)
        {
            // The new task runs next. For example, with 5 tasks and index 2, it becomes task 2,
            // the old task 2 moves to 3, and targetCount becomes 6.
            batchTasks.Insert(index, batchTask);
            targetCount++;
        }

        public void Start()
        {
            Started = true;
            switch (batchOperationExecutionType)
            {
                case BatchOperationExecutionType.Coroutine:
                    StartBatchRoutine();
                    break;
                case BatchOperationExecutionType.Async:
                    StartAsync();
                    break;
            }
        }

        /// <summary>
        /// Returns false when there is no Batcher. Otherwise it stops a running coroutine and
        /// starts over from the first task, so tasks that already ran run again.
        /// </summary>
        public bool Restart()
        {
            if(Batcher.Instance == null)
            {
                return false;
            }

            index = 0;
            Progress = 0;
            if (coroutine != null)
            {
                Batcher.Instance.StopCoroutine(coroutine);
            }
            Start();
            return true;
        }

        #region Async
        private void StartAsync()
        {
            TaskHelper.WaitOrCancel(OptimizeAsync());
        }

        private async Task OptimizeAsync()
        {
            // An empty batch completes at once instead of indexing a task that does not exist.
            if (index >= targetCount)
            {
                onComplete?.Invoke();
                Progress = 1;
                return;
            }

            // In async mode, WaitForUpdate and WaitForFixedUpdate both wait the same 0.033 s.
            if (batchTasks[index].GetBatchTaskType() != BatchTaskType.Immediate)
            {
                await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(0.033f));
            }

            batchTasks[index].Invoke();
            index++;
            // For example, after 3 of 4 tasks, Progress is 0.75.
            Progress = (float)index / targetCount;

            if (index < targetCount)
            {
                // Each step is a new call that is not awaited. When the last task finishes,
                // onComplete runs before Progress is set to 1, so IsDone is still false inside the
                // callback in async mode.
                OptimizeAsync();
            }
            else
            {
                onComplete?.Invoke();
                Progress = 1;
            }
        }
        #endregion Async

        #region Coroutine
        void StartBatchRoutine()
        {
            // The coroutine runs on Batcher.Instance, so Unity stops it if that object is disabled
            // or destroyed.
            coroutine = Batcher.Instance.StartCoroutine(BatchRoutine());
        }

        private IEnumerator BatchRoutine()
        {
            // Runs by index, so an empty task list skips the loop and onComplete runs at once.
            while (index < targetCount)
            {
                BatchTaskType batchTaskType = batchTasks[index].GetBatchTaskType();

                // WaitForFixedUpdate waits until after the next physics step, and WaitForUpdate
                // waits one frame. Immediate tasks run in the same frame as the task before them.
                switch (batchTaskType)
                {
                    case BatchTaskType.WaitForFixedUpdate:
                        yield return new WaitForFixedUpdate();
                        break;
                    case BatchTaskType.WaitForUpdate:
                        yield return null;
                        break;
                    default:
                        break;
                }

                batchTasks[index].Invoke();
                index++;
                Progress = (float)index / targetCount;
            }

            // Here Progress becomes 1 before onComplete, so the callback sees IsDone as true.
            Progress = 1;
            onComplete?.Invoke();
        }
        #endregion Coroutine
    }
}
