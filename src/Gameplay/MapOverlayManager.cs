/*
 * Coordinates every MapOverlay component on its own GameObject. Once the game reports that
 * initialization is complete, it collects those overlays, subscribes to the change events of each
 * regular hex cell, and asks each overlay to build its UI. Each cell event is turned into an
 * UpdateType and sent only to overlays that declare interest in it. Static and instance methods
 * let callers toggle, enable, disable or hide overlays, found by name or by type. Until Initialize
 * has run, mapOverlays is null, so lookups return null and HideOverlays does nothing.
 */
using SelviNia.Configs;
using SelviNia.Map;
using UnityEngine;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// Responsible for overlay management allowing you to switch between overlays 
    /// and update the data of all overlays at the same time.
    /// </summary>
    public class MapOverlayManager : MonoBehaviour
    {
        //---------------------------------------------------------------------
        // ENUMS
        //---------------------------------------------------------------------

        public enum OverlayType
        {
            /// <summary>
            /// Compared against each overlay's GetOverlayType. GetMapOverlayByType returns the
            /// first overlay whose type is equal.
            /// </summary>
            None            = 0,
            Grid            = 1,
            Resources       = 2,
            BuildingSpots   = 3,
            BuildingMode    = 4,
        }

        /// <summary>
        /// Every hex cell event is mapped to one of these values. Only overlays whose HasUpdateType
        /// accepts that value receive OnOverlayUpdate.
        /// </summary>
        public enum UpdateType
        {
            None                        = 0,
            OnElevationUpdate           = 1,
            OnBuildingPlacementUpdate   = 2,
            OnFeatureUpdate             = 3,
            OnBlockerUpdate             = 4,
        }

        //---------------------------------------------------------------------
        // VARIABLES
        //---------------------------------------------------------------------
        [SerializeField]
        private RectTransform overlayButtonContainer;
        /// <summary>
        /// Toggled by HideContent on its own, separately from the manager's GameObject.
        /// </summary>
        [SerializeField]
        private RectTransform content;

        /// <summary>
        /// Filled in Initialize from the components on this same GameObject, so an overlay attached
        /// elsewhere is never managed.
        /// </summary>
        private MapOverlay[] mapOverlays;
                
        private static MapOverlayManager _instance;

        /// <summary>
        /// Searches the scene when the cached reference is null, for example when accessed before
        /// Awake or after OnDestroy has cleared it.
        /// </summary>
        public static MapOverlayManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<MapOverlayManager>();
                }

                return _instance;
            }
        }

        //---------------------------------------------------------------------
        // LIFECYCLE
        //---------------------------------------------------------------------

        private void Awake()
        {
            // Caching the instance here lets later accesses skip the scene search.
            _instance = this;
        }

        private void Start()
        {
            // Setup is deferred to the initialization-complete event because Initialize reads the
            // hex grid's cells and creates overlays for them.
            Game.currentGame.onGameInitializationComplete += Initialize;
        }

        private void OnDestroy()
        {
            // Clearing the reference makes the getter search again instead of returning this
            // destroyed component.
            _instance = null;
        }

        //---------------------------------------------------------------------
        // CREATION
        //---------------------------------------------------------------------

        private void Initialize()
        {
            // Unsubscribing first means a later raise of the event cannot register cell callbacks
            // or create overlays a second time.
            Game.currentGame.onGameInitializationComplete -= Initialize;

            mapOverlays = GetComponents<MapOverlay>();

            SetHexcellCallbacks();
            CreateOverlays();
        }

        private void CreateOverlays()
        {
            for (int i = 0; i < mapOverlays.Length; i++)
            {
                // Every overlay builds its canvas under the manager's parent transform and
                // receives the shared button container.
                mapOverlays[i].CreateOverlay(transform.parent, overlayButtonContainer);
            }
        }

        //---------------------------------------------------------------------
        // CALLBACKS FOR OVERLAY UPDATES
        //---------------------------------------------------------------------

        private void SetHexcellCallbacks()
        {
            HexCell[] cells = Game.currentGame.hexGrid.cells;

            for (int i = 0; i < cells.Length; i++)
            {
                // This uses the same filter the overlays apply when creating elements, so events
                // come only from cells that overlays can track.
                if (cells[i] != null && !cells[i].IsGhostCell && !cells[i].IsHalfOrThirdCell)
                {
                    cells[i].onElevationUpdate              += OnElevationUpdate;
                    // Regular and merged building placements both map to
                    // OnBuildingPlacementUpdate.
                    cells[i].onBuildingPlacement            += OnBuildingPlacementUpdate;
                    cells[i].onMergedBuildingPlacement      += OnBuildingPlacementUpdate;
                    cells[i].onChangeFeature                += OnFeatureUpdate;
                    cells[i].onChangeBlocker                += OnBlockerUpdate;
                }
            }
        }

        private void OnElevationUpdate(HexCell hexCell)
        {
            OnHexcellUpdate(hexCell, UpdateType.OnElevationUpdate);
        }

        private void OnBuildingPlacementUpdate(HexCell hexCell)
        {
            OnHexcellUpdate(hexCell, UpdateType.OnBuildingPlacementUpdate);
        }

        private void OnFeatureUpdate(HexCell hexCell)
        {
            OnHexcellUpdate(hexCell, UpdateType.OnFeatureUpdate);
        }

        private void OnBlockerUpdate(HexCell hexCell)
        {
            OnHexcellUpdate(hexCell, UpdateType.OnBlockerUpdate);
        }

        private void OnHexcellUpdate(HexCell hexCell, UpdateType updateType)
        {
            // For example, a blocker change on one cell reaches only the overlays whose
            // HasUpdateType includes OnBlockerUpdate. Each of those overlays is called once.
            for (int i = 0; i < mapOverlays.Length; i++)
            {
                if (mapOverlays[i].HasUpdateType(updateType))
                {
                    mapOverlays[i].OnOverlayUpdate(hexCell);
                }
            }
        }

        //---------------------------------------------------------------------
        // PUBLIC INTERFACE
        //---------------------------------------------------------------------

        public static void HideUI(bool state)
        {
            if (Instance == null)
            {
                return;
            }

            // HideUI(true) deactivates the manager's GameObject and hides every overlay.
            // HideUI(false) reactivates the GameObject and unhides every overlay.
            Instance.gameObject.SetActive(!state);
            Instance.HideOverlays(state);
        }

        public static void HideContent(bool state, bool hideOverlays)
        {
            if (Instance == null)
            {
                return;
            }

            // The content state and the overlay state are independent, so the content can be
            // hidden while the overlays stay shown.
            Instance.content.gameObject.SetActive(!state);
            Instance.HideOverlays(hideOverlays);
        }

        public static void ToggleOverlay(OverlayType type)
        {
            if (Instance == null)
            {
                return;
            }

            Instance.ToggleOverlayByType(type);
        }

        /// <summary>
        /// An unknown name is silently ignored, as is any call made before Initialize.
        /// </summary>
        public void ToggleOverlay(string name)
        {
            MapOverlay overlay = GetMapOverlayByName(name);

            if (overlay != null)
            {
                overlay.ToggleOverlay();
            }
        }

        public void ToggleOverlayByType(OverlayType type)
        {
            MapOverlay overlay = GetMapOverlayByType(type);

            if (overlay != null)
            {
                overlay.ToggleOverlay();
            }
        }

        public void SetOverlay(string name, bool state)
        {
            MapOverlay overlay = GetMapOverlayByName(name);

            if (overlay != null)
            {
                SetOverlayState(overlay, state);
            }
        }

        public void SetOverlay(OverlayType type, bool state)
        {
            MapOverlay overlay = GetMapOverlayByType(type);

            if (overlay != null)
            {
                SetOverlayState(overlay, state);
            }
        }

        /// <summary>
        /// Unlike ToggleOverlay, this sets an explicit state: true calls OnOverlayEnable and false
        /// calls OnOverlayDisable.
        /// </summary>
        public void SetOverlayState(MapOverlay mapOverlay, bool state)
        {
            if (state)
            {
                mapOverlay.OnOverlayEnable();
            }
            else
            {
                mapOverlay.OnOverlayDisable();
            }
        }

        public MapOverlay GetMapOverlayByName(string name)
        {
            if (mapOverlays == null)
            {
                return null;
            }

            for (int i = 0; i < mapOverlays.Length; i++)
            {
                // String == compares values, and the first overlay with a matching name is
                // returned.
                if (mapOverlays[i].GetOverlayName == name)
                {
                    return mapOverlays[i];
                }
            }

            return null;
        }

        public MapOverlay GetMapOverlayByType(OverlayType type)
        {
            if (mapOverlays == null)
            {
                return null;
            }

            for (int i = 0; i < mapOverlays.Length; i++)
            {
                if (mapOverlays[i].GetOverlayType == type)
                {
                    return mapOverlays[i];
                }
            }

            return null;
        }

        //---------------------------------------------------------------------
        // MANAGE VISIBILITY
        //---------------------------------------------------------------------

        private void HideOverlays(bool state)
        {
            if (mapOverlays == null)
            {
                return;
            }

            for (int i = 0; i < mapOverlays.Length; i++)
            {
                // Each overlay receives the same flag. The canvas-based overlays switch their
                // canvas object only while they are active.
                mapOverlays[i].Hide(state);
            }
        }
    }
}
