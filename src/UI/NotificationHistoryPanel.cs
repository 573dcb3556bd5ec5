/*
 * Drives a notification-history panel that slides vertically, plus a fixed pool of entry rows. The
 * panel's world Y position alone defines its open and closed state. The limits come from the Y
 * captured in Init, scaled by how much the canvas scale changed, plus panelMoveRange offsets.
 * ClosePercentage maps that position to 0 when fully open and 1 when closed. Mouse down over the
 * panel starts a drag coroutine and a short click window, and mouse up either toggles the panel as
 * a click or ends the drag. The State field decides whether dragging, animations and programmatic
 * open or close may run. Rows are recycled oldest-first, and filter toggles decide their
 * visibility and are saved to settings.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MyBox;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Settings;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Time = UnityEngine.Time;

namespace SelviNia.UI
{
    public class NotificationHistoryPanel : Panel
    {
        [Header("Base")]
        [SerializeField] private Canvas               canvas;
        [Header("Panel")]
        [SerializeField]
        [Tooltip("The local Y range of the entire panel. Can be tested by just moving it in the vertical axis and seeing what the min/max value should be.")]
        private Vector2                               panelMoveRange = new Vector2(0, 100);
        [SerializeField] private RectTransform        panelTransform;
        [SerializeField]
        [Tooltip("Set the offset of the top value which resizes it based on the closed percentage of the panel.")]
        private float                                 scrollViewTopOffset = 100f;
        [Header("Animation")]
        [SerializeField]
        [Tooltip("Animating Opening/Closing of the panel")]
        private bool                                  usePanelAnimation       = true;
        [SerializeField, ConditionalField(nameof(usePanelAnimation))] 
        private float                                 panelAnimationTime      = 0.25f;
        [SerializeField]
        [Tooltip("The time required to register it as a valid click")]
        private float                                 clickWaitTime           = 0.1f;

        [SerializeField] private bool                 dragSnapping            = true;
        [SerializeField, ConditionalField(nameof(dragSnapping))]
        private float                                 dragSnappingPercentage  = 0.85f;

        [SerializeField]
        [Tooltip("The percentage difference when the panel was dragged which prevents the mouse up to trigger")]
        private float                                 cancelClickPercentage   = 0.2f;

        [SerializeField]
        [Tooltip("When true it is possible to click on the handle area and open/close it.")]
        private bool                                  handleClickToggle       = true;
        
        [Header("Scrollview")]
        [SerializeField] private RectTransform        scrollview;
        [SerializeField] private Scrollbar            scrollbar;
        [Header("Handle")]
        [SerializeField] private RectTransform        buttonTransform;
        /// <summary>
        /// Active only while DragUpdate runs.
        /// </summary>
        [SerializeField] private GameObject           dragRayCastBlocker;
        [Header("Entries")]
        [SerializeField] private GameObject           listEntryPrefab;
        [SerializeField] private Transform            listEntryContainer;
        /// <summary>
        /// Pool size, fixed when Awake builds the rows. Every add reuses the oldest row.
        /// </summary>
        [SerializeField] private int                  maxEntries              = 10;
        [Header("Entry Filtering")]
        [SerializeField] private GameObject           filterToggleContainer;
        [SerializeField] private List<NotificationFilterToggle> notificationFilterToggles = new List<NotificationFilterToggle>();
        [Header("Events")]
        [SerializeField] private UnityEvent           onAddNotification;
        [SerializeField, Tooltip("When a notification is added and the panel is closed")]
        private UnityEvent                            onAddAndClosedNotification;
        [SerializeField, Tooltip("Triggered on start dragging the panel")]
        private UnityEvent                            onOpeningPanel;
        [SerializeField, Tooltip("Triggered when the panel is fully opened")]
        private UnityEvent                            onFullyOpenPanel;
        [SerializeField, Tooltip("Triggered when the panel is fully closed")]
        private UnityEvent                            onClosePanel;

        /// <summary>
        /// Index 0 holds the newest entry, and the list keeps exactly maxEntries rows.
        /// </summary>
        private List<NotificationEntry>  listEntries;
        /// <summary>
        /// Pointer-over-panel flag, set from outside through OnPanel.
        /// </summary>
        private bool                     onPanel;
        /// <summary>
        /// Captured in Init together with defaultCanvasRatio. The world limits are rescaled from
        /// them when the canvas scale factor changes.
        /// </summary>
        private float                    defaultPanel_Y;
        private float                    defaultCanvasRatio;
        /// <summary>
        /// Y recorded by each ClosePanel call that passes its guard, and restored by
        /// OpenPanelAtLastPosition.
        /// </summary>
        private float                    lastPositionValue;
        
        private State                    panelState;
        /// <summary>
        /// True only when this panel turned edge scrolling off, so it turns back on only what it
        /// changed.
        /// </summary>
        private bool                     tempDisabledEdgeScrolling;
        /// <summary>
        /// True during the click window and while a drag stays within cancelClickPercentage. A
        /// mouse up while it is true is handled as a click.
        /// </summary>
        private bool                     canCancelDrag;
        
        private Coroutine                timerRoutine;
        
        /// <summary>
        /// The limits are recomputed on every read. With min below max, exactly one of IsClosed,
        /// IsOpen and IsFullyOpen holds.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                if (panelTransform.position.y >= GetMaxPanelWorldLimit())
                    return true;
                return false;
            }
        }

        public bool IsOpen
        {
            get
            {
                if (panelTransform.position.y > GetMinPanelWorldLimit() && panelTransform.position.y < GetMaxPanelWorldLimit())
                    return true;
                return false;
            }
        }

        public bool IsFullyOpen
        {
            get
            {
                if (panelTransform.position.y <= GetMinPanelWorldLimit())
                    return true;
                return false;
            }
        }

        public bool IsInteractable => panelState == State.NONE;

        /// <summary>
        /// Example: limits 0 and 100 with Y at 25 give 0.25. The result is not clamped, so a
        /// position outside the limits yields a value outside 0 to 1.
        /// </summary>
        public float ClosePercentage
        {
            get
            {
                float value    = panelTransform.position.y - GetMinPanelWorldLimit();
                float relRange = GetMaxPanelWorldLimit()   - GetMinPanelWorldLimit();
                return value/relRange;
            }
        }

        public float OpenPercentage => 1 - ClosePercentage;

        public  State                          GetState => panelState;

        /// <summary>
        /// The row pool is built here so it exists before Init or any AddNotificationEntry call.
        /// </summary>
        private void Awake()
        {
            CreateNotifications();
            onPanel    = false;
            panelState = State.NONE;
        }

        /// <summary>
        /// Must run before the limit getters are used, since they divide by defaultCanvasRatio and
        /// offset from defaultPanel_Y. The start Y is captured before ClosePanel moves the
        /// transform.
        /// </summary>
        public void Init()
        {
            base.Start();

            defaultCanvasRatio = canvas.scaleFactor;
            defaultPanel_Y     = panelTransform.position.y;
            
            ClosePanel(true);
            
            string filterStates = CurrentSettings.ReadCurrentNotificationFilter();
            // Each toggle receives the saved string written by SaveToggleStates.
            notificationFilterToggles.ForEach(x => x.OnInitialize(filterStates));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            StopAllCoroutines();
        }

        /// <summary>
        /// The hover flag is always stored. Edge scrolling is left alone during a drag or while
        /// Disabled, and SetToNone applies the pending change later.
        /// </summary>
        public void OnPanel(bool state)
        {
            onPanel = state;
            if (panelState == State.Disabled || panelState == State.Drag)
                return;
            SetPanelState(state);
        }

        public void OnHandle(bool state)
        {
            if (state && panelState != State.Disabled)
            {
                SetCursor(GameCursorIcons.CursorType.Interact);
            }
            else if(state == false && panelState != State.Drag)
            {
                SetCursor(GameCursorIcons.CursorType.Default);
            }
        }
        
        /// <summary>
        /// Entering turns edge scrolling off only if the setting is on and this panel has not
        /// already done so. Leaving turns it on only if this panel turned it off.
        /// </summary>
        private void SetPanelState(bool state)
        {
            if (state)
            {
                if (!tempDisabledEdgeScrolling && CurrentSettings.ReadCurrentEdgeScrollingToggledAsBoolean())
                {
                    SetEdgeScrollingState(false);
                }
            }
            else if(tempDisabledEdgeScrolling)
            {
                SetEdgeScrollingState(true);
            }
        }

        private void SetEdgeScrollingState(bool state)
        {
            tempDisabledEdgeScrolling = !state;
            CurrentSettings.SetEdgeScrollingToggled(state);
        }
        
        /// <summary>
        /// Ends a drag. If the pointer left during the drag, this restores the cursor and the edge
        /// scrolling that OnPanel skipped.
        /// </summary>
        private void SetToNone()
        {
            panelState = State.NONE;
            if (!onPanel)
            {
                SetCursor(GameCursorIcons.CursorType.Default);
                if (tempDisabledEdgeScrolling)
                {
                    SetEdgeScrollingState(true);
                }
            }
        }

        /// <summary>
        /// Acts only over the panel in the NONE state. The previous click timer is stopped before a
        /// new one starts, and each Timer also starts DragUpdate.
        /// </summary>
        public void TriggerOnMouseDown()
        {
            if(panelState == State.Disabled)
                return;
            if (onPanel && panelState == State.NONE)
            {
                if (timerRoutine != null)
                {
                    StopCoroutine(timerRoutine);
                }
                timerRoutine = StartCoroutine(Timer());
            }
        }
        
        /// <summary>
        /// A click goes to OnHandleClick, whose open or close replaces the Drag state and so ends
        /// the DragUpdate loop. Otherwise a running drag just returns to NONE.
        /// </summary>
        public void TriggerOnMouseUp()
        {
            if (onPanel && canCancelDrag && handleClickToggle)
            {
                OnHandleClick();
                return;
            }
            if (panelState == State.Drag)
            {
                SetToNone();
            }
        }

        private void OnHandleClick()
        {
            if (!handleClickToggle)
                return;
            
            // Example: ClosePercentage 0.95 gives OpenPercentage 0.05, so the panel opens. At 0.5
            // it is open, so the click closes it.
            if (OpenPercentage <= 0.1)
            {
                OpenPanel();
                return;
            }
            if (IsFullyOpen || IsOpen)
            {
                ClosePanel();
                return;
            }
        }

        /// <summary>
        /// A closed panel opens. Any open or fully open position closes.
        /// </summary>
        public void TogglePanel()
        {
            if (IsFullyOpen || IsOpen)
            {
                ClosePanel();
                return;
            }
            OpenPanel();
        }

        /// <summary>
        /// Blocks OpenPanel, ClosePanel, drag start and hover edge-scrolling changes until
        /// OpenPanelAtLastPosition or SetToNone resets the state.
        /// </summary>
        public void DisablePanelInteraction()
        {
            panelState = State.Disabled;
        }
        
        private void SetCursor(GameCursorIcons.CursorType cursorType)
        {
            Configurations._configs.gameCursorIcons.SetHardwareCursor(cursorType);
        }

        /// <summary>
        /// Ignored during an animation or while Disabled. The instant path sets NONE, which also
        /// ends a running drag loop.
        /// </summary>
        public void ClosePanel(bool instant = false)
        {
            if (panelState == State.OpenAnimation || panelState == State.CloseAnimation || panelState == State.Disabled || panelTransform == null)
                return;

            lastPositionValue = panelTransform.position.y;
            
            if (!instant && usePanelAnimation)
            {
                StartCoroutine(CloseAnimation());
            }
            else
            {
                panelState = State.NONE;
                SetPanelAtPosition(GetMaxPanelWorldLimit());
                UpdateScrollViewSize();
                CloseFilterToggleContainer();
                onClosePanel?.Invoke();
            }
        }
        public void OpenPanel()
        {
            if (panelState == State.OpenAnimation || panelState == State.CloseAnimation || panelState == State.Disabled)
                return;
            if (usePanelAnimation)
            {
                StartCoroutine(OpenAnimation());
            }
            else
            {
                panelState = State.NONE;
                SetPanelAtPosition(GetMinPanelWorldLimit());
                UpdateScrollViewSize();
                onFullyOpenPanel?.Invoke();
            }
        }

        /// <summary>
        /// Clears Disabled and jumps to the saved Y without animation or open and close events.
        /// </summary>
        public void OpenPanelAtLastPosition()
        {
            panelState = State.NONE;
            SetPanelAtPosition(lastPositionValue);
        }

        private void SetPanelAtPosition(float postionValue)
        {
            if(panelTransform == null)
                return;
            panelTransform.position = new Vector3(panelTransform.position.x, postionValue, panelTransform.position.z);
            UpdateScrollViewSize();
        }

        /// <summary>
        /// Called every drag frame with the previous ClosePercentage, so the open and close events
        /// can fire on several frames in a row. Example with 0.85: going from 0.84 to 0.86 sets
        /// NONE, which ends the drag loop, then starts the close animation. Moving from 0.90 to
        /// 0.88 does not.
        /// </summary>
        private void UpdateConditions(float lastPercentage)
        {
            if (IsFullyOpen)
            {
                if (dragSnapping)
                {
                    panelState = State.NONE;
                }
                onFullyOpenPanel?.Invoke();
            }
            if (IsClosed)
            {
                CloseFilterToggleContainer();
                onClosePanel?.Invoke();
            }
            if (dragSnapping && ClosePercentage > dragSnappingPercentage && lastPercentage < ClosePercentage)
            {
                panelState = State.NONE;
                ClosePanel();
            }
        }

        private float GetMinPanelWorldLimit()
        {
            // Example: defaultPanel_Y 500 and a scale factor going from 1 to 2 give a ratio of 2,
            // so min is 1000 + 0×2 = 1000 and max is 1000 + 100×2 = 1200.
            return defaultPanel_Y * GetCanvasRelativeRatio() + panelMoveRange.x * canvas.scaleFactor;
        }
        
        private float GetMaxPanelWorldLimit()
        {
            return defaultPanel_Y * GetCanvasRelativeRatio() + panelMoveRange.y * canvas.scaleFactor;
        }

        private float GetCanvasRelativeRatio()
        {
            return canvas.scaleFactor / defaultCanvasRatio;
        }

        /// <summary>
        /// Shrinks the scroll view from the top as the panel closes, using the proportion from
        /// scrollViewTopOffset.
        /// </summary>
        private void UpdateScrollViewSize()
        {
            scrollview.offsetMax = new Vector2(scrollview.offsetMax.x, -scrollViewTopOffset * ClosePercentage);
        }

        /// <summary>
        /// The loop runs until other code changes panelState. The legacy Input mouse position is
        /// used when PlayerInput.CurrentMouse is null.
        /// </summary>
        private IEnumerator DragUpdate()
        {
            panelState = State.Drag;
            onOpeningPanel?.Invoke();
            dragRayCastBlocker.SetActive(true);
            float lastPercentage  = ClosePercentage;
            float startPercentage = ClosePercentage;
            
            while (panelState == State.Drag)
            {
                if (panelState != State.Drag)
                    yield return null;
                
                // Keeps the handle's offset from the panel so the handle stays under the pointer's
                // Y while the panel is clamped to its limits.
                float deviance = panelTransform.position.y - buttonTransform.position.y;
                if (PlayerInput.CurrentMouse != null)
                {
                    SetPanelAtPosition(Mathf.Clamp(PlayerInput.CurrentMouse.position.ReadValue().y + deviance, GetMinPanelWorldLimit(), GetMaxPanelWorldLimit()));
                }
                else
                {
                    SetPanelAtPosition(Mathf.Clamp(UnityEngine.Input.mousePosition.y + deviance, GetMinPanelWorldLimit(), GetMaxPanelWorldLimit()));
                }
                UpdateScrollViewSize();

                UpdateConditions(lastPercentage);
                lastPercentage = ClosePercentage;
                
                if (canCancelDrag)
                {
                   // Once the drag has moved the percentage more than cancelClickPercentage in
                   // either direction, the release is no longer treated as a click.
                   if (ClosePercentage - startPercentage > cancelClickPercentage || ClosePercentage - startPercentage < -cancelClickPercentage)
                   {
                       canCancelDrag = false;
                   }
                }
                yield return null;
            }
            dragRayCastBlocker.SetActive(false);
        }

        /// <summary>
        /// The drag starts immediately, so even a quick click moves the panel. After clickWaitTime
        /// seconds canCancelDrag is cleared, so only a release inside that window counts as a
        /// click.
        /// </summary>
        private IEnumerator Timer()
        {
            StartCoroutine(DragUpdate());
            
            canCancelDrag = true;
            float timer = 0;
            while (timer < clickWaitTime)
            {
                timer += Time.deltaTime;
                yield return null;
            }
            canCancelDrag = false;
            timerRoutine  = null;
        }

        private IEnumerator OpenAnimation()
        {
            panelState = State.OpenAnimation;

            float timer    = 0;
            float start_Y  = panelTransform.position.y;
            // The duration is scaled by the distance left. With 0.25 seconds at ClosePercentage
            // 0.6 it is 0.15 seconds. The target limit is re-read each frame, and the loop ends
            // once Y reaches the fully open limit.
            float time     = panelAnimationTime * ClosePercentage;
            
            while (!IsFullyOpen)
            {
                timer += Time.deltaTime;
                float value = Mathf.Lerp(start_Y, GetMinPanelWorldLimit(), timer/time);
                SetPanelAtPosition(value);
                yield return null;
            }
            onFullyOpenPanel?.Invoke();
            panelState = State.NONE;
        }

        private IEnumerator CloseAnimation()
        {
            CloseFilterToggleContainer();
            panelState = State.CloseAnimation;

            float timer    = 0;
            float start_Y  = panelTransform.position.y;
            // The duration is scaled the same way by OpenPercentage, and the loop ends once Y
            // reaches the closed limit.
            float time     = panelAnimationTime * OpenPercentage;
            
            while (!IsClosed)
            {
                timer += Time.deltaTime;
                float value = Mathf.Lerp(start_Y, GetMaxPanelWorldLimit(), timer/time);
                SetPanelAtPosition(value);
                yield return null;
            }
            onClosePanel?.Invoke();
            panelState = State.NONE;
        }

        /// <summary>
        /// Reuses the oldest row at the back of the list, moves it to the front, refills it and
        /// records its data in the game. With 10 rows, the eleventh add overwrites the first entry.
        /// The row is shown, and events fire, only when a toggle for the type exists and is on.
        /// </summary>
        public void AddNotificationEntry(NotificationType notificationType, string notificationLocaID, LocaTag[] locaParams)
        {
            NotificationEntry newEntry = listEntries[maxEntries-1];
            listEntries.RemoveAt(maxEntries-1);
            listEntries.Insert(0, newEntry);
            scrollbar.value = 0;
            
            newEntry.Set(notificationType, notificationLocaID, locaParams);
            Game.currentGame.AddNotificationEntryData(newEntry.NotificationEntryData);

            NotificationFilterToggle notificationFilterToggle = notificationFilterToggles.FirstOrDefault(x => x.NotificationType.Equals(notificationType));
            if (notificationFilterToggle && notificationFilterToggle.State)
            {
                newEntry.Activate();
                onAddNotification?.Invoke();
                
                if (IsClosed)
                {
                    onAddAndClosedNotification?.Invoke();
                }
            }
            else
            {
                newEntry.Deactivate();
            }
        }
        
        /// <summary>
        /// Takes prebuilt data and converts its color style first. It neither records the data in
        /// the game nor raises the add events.
        /// </summary>
        public void AddNotificationEntry(NotificationEntryData notificationEntryData)
        {
            NotificationEntry newEntry = listEntries[maxEntries-1];
            listEntries.RemoveAt(maxEntries-1);
            listEntries.Insert(0, newEntry);
            scrollbar.value = 0;

            notificationEntryData.UpdateToColorStyle();
            newEntry.Set(notificationEntryData);

            NotificationFilterToggle notificationFilterToggle = notificationFilterToggles.FirstOrDefault(x => x.NotificationType.Equals(notificationEntryData.notificationType));
            if (notificationFilterToggle && notificationFilterToggle.State)
            {
                newEntry.Activate();
            }
            else
            {
                newEntry.Deactivate();
            }
        }

        /// <summary>
        /// Hides a row by list position, where 0 is the newest.
        /// </summary>
        public void RemoveNotification(int index)
        {
            listEntries[index].gameObject.SetActive(false);
        }
        /// <summary>
        /// Only hides rows. Their data stays until the row is reused.
        /// </summary>
        public void ClearNotifications()
        {
            foreach (NotificationEntry notificationEntry in listEntries.Where(x => x.gameObject.activeSelf))
            {
                notificationEntry.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// Returns data newest-first, for rows whose GameObject is itself active.
        /// </summary>
        public List<NotificationEntryData> GetEntryData()
        {
            List<NotificationEntryData> list = new List<NotificationEntryData>();
            list.AddRange(listEntries.Where(x => x.gameObject.activeSelf).Select(n => n.NotificationEntryData));
            return list;
        }

        private void CreateNotifications()
        {
            listEntries           = new List<NotificationEntry>(maxEntries);
            for (int i = 0; i < maxEntries; i++)
            {
                NotificationEntry newRow = Instantiate(listEntryPrefab, listEntryContainer).GetComponent<NotificationEntry>();
                listEntries.Add(newRow);
            }
        }

        /// <summary>
        /// Reapplies the filters to every row, then saves the toggle states.
        /// </summary>
        public void UpdateShownEntries()
        {
            for (int i = listEntries.Count - 1; i >=0; i--)
            {
                bool isActive = false;
                
                foreach (NotificationFilterToggle notificationFilterToggle in notificationFilterToggles)
                {
                    if (listEntries[i].NotificationEntryData.notificationType.Equals(notificationFilterToggle.NotificationType) && notificationFilterToggle.State)
                    {
                        isActive = true;
                        listEntries[i].Activate();
                        break;
                    }
                }

                if (!isActive)
                {
                    listEntries[i].Deactivate();
                }
            }
            SaveToggleStates();
        }

        /// <summary>
        /// Writes one code per toggle, each followed by a space, in list order. This is the string
        /// passed to OnInitialize in Init, so the toggle order must stay stable.
        /// </summary>
        private void SaveToggleStates()
        {
            string result = "";
            foreach (NotificationFilterToggle notificationFilterToggle in notificationFilterToggles)
            {
                result += notificationFilterToggle.State ? notificationFilterToggle.ActiveStateCode : notificationFilterToggle.InActiveStateCode;
                result += " ";
            }
            CurrentSettings.SetNotificationFiltersValue(result);
        }

        public void ToggleFilterContainer()
        {
            filterToggleContainer.SetActive(!filterToggleContainer.activeSelf);
        }

        private void CloseFilterToggleContainer()
        {
            if (filterToggleContainer.activeSelf)
            {
                filterToggleContainer.SetActive(false);
            }
        }
        
        public enum State
        {
            NONE,
            PrepareDrag,
            OpenAnimation,
            CloseAnimation,
            Drag,
            Disabled,
        }
    }
}
