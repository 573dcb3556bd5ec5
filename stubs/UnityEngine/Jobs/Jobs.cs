// Stand-in for Unity's job system (Unity.Jobs, UnityEngine.Jobs): jobs run at once on the calling thread. Not the real engine.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Jobs
{
    // A job is run when it is scheduled, so a handle is always complete.
    public struct JobHandle
    {
        public bool IsCompleted
        {
            get { return true; }
        }

        public void Complete()
        {
        }
    }
}

namespace UnityEngine.Jobs
{
    using Unity.Jobs;

    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }

    // Reads and writes the world position and rotation of one transform of the array.
    public struct TransformAccess
    {
        private readonly Transform transform;

        internal TransformAccess(Transform transform)
        {
            this.transform = transform;
        }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }
    }

    public struct TransformAccessArray : System.IDisposable
    {
        private List<Transform> transforms;

        public TransformAccessArray(int capacity, int desiredJobCount = -1)
        {
            transforms = new List<Transform>(capacity);
        }

        public bool isCreated
        {
            get { return transforms != null; }
        }

        public int length
        {
            get { return transforms.Count; }
        }

        public void Add(Transform transform)
        {
            transforms.Add(transform);
        }

        public void Dispose()
        {
            transforms = null;
        }

        internal void Run<T>(ref T jobData) where T : struct, IJobParallelForTransform
        {
            for (int i = 0; i < transforms.Count; i++)
            {
                // Destroyed transforms are skipped, as the engine does with invalid entries.
                if (transforms[i] != null)
                {
                    jobData.Execute(i, new TransformAccess(transforms[i]));
                }
            }
        }
    }

    public static class IJobParallelForTransformExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, TransformAccessArray transforms, JobHandle dependsOn = default(JobHandle)) where T : struct, IJobParallelForTransform
        {
            dependsOn.Complete();
            transforms.Run(ref jobData);
            return default(JobHandle);
        }
    }
}
