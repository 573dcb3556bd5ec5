using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace SelviNia.Utilities
{
    /// <summary>
    /// Awaitable delays driven by the player loop (unscaled game time, so a pause does not hold
    /// them), and the guards for async code that may outlive the application.
    /// </summary>
    public static class TaskHelper
    {
        private static bool isQuitting;

        /// <summary>
        /// True from OnApplicationQuit on, for as long as that run's objects live.
        /// </summary>
        private static bool IsQuitting => isQuitting && DelayRunner.Alive;

        /// <summary>
        /// Completes on the first frame at least seconds of unscaled time later. Zero or less
        /// completes at once.
        /// </summary>
        public static Task DelayTask(float seconds)
        {
            if (seconds <= 0f)
            {
                return Task.CompletedTask;
            }
            if (IsQuitting)
            {
                return Task.FromCanceled(new System.Threading.CancellationToken(true));
            }
            TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>();
            DelayRunner.Get().Add(Time.unscaledTime + seconds, completion);
            return completion.Task;
        }

        /// <summary>
        /// Awaits the task, then stops the caller with a cancellation when the application is
        /// quitting, so the rest of an async method does not run on destroyed objects.
        /// </summary>
        public static async Task WaitOrCancel(this Task task)
        {
            await task;
            if (IsQuitting)
            {
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// For tasks nobody awaits: their exceptions are logged instead of lost. Cancellations
        /// stay silent.
        /// </summary>
        public static async Task LogExceptions(this Task task)
        {
            try
            {
                await task;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private class DelayRunner : MonoBehaviour
        {
            private static DelayRunner instance;
            private readonly List<KeyValuePair<float, TaskCompletionSource<bool>>> delays =
                new List<KeyValuePair<float, TaskCompletionSource<bool>>>();

            public static bool Alive => instance != null;

            public static DelayRunner Get()
            {
                if (instance == null)
                {
                    isQuitting = false;
                    GameObject runnerObject = new GameObject(nameof(TaskHelper));
                    DontDestroyOnLoad(runnerObject);
                    instance = runnerObject.AddComponent<DelayRunner>();
                }
                return instance;
            }

            public void Add(float endTime, TaskCompletionSource<bool> completion)
            {
                delays.Add(new KeyValuePair<float, TaskCompletionSource<bool>>(endTime, completion));
            }

            private void Update()
            {
                // Due delays are taken out first: a continuation may add new delays to the list.
                float now = Time.unscaledTime;
                List<TaskCompletionSource<bool>> due = null;
                for (int i = delays.Count - 1; i >= 0; i--)
                {
                    if (delays[i].Key <= now)
                    {
                        (due ??= new List<TaskCompletionSource<bool>>()).Insert(0, delays[i].Value);
                        delays.RemoveAt(i);
                    }
                }
                if (due != null)
                {
                    for (int i = 0; i < due.Count; i++)
                    {
                        due[i].TrySetResult(true);
                    }
                }
            }

            private void OnApplicationQuit()
            {
                isQuitting = true;
                for (int i = 0; i < delays.Count; i++)
                {
                    delays[i].Value.TrySetCanceled();
                }
                delays.Clear();
            }
        }
    }
}
