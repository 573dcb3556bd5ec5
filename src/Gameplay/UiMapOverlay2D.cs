/*
 * Creates one UI element for every regular hex cell, parented under a canvas, and keeps each
 * element at its cell's projected screen position. Positions are recomputed every frame in which
 * the overlay is active and the map camera is moving, and once more whenever the overlay is
 * enabled. With useMultithreading, a parallel transform job projects cached world positions
 * straight into the element transforms and is completed in LateUpdate. Otherwise, each visible
 * element is projected on the main thread. CreateOverlay's order matters: elements need the
 * canvas, and the job arrays are built from the finished element dictionary.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Map;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// Map overlay that has a single UI element for each hex cell 
    /// but those elements are attached to a Canvas.
    /// </summary>
    public class UiMapOverlay2D : MapOverlay
    {
        /// <summary>
        /// Projects world positions to pixel coordinates using the combined projection and view
        /// matrix. Index i addresses transform i in the TransformAccessArray and entry i of
        /// positionArray, so both must stay index-aligned.
        /// </summary>
        public struct ScreenSpaceElementPositionJob : IJobParallelForTransform
        {
            public Matrix4x4 mat;

            public float width;
            public float height;

            public NativeArray<Vector3> positionArray;

            public void Execute(int index, TransformAccess transform)
            {
                Vector4 vec4 = mat * new Vector4(positionArray[index].x, positionArray[index].y, positionArray[index].z, 1f);

                // A zero w would divide by zero, so the element is placed at the origin instead.
                if (vec4.w == 0)
                {
                    transform.position = Vector3.zero;
                    return;
                }

                // Maps the normalized range -1..1 to 0..width. For example, x/w = 0 with width
                // 1920 gives 960, and x/w = -1 gives 0.
                vec4.x = (vec4.x / vec4.w + 1.0f) * 0.5f * width;
                vec4.y = (vec4.y / vec4.w + 1.0f) * 0.5f * height;

                // The z written is the cell's world z, not a screen depth.
                transform.position = new Vector3(vec4.x, vec4.y, positionArray[index].z);
            }
        }

        /// <summary>
        /// Assigned to the created canvas's sortingOrder.
        /// </summary>
        [SerializeField]
        private int sortOrder = 1;

        /// <summary>
        /// The instantiated prefab must carry a Canvas and a CanvasGroup, and must have at least
        /// one child to hold the elements.
        /// </summary>
        [SerializeField]
        private GameObject canvasPrefab;

        [SerializeField]
        private GameObject elementPrefab;

        /// <summary>
        /// This flag chooses between the job path and the main-thread path. It also decides whether
        /// UpdateJobArrayAtIndex writes anything and whether LateUpdate completes the job.
        /// </summary>
        [SerializeField]
        protected bool useMultithreading = true;

        protected Canvas                            canvas;
        protected Transform                         canvasTransform;
        protected CanvasGroup                       canvasGroup;

        /// <summary>
        /// Keyed by cell, with one element for each cell that passes the creation filter.
        /// </summary>
        protected Dictionary<HexCell, IOverlayCell> elements = new Dictionary<HexCell, IOverlayCell>();

        protected Camera                            mainCamera;
        private HexMapCamera                        hexMapCamera;

        /// <summary>
        /// jobElements and cellWorldPositions share indices, assigned in CreateJobArray. jobHandle
        /// chains each newly scheduled job after the previous one.
        /// </summary>
        protected TransformAccessArray              jobElements;
        protected NativeArray<Vector3>              cellWorldPositions;
        private JobHandle                           jobHandle;

        //---------------------------------------------------------------------
        // CREATION
        //---------------------------------------------------------------------

        public override void CreateOverlay(Transform parent, RectTransform buttonContainer)
        {
            base.CreateOverlay(parent, buttonContainer);

            CreateCanvas();
            SetReferences();
            CreateElements();
            CreateJobArray();

            TryActivateByDefault();
        }

        public override void OnOverlayEnable()
        {
            // While hidden, enable and disable requests are ignored entirely, and no base state
            // changes.
            if (IsHidden)
            {
                return;
            }

            base.OnOverlayEnable();

            canvasGroup.alpha = 1f;

            // Forces a position update, because the camera may have moved while the overlay was
            // disabled and not updating.
            OnUpdate(true);
        }

        public override void OnOverlayDisable()
        {
            if (IsHidden)
            {
                return;
            }

            base.OnOverlayDisable();

            canvasGroup.alpha = 0;
        }

        public override void Hide(bool state)
        {
            base.Hide(state);

            // Only an active overlay switches its canvas object. An inactive one is already
            // invisible through alpha 0.
            if (IsActive)
            {
                canvas.gameObject.SetActive(!state);
            }
        }
        
        //---------------------------------------------------------------------
        // UI ELEMENT CREATION
        //---------------------------------------------------------------------

        private void SetReferences()
        {
            mainCamera      = Camera.main;
            hexMapCamera    = HexMapCamera._hexMapCamera;
        }

        private void CreateCanvas()
        {
            canvas                  = Instantiate(canvasPrefab, Parent).GetComponent<Canvas>();
            canvas.sortingOrder     = sortOrder;
            canvas.name             = "Canvas - " + GetOverlayName;

            canvasGroup             = canvas.GetComponent<CanvasGroup>();
            // The canvas starts transparent. TryActivateByDefault may turn it on afterwards.
            canvasGroup.alpha       = 0f;
            canvasTransform         = canvas.transform;
        }

        private IOverlayCell CreateUiElement()
        {
            // Elements are parented to the canvas's first child rather than to the canvas itself.
            return Instantiate(elementPrefab, canvas.transform.GetChild(0)).GetComponent<IOverlayCell>();
        }

        //---------------------------------------------------------------------
        // UI ELEMENT MANAGEMENT
        //---------------------------------------------------------------------

        protected virtual void CreateElements()
        {
            HexCell[] cells = Game.currentGame.hexGrid.cells;

            for (int i = 0; i < cells.Length; i++)
            {
                if (cells[i] != null && !cells[i].IsGhostCell && !cells[i].IsHalfOrThirdCell)
                {
                    IOverlayCell overlayElement = CreateUiElement();

                    elements.Add(cells[i], overlayElement);

                    // creationIndex is the cell's index in the grid array, not a running element
                    // count. If cell 0 is a ghost cell, the first element receives index 1.
                    InitializeElement(cells[i], overlayElement, i);
                }
            }
        }

        protected virtual void InitializeElement(HexCell hexCell, IOverlayCell overlayElement, int creationIndex)
        {
            overlayElement.Initialize(creationIndex);
            SetCellPosition(overlayElement, hexCell);
        }

        //---------------------------------------------------------------------
        // POSITION UPDATES
        //---------------------------------------------------------------------

        private void Update()
        {
            // Positions are recomputed only while the map camera is moving. A still camera leaves
            // elements where they are.
            OnUpdate(IsActive && hexMapCamera.IsMoving);
        }

        private void LateUpdate()
        {
            if (useMultithreading)
            {
                // Completes the job scheduled in Update within the same frame, so the transforms
                // hold their new positions before rendering.
                jobHandle.Complete();
            }
        }

        protected virtual void OnUpdate(bool state = true)
        {
            if (state)
            {
                if (useMultithreading)
                {
                    UpdatePositionJob();
                }
                else
                {
                    UpdatePositions();
                }
            }
        }

        protected virtual void UpdatePositions()
        {
            foreach (KeyValuePair<HexCell, IOverlayCell> element in elements)
            {
                // Hidden icons are skipped and keep their last position until an update runs while
                // they are visible.
                if (element.Value.IsIconVisible())
                {
                    SetCellPosition(element.Value, element.Key);
                }
            }
        }

        protected virtual void SetCellPosition(IOverlayCell overlayElement, HexCell hexCell)
        {
            overlayElement.SetPosition(GetScreenSpacePosition(hexCell));
        }

        //---------------------------------------------------------------------
        // POSITION CALCULATION
        //---------------------------------------------------------------------

        private Vector2 GetScreenSpacePosition(HexCell hexCell)
        {
            // The Vector3 result is converted to Vector2, dropping its depth.
            return mainCamera.WorldToScreenPoint(hexCell.WorldPosition);
        }

        /// <summary>
        /// Lets subclasses keep the job's cached world position in sync when a cell moves. Without
        /// multithreading the job does not run, so the write is skipped.
        /// </summary>
        protected void UpdateJobArrayAtIndex(int index, Vector3 position)
        {
            if (useMultithreading)
            {
                cellWorldPositions[index] = position;
            }
        }

        //---------------------------------------------------------------------
        // JOB HANDLING
        //---------------------------------------------------------------------

        private void OnDestroy()
        {
            TryDisposeJobArray();
        }

        protected virtual void UpdatePositionJob()
        {
            // mainCamera is null when no camera tagged MainCamera existed at SetReferences, and
            // then nothing is scheduled.
            if (mainCamera == null)
            {
                return;
            }

            var jobData = new ScreenSpaceElementPositionJob
            {
                mat             = mainCamera.projectionMatrix * mainCamera.worldToCameraMatrix,
                width           = mainCamera.pixelWidth,
                height          = mainCamera.pixelHeight,
                positionArray   = cellWorldPositions,
            };

            // Passing the previous handle as a dependency keeps two jobs from writing the same
            // transforms at once.
            jobHandle = jobData.Schedule(jobElements, jobHandle);
        }

        private void CreateJobArray()
        {
            // Releases any existing persistent arrays before allocating new ones.
            TryDisposeJobArray();

            jobElements             = new TransformAccessArray(elements.Count);
            cellWorldPositions      = new NativeArray<Vector3>(elements.Count, Allocator.Persistent);

            int i = 0;

            // Dictionary enumeration order defines each element's job index. SetJobIndex records
            // that index on the element so it can be matched to its slot in cellWorldPositions.
            foreach (KeyValuePair<HexCell, IOverlayCell> pair in elements)
            {
                jobElements.Add(pair.Value.GetGameObject().transform);
                cellWorldPositions[i] = pair.Key.WorldPosition;
                pair.Value.SetJobIndex(i);
                i++;
            }
        }

        private void TryDisposeJobArray()
        {
            // The isCreated checks skip arrays that were never allocated, such as when OnDestroy
            // runs before CreateOverlay.
            if (jobElements.isCreated)
            {
                jobElements.Dispose();
            }

            if (cellWorldPositions.IsCreated)
            {
                cellWorldPositions.Dispose();
            }
        }

        /// <summary>
        /// Performs the same math as ScreenSpaceElementPositionJob, on the main thread for a single
        /// point.
        /// </summary>
        private Vector3 ManualWorldToScreenPoint(Vector3 wp)
        {
            var v = mainCamera.projectionMatrix * mainCamera.worldToCameraMatrix * new Vector4(wp.x, wp.y, wp.z, 1.0f);

            if (v.w == 0)
            {
                return Vector3.zero;
            }

            v.x = (v.x / v.w + 1.0f) * 0.5f * mainCamera.pixelWidth;
            v.y = (v.y / v.w + 1.0f) * 0.5f * mainCamera.pixelHeight;

            return new Vector3(v.x, v.y, wp.z);
        }
    }
}
