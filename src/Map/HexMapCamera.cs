/*
 * Moves a three-part map camera rig: the root slides over the map plane and turns about Y, the
 * swivel child tilts, and the stick child sits along its local Z at a distance interpolated from a
 * 0–1 zoom value. Initialize finds the grid and waits until the map has been built, then resets
 * the rig, sizes the movement area from the chunk counts and places a helper plane for raycasts.
 * The input methods change position, rotation, zoom and tilt and raise the isMoving flag. Focus
 * raycasts along the camera's view and animates the rig so a given world point takes the place of
 * what is being looked at. ResetCamera returns to the initial values, either at once or animated.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using SelviNia.Utilities;

namespace SelviNia.Map
{
    public class HexMapCamera : MonoBehaviour
    {
        /// <summary>
        /// Set by Initialize; FocusStatic goes through it, so it refers to the most recently
        /// initialized instance.
        /// </summary>
        public static HexMapCamera _hexMapCamera;
        [SerializeField] public Camera camera;
        /// <summary>
        /// Stick Z distances at zoom 0 and zoom 1; AdjustZoom lerps between them.
        /// </summary>
        [SerializeField] float stickMinZoom, stickMaxZoom;
        /// <summary>
        /// Limits, in degrees, for the swivel's X rotation.
        /// </summary>
        [SerializeField] float swivelMinTilt, swivelMaxTilt;
        /// <summary>
        /// Movement speed per unit of input at zoom 0 and zoom 1.
        /// </summary>
        [SerializeField] float moveSpeedMinZoom, moveSpeedMaxZoom;
        [SerializeField] float rotationSpeed;
        [SerializeField] float tiltSpeed;
        /// <summary>
        /// Margin kept from both edges of the movement area in ClampPosition.
        /// </summary>
        [SerializeField] private float cameraMapBoundary = 50f; 
        /// <summary>
        /// When set, zoom changes also write the grid transparency on the terrain material.
        /// </summary>
        [SerializeField] bool fadeGridOnZoom;
        [SerializeField] Transform swivel, stick;
        [SerializeField] HexGrid hexGrid;
        [SerializeField] float resetAnimationTime = 0.5f;
        
        [Header("Initial Camera Values")]
        [SerializeField] private float initialZoom = 0.2f;

        [Header("Reset Camera")]
        [SerializeField] private bool animatedReset;
        [SerializeField] float initialTilt;
        [SerializeField] float initialRotationAngle;

        [SerializeField] Transform raycastHelperPlane;
        
        /// <summary>
        /// Also true while a focus or reset animation runs. The setter writes only the manual flag,
        /// so setting it false does not make it read false during an animation.
        /// </summary>
        public bool IsMoving { get => isMoving || IsFocussing || IsResetting; set => isMoving = value; }
        public bool IsResetting { get; private set; }
        public bool IsFocussing { get; private set; }

        private float mapSizeX;
        private float mapSizeZ;

        /// <summary>
        /// zoom is clamped to 0..1, tilt to the swivel limits, and AdjustRotation wraps
        /// rotationAngle into [0, 360).
        /// </summary>
        float zoom ;
        float tilt;
        float rotationAngle;
        private bool isMoving;
        /// <summary>
        /// This is a shared material, so a float set on it shows on every renderer that uses it.
        /// </summary>
        private Material terrainMat;
        private int terrainLayerMask;
        private int raycastHelperLayerMask;

        public Transform GetStick
        {
            get => stick;
        }

        public float ZoomLevel => zoom;

        private void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Builds the layer masks and registers the static instance. It finds the grid by object
        /// name if none was assigned. Setup runs now if the map is complete, otherwise on the
        /// grid's completion event. Exceptions thrown here are caught and discarded.
        /// </summary>
        public void Initialize()
        {
            terrainLayerMask = LayerMask.GetMask(LayerSettings.terrainLayerName, LayerSettings.waterLayerName);
            raycastHelperLayerMask = LayerMask.GetMask(LayerSettings.raycastHelperLayerName);
            _hexMapCamera = this;

            try
            {
                if (hexGrid == null)
                {
                    hexGrid = GameObject.Find("Hex Grid").GetComponent<HexGrid>();
                    
                }
                
                if (hexGrid.mapCreationCompleted)
                {
                    Initialize(hexGrid);
                }
                else
                {
                    hexGrid.onMapCreationCompleted += () => Initialize(hexGrid);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Reads the hexGrid field, not the argument. The terrain material is taken from the first
        /// child renderer whose object name contains "Terrain".
        /// </summary>
        public void Initialize(HexGrid hexGrid)
        {
            MeshRenderer[] meshRenderers = this.hexGrid.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < meshRenderers.Length; i++)
            {
                if(meshRenderers[i].gameObject.name.Contains("Terrain"))
                {
                    terrainMat = meshRenderers[i].sharedMaterial;
                    break;
                }
            }

            // The rig is reset to identity first, so the stored values below fully decide its
            // pose.
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            
            swivel.localPosition = Vector3.zero;
            swivel.localRotation = Quaternion.identity;
            stick.localPosition = Vector3.zero;
            stick.localRotation = Quaternion.identity;
            
            zoom = initialZoom;
            tilt = initialTilt;
            rotationAngle = initialRotationAngle;
            
            // Example: chunkCountX 4 and chunkCountZ 3 give mapSizeX 138.56 and mapSizeZ 120. The
            // rig starts at x 138.56, the middle of ClampPosition's X range [b, 2·mapSizeX − b],
            // and at z 60.
            mapSizeX = this.hexGrid.chunkCountX * 4 * 8.660254f;
            mapSizeZ = this.hexGrid.chunkCountZ * 4 * 10f;
            Vector3 pos = new Vector3(mapSizeX, 0f, mapSizeZ/2);
            transform.localPosition = pos;
            
            // Zero deltas push the stored zoom and tilt onto the stick and swivel without changing
            // them. With delta 0 the grid transparency is left untouched.
            AdjustZoom(0f);
            AdjustAngle(0);

            // z = 0.75·mapSizeZ is the middle of ClampPosition's Z range. Focus uses this plane
            // when the terrain raycast misses.
            Vector3 raycastHelperPos = new Vector3(mapSizeX, 0f, mapSizeZ * 1.5f/2);
            raycastHelperPlane.position = raycastHelperPos;

        }

        /// <summary>
        /// Input x maps to world X and input y maps to world Z.
        /// </summary>
        public void AdjustPosition(Vector2 delta)
        {
            // The OR means this call only ever raises the flag and never clears it.
            isMoving = (delta != Vector2.zero) || IsMoving;
            AdjustPosition(delta.x, delta.y);
        }
        
        public void AdjustPosition(float xDelta, float zDelta)
        {
            // Rotating by the rig's yaw makes input relative to the view. Normalizing while taking
            // the size from the larger component keeps diagonals from being faster: input (1,1)
            // travels as far as (1,0).
            Vector3 direction = transform.localRotation * new Vector3(xDelta, 0f, zDelta).normalized;
            float maxAmount = Mathf.Max(Mathf.Abs(xDelta), Mathf.Abs(zDelta));
            float dampening = Mathf.Lerp(moveSpeedMinZoom, moveSpeedMaxZoom, zoom);
            float distance = dampening * maxAmount * Time.deltaTime;

            
            Vector3 position = transform.localPosition;
            position += direction * distance;
            // Only X and Z are clamped; height passes through unchanged.
            transform.localPosition = ClampPosition(position);
        }
        
        private Vector3 ClampPosition(Vector3 position)
        {
            // Example: mapSizeX 138.56 with boundary 50 allows x in [50, 227.12].
            float xMax = (mapSizeX * 2f) - cameraMapBoundary;
            float xMin = cameraMapBoundary;
            
            float zMax = mapSizeZ * 1.5f - cameraMapBoundary;
            float zMin = cameraMapBoundary;
            
            position.x = Mathf.Clamp(position.x, xMin, xMax);
            position.z = Mathf.Clamp(position.z, zMin, zMax);
            
            return position;
        }

        public void AdjustRotation(float delta)
        {
            isMoving = (delta != 0) || IsMoving;
            // The angle is scaled by frame time. One wrap step keeps small changes in range, for
            // example 350 + 20 = 370, which becomes 10.
            rotationAngle += delta * Time.deltaTime * rotationSpeed;
            if (rotationAngle < 0f)
            {
                rotationAngle += 360f;
            }
            else if (rotationAngle >= 360f)
            {
                rotationAngle -= 360f;
            }
            transform.localRotation = Quaternion.Euler(0f, rotationAngle, 0f);
        }

        /// <summary>
        /// When ifNotOverUi is true, the call is ignored while the pointer is over a UI element.
        /// </summary>
        public void AdjustZoom(float delta, bool ifNotOverUi = false)
        {
            if (!ifNotOverUi || !IsMouseOverUI())
            {
                isMoving = (delta != 0) || IsMoving;
                zoom = Mathf.Clamp01(zoom + delta);

                float distance = Mathf.Lerp(stickMinZoom, stickMaxZoom, zoom);
                
                stick.localPosition = new Vector3(0f, 0f, distance);

                if(terrainMat != null && delta != 0 && fadeGridOnZoom)
                {
                    // At zoom 0 the stick sits at stickMinZoom, so the ratio is 1 and alpha is 0.
                    // As the stick shortens toward stickMaxZoom the ratio drops and alpha rises.
                    // After the 0.3 offset, the result is clamped to 0..1.
                    float alpha = stick.localPosition.z / stickMinZoom;

                    alpha = 1-alpha;

                    terrainMat.SetFloat("_GridTransparency", Mathf.Clamp(alpha-0.3f, 0f, 1f));
                }
            }
        }

        public void AdjustAngle(float delta)
        {
            isMoving = (delta != 0) || IsMoving;
            // Positive delta lowers the tilt. Unlike rotation, this is not scaled by frame time.
            tilt -= delta * tiltSpeed;
            tilt = Mathf.Clamp(tilt, swivelMinTilt, swivelMaxTilt);
            swivel.localRotation = Quaternion.Euler(tilt, 0f, 0f);
        }

        bool IsMouseOverUI()
        {
            return EventSystem.current.IsPointerOverGameObject();
        }

        /// <summary>
        /// Depends on some instance having run Initialize to set _hexMapCamera.
        /// </summary>
        public static void FocusStatic(Vector3 position, float camZoom = -1f)
        {
            _hexMapCamera.Focus(position, camZoom);
        }
        
        /// <summary>
        /// Ignored while a focus animation is running. If the view ray hits neither terrain/water
        /// nor the helper plane, nothing moves.
        /// </summary>
        public void Focus(Vector3 position, float camZoom = -1f)
        {
            if (IsFocussing) return;
            Vector3 camDir = camera.transform.TransformDirection(Vector3.forward);
            bool found = false;
            Vector3 raycastHitPoint = Vector3.zero;
            
            if (Physics.Raycast(camera.transform.position, camDir, out var hitInfo, Mathf.Infinity, terrainLayerMask))
            {
                raycastHitPoint = hitInfo.point;
                found = true;
            }
            else if (Physics.Raycast(camera.transform.position, camDir, out hitInfo, Mathf.Infinity, raycastHelperLayerMask))
            {
                raycastHitPoint = hitInfo.point;
                found = true;
            }

            if (!found) return;

            Vector3 axis = transform.position;
            // With the pivot dropped to the hit height, the vector from the hit point to the pivot
            // is horizontal. Adding it to the target places the target where the hit point is now.
            axis.y = raycastHitPoint.y;

            Vector3 parallelVectorHitZero = axis - raycastHitPoint;


            // This corrects for a height difference between the target and the hit point: the view
            // ray meets the other height tan(angle from straight down) × height difference further
            // along. Example: a difference of 10 at 45° shifts the target by 10 horizontally. The
            // sign flips when the hit point is higher than the target.
            float heightDifferenceAbs = Mathf.Max(raycastHitPoint.y, position.y) - Mathf.Min(raycastHitPoint.y, position.y);
            float camAngle = Vector3.Angle(camDir, Vector3.down);
            float zLateralOffset = heightDifferenceAbs * Mathf.Tan(Mathf.Deg2Rad * camAngle);
            Vector3 moveOffset = parallelVectorHitZero.normalized * zLateralOffset;
            if (raycastHitPoint.y > position.y)
                moveOffset *= -1;
            Vector3 relativePos = position + parallelVectorHitZero + moveOffset;
            relativePos.y = transform.position.y;
            // The task is started without being awaited; it clears IsFocussing when it finishes.
            IsFocussing = true;
            MoveCamSmoothToPositionTask(relativePos, camZoom).WaitOrCancel().LogExceptions();
        }

        /// <summary>
        /// Moves in equal steps: 0.5 s at 0.01 s per step gives 50 steps, each covering 1/50 of the
        /// offset. A camZoom of 0 or below keeps the current zoom.
        /// </summary>
        public async Task MoveCamToPositionTask(Vector3 position, float camZoom = -1f, float seconds = 0.5f)
        {
            float moveStepTime = 0.01f;
            float moveSteps = seconds / moveStepTime;
            Vector3 moveStepVector = (position - transform.position) / moveSteps;
            float camZoomStep = 0f;
            
            if (camZoom > 0f)
            {
                camZoomStep = (camZoom - zoom)/moveSteps;
            }
            
            for (int i = 0; i < moveSteps; i++)
            {
                AdjustZoom(camZoomStep);
                transform.position += moveStepVector;
                await TaskHelper.DelayTask(moveStepTime).WaitOrCancel();
            }
            // Snapping at the end removes drift from the accumulated steps.
            transform.position = position;
            IsFocussing = false;
        }
        
        /// <summary>
        /// SmoothStep eases in and out: at step 25 of 50, t is 0.5 and the rig is halfway. The
        /// loop's last t is 49/50, so the final assignments below land exactly on the target.
        /// </summary>
        public async Task MoveCamSmoothToPositionTask(Vector3 position, float camZoom = -1f, float seconds = 0.5f)
        {
            float moveStepTime = 0.01f;
            float moveSteps = seconds / moveStepTime;
            Vector3 initialPosition = transform.position;
            Vector3 targetPosition = position;

            // The zoom follows the same smooth curve as the position: each step adds the curve's
            // growth times the whole change, and the rest is added after the loop.
            float camZoomChange = 0f;
            float previousStepSin = 0f;
            
            if (camZoom > 0f)
            {
                camZoomChange = camZoom - zoom;
            }
            
            for (int i = 0; i < moveSteps; i++)
            {
                float time = i / moveSteps;
                float stepSin = Mathf.SmoothStep(0, 1, time);
                AdjustZoom(camZoomChange * (stepSin - previousStepSin));
                previousStepSin = stepSin;
                transform.position = Vector3.Lerp(initialPosition, targetPosition, stepSin);
                await TaskHelper.DelayTask(moveStepTime).WaitOrCancel();
            }
            AdjustZoom(camZoomChange * (1f - previousStepSin));
            transform.position = position;
            IsFocussing = false;
        }
        
        /// <summary>
        /// Repeated calls during an animated reset are ignored. The instant branch sets the stored
        /// values, then applies them through zero-delta calls.
        /// </summary>
        public void ResetCamera()
        {
            if (animatedReset)
            {
                if (!IsResetting)
                {
                    StartCoroutine(ResetCameraRoutine());
                }
            }
            else
            {
                zoom = initialZoom;
                tilt = initialTilt;
                rotationAngle = initialRotationAngle;
                AdjustRotation(0);
                AdjustZoom(0f);
                AdjustAngle(0);
            }
        }
        
        
        /// <summary>
        /// Driven by frame time. Mathf.Lerp clamps progress, so the last frame, where the timer
        /// passes resetAnimationTime, does not overshoot.
        /// </summary>
        private System.Collections.IEnumerator ResetCameraRoutine()
        {
            IsResetting = true;
            float timer = 0;

            float startTilt = tilt;
            float startZoom = zoom;
            float startAngle = rotationAngle;
            float endAngle = initialRotationAngle;
            
            // This picks the shorter turn. With an initial angle of 0 and a current angle of 270,
            // the end angle becomes 360, so the camera turns +90 instead of −270. AdjustRotation
            // then wraps 360 to 0.
            if(rotationAngle > 180 + initialRotationAngle) endAngle = 360+initialRotationAngle;
            
            while (timer < resetAnimationTime)
            {
                timer += Time.deltaTime;
                float progress = timer / resetAnimationTime;
                zoom = Mathf.Lerp(startZoom, initialZoom, progress);
                tilt = Mathf.Lerp(startTilt, initialTilt, progress);
                rotationAngle = Mathf.Lerp(startAngle, endAngle, progress);

                AdjustRotation(0);
                AdjustZoom(0f);
                AdjustAngle(0);
                yield return null;
            }
            
            // Snapping to the exact initial angle removes any leftover from the interpolation.
            rotationAngle = initialRotationAngle;
            AdjustRotation(0);
            IsResetting = false;
        }
    }
}
