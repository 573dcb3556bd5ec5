/*
 * Singleton panel that keeps one on-screen hint per HexCell and holds it over the cell as the map
 * camera moves. Hints are reference counted: a create request for a cell that already has a hint
 * raises its count, a destroy request lowers it, and the hint is destroyed and forgotten when the
 * count falls below 1. Camera references are looked up only once the game reports initialization
 * complete; until then, new hints are created but not positioned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SelviNia.Map;
using SelviNia.Configs;
using SelviNia.Utilities;
using SelviNia.Gameplay;

namespace SelviNia.UI
{
    public class PositionHintPanel : Panel
    {
        [SerializeField] private Canvas canvas = null;
        [SerializeField] private PositionHint pingIconPrefab;

        private static PositionHintPanel instance;
        public static PositionHintPanel Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<PositionHintPanel>();

                return instance;
            }
        }

        private bool initialized = false;

        private Dictionary<HexCell, PositionHint> pingHints = new Dictionary<HexCell, PositionHint>();

        private Camera mainCamera = null;
        private HexMapCamera hexMapCamera;
        private RectTransform rect = null;

        /// <summary>
        /// Canvas size in screen pixels: sizeDelta is in canvas units, so 1920 units at scaleFactor
        /// 0.5 give 960.
        /// </summary>
        public float Width { get { return rect.sizeDelta.x * canvas.scaleFactor; } }
        public float Height { get { return rect.sizeDelta.y * canvas.scaleFactor; } }
        public float ScaleFactor { get { return canvas.scaleFactor; } }

        void Awake()
        {
            instance = this;
        }

        public override void Start()
        {
            base.Start();

            Game.currentGame.onGameInitializationComplete += Initialize;
        }

        private void Initialize()
        {
            SetReferences();

            initialized = true;
        }

        private void SetReferences()
        {
            rect = canvas.GetComponent<RectTransform>();
            mainCamera = Camera.main;
            hexMapCamera = HexMapCamera._hexMapCamera;
        }

        void Update()
        {
            // The initialized check comes first so hexMapCamera is not read before SetReferences
            // has run; positions are refreshed only on frames where the camera is moving.
            bool isCameraMoving = initialized && hexMapCamera.IsMoving;
            OnUpdate(isCameraMoving);
        }

        private void OnUpdate(bool state = true)
        {
            if (state)
            {
                UpdatePositions();
            }
        }

        private void UpdatePositions()
        {
            foreach (var item in pingHints)
            {
                SetCellPosition(item.Value, item.Key);
            }
        }

        private void SetCellPosition(PositionHint hint, HexCell hexCell)
        {
            hint.SetCellPosition(hexCell.Position, GetScreenSpacePosition(hexCell));
        }

        private Vector2 GetScreenSpacePosition(HexCell hexCell)
        {
            // WorldToScreenPoint returns pixel coordinates plus depth; converting to Vector2 drops
            // the depth.
            return mainCamera.WorldToScreenPoint(hexCell.WorldPosition);
        }

        public void TryCreatePingHint(HexCell hexCell)
        {
            pingHints.TryGetValue(hexCell, out PositionHint hint);

            if (hint == null)
            {
                hint = Instantiate(pingIconPrefab, content);
                hint.Initialize(hexCell);

                // Before initialization no camera is known, so the hint keeps its prefab position
                // until the first frame the camera moves after initialization.
                if (initialized)
                {
                    hint.SetCellPosition(hexCell.Position, GetScreenSpacePosition(hexCell));
                }

                pingHints.TryAdd(hexCell, hint);
            }
            else
            {
                hint.IncreaseHintCount();
            }
        }

        public void TryDestroyPingHint(HexCell hexCell)
        {
            pingHints.TryGetValue(hexCell, out PositionHint hint);

            if (hint != null)
            {
                // The hint survives while the returned count stays at 1 or more. The GameObject
                // and the dictionary entry are removed together, so a later create request builds
                // a fresh hint.
                if (hint.DecreaseHintCount() < 1)
                {
                    Destroy(hint.gameObject);
                    pingHints.Remove(hexCell);
                }

            }
        }
    }
}
