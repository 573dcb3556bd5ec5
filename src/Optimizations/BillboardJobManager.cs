/*
 * Turns every registered transform toward the main camera each frame using a parallel transform
 * job. The managed list is copied into a TransformAccessArray, and that array is disposed and
 * rebuilt on every add and remove. Before initialization only the list changes. Initialization
 * waits for the game's initialization event and then one more frame, reads Camera.main, and builds
 * the array.
 */
using System.Collections;
using System.Collections.Generic;
using SelviNia.Gameplay;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;

namespace SelviNia.Optimizations
{
    public struct BillboardJob : IJobParallelForTransform
    {
        public Vector3 cameraPosition;

        public void Execute(int index, TransformAccess transform)
        {
            // LookRotation points the transform's forward axis at the camera. For example, with
            // the camera at (0,10,0) and an element at the origin, forward points straight up.
            Vector3 toCamera = cameraPosition - transform.position;
            transform.rotation = Quaternion.LookRotation(toCamera);
        }
    }

    public class BillboardJobManager : MonoBehaviour
    {
        public static BillboardJobManager Instance { get; private set; }

        private Transform cameraTransform;
        private bool initialized;
        private List<Transform> transformElements = new List<Transform>();
        private TransformAccessArray jobElements;

        private void Awake()
        {
            Instance = this;
            // Game.currentGame must already exist when this Awake runs.
            Game.currentGame.onGameInitializationComplete += Initialize;
        }

        private void Initialize()
        {
            // Unsubscribes first, so a later raise of the event does not run initialization again.
            Game.currentGame.onGameInitializationComplete -= Initialize;
            StartCoroutine(DelayedInitialization());
        }

        private IEnumerator DelayedInitialization()
        {
            yield return null;
            cameraTransform = Camera.main.transform;

            initialized = true;

            CreateJobArray();
        }


        private void OnDestroy()
        {
            // The native array must be disposed here, because it is not released with the
            // MonoBehaviour.
            TryDisposeJobArray();
            Instance = null;
        }

        /// <summary>
        /// Ignored when no manager exists. List.Add keeps duplicates, so adding the same transform
        /// twice gives it two entries, and Remove takes out only one of them.
        /// </summary>
        public static void AddElement(Transform transform)
        {
            if (Instance == null)
            {
                return;
            }

            Instance.transformElements.Add(transform);
            Instance.CreateJobArray();
        }

        public static void RemoveElement(Transform transform)
        {
            if (Instance == null)
            {
                return;
            }

            Instance.transformElements.Remove(transform);
            Instance.CreateJobArray();
        }

        private void Update()
        {
            if(!initialized)
            {
                return;
            }

            LookAtCamera();
        }

        private void LookAtCamera()
        {
            if (transformElements.Count == 0 || cameraTransform == null)
            {
                return;
            }

            BillboardJob job = new BillboardJob
            {
                cameraPosition = cameraTransform.position
            };

            JobHandle jobHandle = job.Schedule(jobElements);
            // Complete blocks until every rotation is written, so the new rotations are applied
            // within this Update.
            jobHandle.Complete();
        }

        private void CreateJobArray()
        {
            if(!initialized)
            {
                return;
            }

            TryDisposeJobArray();

            // The array is rebuilt in full, so each add or remove costs time in proportion to the
            // list size.
            jobElements = new TransformAccessArray(transformElements.Count);
            for (int i = 0; i < transformElements.Count; i++)
            {
                jobElements.Add(transformElements[i]);
            }
        }

        private void TryDisposeJobArray()
        {
            // The isCreated check lets this run before the array was ever built, for example when
            // the object is destroyed before initialization.
            if (jobElements.isCreated)
            {
                jobElements.Dispose();
            }
        }
    }
}
