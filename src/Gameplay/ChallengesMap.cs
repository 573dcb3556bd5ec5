/*
 * Builds a 3D map with one toggle per challenge and connects neighbouring challenges with lines.
 * Each toggle is unlocked from the saved highscore rankings. While the map is active, it scrolls
 * the main camera along x using the gamepad stick, the mouse wheel or a mouse drag. The camera is
 * clamped between the first and last challenge positions plus the configured offsets.
 * CreateChallenges supplies those bounds and the toggle to select. SetActive(true) starts the
 * per-frame movement, looks up the PlayerInput it reads and refocuses the camera.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using MyBox;
using UnityEngine.Video;
using TMPro;
using UnityEngine.InputSystem;
using SelviNia.Utilities;
using SelviNia.Audio;
using SelviNia.TickSystem;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// Map showing all the challenges and thus allows choosing a challenge to start.
    /// </summary>
    public class ChallengesMap : MonoBehaviour
    {
        /// <summary>
        /// Root object that SetActive shows or hides together with the map's input handling.
        /// </summary>
        [SerializeField]
        private GameObject content = null;
        [SerializeField]
        private bool autoFocus = true;
        /// <summary>
        /// Threshold on the distance between the center and the selected toggle, measured with both
        /// z values zeroed; within it the camera is not moved.
        /// </summary>
        [SerializeField, ConditionalField("autoFocus")]
        private float distanceFromCenterToFocus = 3f;
        [SerializeField, ConditionalField("autoFocus")]
        private Transform center = null;

        [SerializeField]
        private ToggleGroup challengesToggleGroup = null;
        [SerializeField]
        private Challenge3D challengePrefab = null;
        [SerializeField]
        private LineRenderer linePrefab = null;
        [SerializeField]
        private Vector3 lineOffset = default;
        /// <summary>
        /// Each connecting line is shortened at both ends by this distance, pulling each endpoint
        /// toward the other challenge so the line stops short of the objects.
        /// </summary>
        [SerializeField]
        private float lineOffsetFromObjectCenter = 0.5f;

        /// <summary>
        /// When true, a challenge unlocks only if every earlier challenge is ranked. When false, it
        /// unlocks if the immediately preceding one is ranked or it is ranked itself.
        /// </summary>
        [SerializeField]
        private bool showOnlyWhenAllPreviousUnlocked = false;
        /// <summary>
        /// When true, dragging only moves the map while the cursor ray hits an object on the
        /// challenge map layer.
        /// </summary>
        [SerializeField]
        private bool moveOnlyOnMouseOver = false;

        private Vector2 smoothedMapMovement = default;
        /// <summary>
        /// Negative by default, so a positive wheel y moves the camera toward negative x; a wheel y
        /// of 120 gives 120 * -0.01 = -1.2.
        /// </summary>
        [SerializeField]
        private float mouseScrollWheelFactor = -0.01f;
        [SerializeField]
        private float gamepadScrollingMul = 13f;
        [SerializeField]
        private bool moveHorizontallyOnly = true;
        [SerializeField]
        private float mapTouchVolume = 1f;

        [SerializeField, Tooltip("The additional offset from the first challenge position which works as the farthest left base position.")]
        private float leftScrollOffset;
        [SerializeField, Tooltip("The additional offset from the last challenge position which works as the farthest right base position.")]
        private float rightScrollOffset;

        [Header("Audio")]
        [SerializeField]
        private List<AudioClip> mapTouchClips = default;

        /// <summary>
        /// Gates Update, so no scrolling or dragging happens until SetActive(true).
        /// </summary>
        private bool isActive = false;

        /// <summary>
        /// Used squared (0.01) as the drag factor and as the SmoothDamp smoothing time.
        /// </summary>
        private float mapMoveSpeed = 0.1f;
        private PlayerInput input;
        private Camera camera;
        /// <summary>
        /// Captured once in Awake and restored on every activation, so each opening starts from the
        /// same camera spot before focusing.
        /// </summary>
        private Vector3 camStartPosition;
        /// <summary>
        /// Toggle of the first unranked challenge, or the first challenge when all are ranked;
        /// SetActive selects it again and focuses on it.
        /// </summary>
        private Toggle lastUnlockedToggle;
        private InputActionReference rightStickMovement;
        /// <summary>
        /// Overwritten in Awake with the mask for the challenge map layer name.
        /// </summary>
        private int layerMask = 1 << 10;
        /// <summary>
        /// World x of the first and last challenge in list order, filled by CreateChallenges; both
        /// stay 0 until then.
        /// </summary>
        private float leftMaxPosition;
        private float rightMaxPosition;
        /// <summary>
        /// Latch so the touch sound plays once per press or stick scroll and rearms only after both
        /// are released.
        /// </summary>
        private bool hasTouchedMap;
        private int lastPlayedClipIndex;
        private bool isScrolling;

        private void Awake()
        {
            camera = Camera.main;
            camStartPosition = camera.transform.position;
            layerMask = LayerMask.GetMask(LayerSettings.challengeMapLayerName);

            // Action read each frame in UpdateScrolling for gamepad stick scrolling.
            rightStickMovement = InputActionReferencehelper.GetCameraMoveAction();
        }

        private void Update()
        {
            if (isActive)
                CalculateMapMovement();
        }

        public void SetActive(bool activate = true)
        {
            isActive = activate;
            content.SetActive(activate);
            if (activate)
                camera.transform.position = camStartPosition;

            if (input == null)
                input = FindObjectOfType<PlayerInput>();

            // Focus the center by moving the camera back which is focusing the content
            if (lastUnlockedToggle != null)
            {
                lastUnlockedToggle.isOn = true;
                if (autoFocus)
                {
                    Vector3 camPosCenter = center.position;
                    camPosCenter.z = 0f;
                    Vector3 togglePos = lastUnlockedToggle.transform.position;
                    togglePos.z = 0f;
                    // Example: center at x 0 and toggle at x 5 with threshold 3 gives distance 5,
                    // so the camera moves +5 along x. The offset's y is zeroed and z was zeroed,
                    // so only x changes.
                    if (Vector3.Distance(camPosCenter, togglePos) > distanceFromCenterToFocus)
                    {
                        Vector3 movementOffset = togglePos - camPosCenter;
                        movementOffset.y = 0f;
                        camera.transform.position += movementOffset;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a toggle for each challenge and sets up callback for when it is selected.
        /// </summary>
        public void CreateChallenges(HighscoreData highscores, System.Action<Challenge> onChallengeSelected)
        {
            List<Toggle> toggles = new List<Toggle>();
            List<Challenge> challenges = GameManager.GetChallenges();
            List<Vector3> togglePositions = new List<Vector3>();

            bool canActivateNext = true;
            bool isAnyPredecessorCompleted = true; // start at true but only evaluate separately
            // -1 means no unranked challenge has been seen yet.
            int firstUnfinishedLevel = -1;
            for (int i = 0; i < challenges.Count; i++)
            {
                Challenge challenge = challenges[i];
                ChallengeEntryData challengeData = highscores.GetHighscoreDataChallenge(challenge.ChallengeData.challengeId);

                // The 2D menu position is laid out on the x/z ground plane.
                Vector3 menuPosition = new Vector3(challenge.MenuPosition.x, 0f, challenge.MenuPosition.y);

                Challenge3D challengeBtn = Instantiate(challengePrefab, challengesToggleGroup.transform);
                challengeBtn.transform.localPosition = menuPosition;

                challengeBtn.Initialize(challenge, challengeData, onChallengeSelected);
                challengeBtn.Toggle.group = challengesToggleGroup;

                // World position is read after localPosition is applied; it feeds the scroll
                // bounds and the line endpoints.
                togglePositions.Add(challengeBtn.transform.position);

                toggles.Add(challengeBtn.Toggle);

                // A challenge counts as completed only when saved data exists and its ranking is
                // not None.
                bool isRanked = challengeData != null && challengeData.ranking != Configs.MapRanking.None;
                bool activate = false;
                // Example with rankings ranked, None, ranked, None: strict mode unlocks only the
                // first two. The other mode unlocks all four: the first by its initial true, the
                // second and fourth after a ranked predecessor, the third by its own ranking.
                if (showOnlyWhenAllPreviousUnlocked)
                    activate = canActivateNext;
                else if (!showOnlyWhenAllPreviousUnlocked)
                    activate = isAnyPredecessorCompleted || isRanked;

                challengeBtn.SetUnlocked(activate);
                toggles[i].interactable = activate;
                // All toggles start off so that exactly the chosen one is switched on below.
                toggles[i].isOn = false;

                if (!isRanked && firstUnfinishedLevel == -1)
                    firstUnfinishedLevel = i;

                // Stays false forever once any challenge is unranked or has no data.
                canActivateNext = canActivateNext && challengeData != null && challengeData.ranking != Configs.MapRanking.None;
                // Holds only whether the immediately preceding challenge is ranked, not any
                // earlier one.
                isAnyPredecessorCompleted = isRanked;
            }

            if(togglePositions.Count > 0)
            {
                // Bounds come from list order, not from the smallest and largest x.
                leftMaxPosition = togglePositions[0].x;
                rightMaxPosition = togglePositions[togglePositions.Count - 1].x;
            }

            // Highlight first unfinished challenge
            if (firstUnfinishedLevel < 0)
                firstUnfinishedLevel = 0;
            lastUnlockedToggle = toggles[firstUnfinishedLevel];
            lastUnlockedToggle.isOn = true;

            // Add sound triggers
            for(int i = 0; i < toggles.Count; i++)
            {
                AudioTrigger audioTrigger = toggles[i].gameObject.GetComponent<AudioTrigger>();
                if (audioTrigger)
                    toggles[i].onValueChanged.AddListener(audioTrigger.TriggerToggleAudio);
            }

            // Lines use the recorded world positions, so they join consecutive challenges in list
            // order.
            DrawLines(togglePositions);
        }

        private void DrawLines(List<Vector3> challengeToggle)
        {
            for (int i = 1; i < challengeToggle.Count; i++)
            {
                // Unit vector pointing from the current challenge back to the previous one.
                Vector3 dirFrom = (challengeToggle[i - 1] - challengeToggle[i]).normalized;

                Vector3 fromPos = challengeToggle[i - 1] + lineOffset - dirFrom * lineOffsetFromObjectCenter;
                // Example: previous (0,0,0), current (4,0,0), offset 0.5 gives direction (-1,0,0),
                // so the line runs from x 0.5 to x 3.5.
                Vector3 toPos = challengeToggle[i] + lineOffset + dirFrom * lineOffsetFromObjectCenter;

                LineRenderer line = Instantiate(linePrefab, challengesToggleGroup.transform);

                line.transform.position = fromPos;

                line.SetPosition(0, fromPos);
                line.SetPosition(1, toPos);
            }
        }

        /// <summary>
        /// Stick or wheel input takes priority; the drag is only evaluated when scrolling produced
        /// no offset.
        /// </summary>
        private void CalculateMapMovement()
        {
            Vector3 moveOffset = Vector3.zero;

            moveOffset = UpdateScrolling();

            moveOffset = UpdateDragMap(moveOffset);

            UpdateMoveMap(moveOffset);
        }

        private Vector3 UpdateScrolling()
        {
            // Scrolling
            Vector2 mouseScrollWheelValue = input.MouseScrollWheelValue;
            // The stick is checked first, so it overrides the wheel in the same frame; only the
            // stick path marks scrolling and can trigger the touch sound.
            if (PlayerInput.IsGamepad && rightStickMovement.action.ReadValue<Vector2>() != Vector2.zero)
            {
                SetScrolling();

                // Move speed factor fine tuned by a separate factor to adjust independently, if needed
                return new Vector3(rightStickMovement.action.ReadValue<Vector2>().x * -1f * mouseScrollWheelFactor * gamepadScrollingMul, 0f, 0f);
            }
            else if (mouseScrollWheelValue != Vector2.zero)
            {
                return new Vector3(mouseScrollWheelValue.y * mouseScrollWheelFactor, 0f, 0f);
            }
            else isScrolling = false;
            return Vector3.zero;
        }

        private void SetScrolling()
        {
            isScrolling = true;
            TouchMapOnce();
        }

        private Vector3 UpdateDragMap(Vector3 moveOffset)
        {
            if(moveOffset == Vector3.zero)
            {
                // Drag map
                Vector2 mousePosition = input.MousePosition;
                Ray ray = camera.ScreenPointToRay(mousePosition);
                // With moveOnlyOnMouseOver off, the raycast is skipped and every frame without
                // scroll input takes the drag path.
                if (!moveOnlyOnMouseOver || Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, layerMask))
                {
                    Vector2 velocity = Vector2.zero;
                    smoothedMapMovement = Vector2.SmoothDamp(smoothedMapMovement, mousePosition, ref velocity, mapMoveSpeed);

                    TouchMapOnce();

                    // Map movement depending on changed mouse position
                    Vector2 movementVector = new Vector2();
                    if (input.IsMouseDown)
                    {
                        // Delta since the last frame's stored position times 0.01; moving the
                        // cursor from x 500 to 400 moves the camera +1, so the map follows the
                        // cursor.
                        movementVector.x = (input.MouseDownPosition.x - mousePosition.x) * mapMoveSpeed * mapMoveSpeed;
                        movementVector.y = (input.MouseDownPosition.y - mousePosition.y) * mapMoveSpeed * mapMoveSpeed;

                        // Stored back so the next frame measures only the new movement.
                        input.MouseDownPosition = mousePosition;
                    }

                    if (moveHorizontallyOnly)
                        return new Vector3(movementVector.x, 0f, 0f);
                    else
                        return new Vector3(movementVector.x, 0f, movementVector.y);
                }
            }
            // The scroll offset passes through unchanged; without scroll input and with a missed
            // raycast this is zero.
            return moveOffset;
        }

        private void UpdateMoveMap(Vector3 moveOffset)
        {
            if (moveOffset != Vector3.zero)
            {
                Vector3 camPos = camera.transform.position + moveOffset;
                // Only x is clamped; with bounds 0 and 10 and offsets -2 and 2, a target x of 13
                // becomes 12.
                Vector3 clampedPos = new Vector3(Mathf.Clamp(camPos.x, leftMaxPosition + leftScrollOffset, rightMaxPosition + rightScrollOffset), camPos.y, camPos.z);

                camera.transform.position = clampedPos;
            }
        }

        private void TouchMapOnce()
        {
            // Runs every frame on the drag and stick paths; it plays on the first pressed or
            // scrolling frame and resets once both stop.
            if (!hasTouchedMap && (input.IsMouseDown || isScrolling))
            {
                hasTouchedMap = true;

                // Play random sound
                lastPlayedClipIndex = Helper.RandomRange(0, mapTouchClips.Count, lastPlayedClipIndex);
                AudioClip clip = mapTouchClips[lastPlayedClipIndex];
                // Random pitch between 0.9 and 1.05 varies the repeated sound.
                float newPitch = Helper.RandomRange(0.9f, 1.05f);
                AudioSystem.Spawn2DSourceOneShot(clip, mapTouchVolume, AudioChannel.UI, newPitch, true);
            }
            else if (hasTouchedMap && !(input.IsMouseDown || isScrolling))
            {
                hasTouchedMap = false;
            }
        }
    }
}
