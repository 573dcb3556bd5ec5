using System;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Settings;
using SelviNia.UI;
using TMPro;
using UnityEngine;

namespace SelviNia.Map.Editor
{
    /// <summary>
    /// Editor panel that starts a new map: its generate button hands fresh map data (the typed
    /// seed, or a random one when the field is empty, with the panel's size, shape and landscape)
    /// to HexMapEditorUi, which rebuilds the grid from it.
    /// </summary>
    public class GenerateMapPanel : Panel
    {
        [SerializeField] private TMP_InputField seedInput = null;
        [SerializeField] private MapSize mapSize = MapSize.Medium;
        [SerializeField] private MapShape mapShape = MapShape.Hexagon;
        [SerializeField] private LandscapeType landscape = LandscapeType.Normal;

        /// <summary>
        /// The second argument is a completion callback; SelectGenerate passes null.
        /// </summary>
        public Action<MapData, Action> onGenerate;

        private Action onOpen;

        private DialogPanel dialogPanel;

        /// <summary>
        /// Hides the base method. Opening asks about unsaved changes (onOpen); keyboard actions are
        /// off while the panel is open, so typing a seed triggers no shortcuts.
        /// </summary>
        public void ActivateContent(bool activate)
        {
            base.ActivateContent(activate);
            if (activate)
            {
                onOpen?.Invoke();
            }

            CurrentSettings.keyboardActionsDisabled = activate;
        }

        public void Initialize(DialogPanel dialogPanel, Action<MapData, Action> onGenerate = null, Action onOpen = null)
        {
            this.dialogPanel = dialogPanel;
            this.onGenerate = onGenerate;
            this.onOpen = onOpen;
        }

        public void SelectGenerate()
        {
            ActivateContent(false);
            string seed = seedInput != null ? seedInput.text : null;
            onGenerate?.Invoke(new MapData(seed, mapSize, mapShape, landscape, 0, Vector2.zero), null);
        }
    }
}
