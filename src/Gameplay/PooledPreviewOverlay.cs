/*
 * Owns the center element of the building preview and forwards the game's preview events to
 * PreviewSystem. It toggles IsActive so the pooled overlay shows only during a preview. It sets
 * itself as the static Instance when its elements are created, and it pushes its two inspector
 * flags into PreviewSystem then and after inspector edits.
 */
using SelviNia.Buildings;
using SelviNia.Configs;
using SelviNia.Map;
using UnityEngine;

namespace SelviNia.Gameplay
{
    public class PooledPreviewOverlay : UiPooledOverlay2D
    {
        /// <summary>
        /// Set in CreateElements, so Instance is null before that, and a later-created overlay
        /// replaces it.
        /// </summary>
        private static PooledPreviewOverlay instance;
        public static PooledPreviewOverlay Instance => instance;

        [SerializeField]
        private GameObject centerElement;

        [SerializeField]
        private bool useInternalPreviewSystem;

        [SerializeField, Tooltip("Shows the center element even if not buildable.")]
        private bool showWhenNotBuildable;

        private IOverlayCell iCenterElement;

        protected override void CreateElements()
        {
            PreviewSystem.UseInternalPreviewSystem = useInternalPreviewSystem;
            PreviewSystem.ShowWhenNotBuildable = showWhenNotBuildable;

            // prevents the Avalibility overlay from being shown upon creation of the preview
            IsActive = false;

            instance = this;
            // Created before the base elements; UpdatePositions and DeactivateAll handle it
            // alongside the pooled ones.
            CreateCenterElement();
            base.CreateElements();

            Game.currentGame.onCreatePreview += OnCreatePreview;
            Game.currentGame.onDeselectPreview += OnDeslectPreview;
            Game.currentGame.onShowPreview += OnShowPreview;
            Game.currentGame.onHidePreview += OnHidePreview;
        }

        protected override void UpdatePositions()
        {
            base.UpdatePositions();
            SetCellPosition(iCenterElement);
        }

        public override void DeactivateAll()
        {
            DeactivateCenterElement();
            base.DeactivateAll();
        }

        private void CreateCenterElement()
        {
            // The prefab must carry an IOverlayCell component, since the result is used without a
            // null check.
            iCenterElement = Instantiate(centerElement, canvasTransform).GetComponent<IOverlayCell>();
            iCenterElement.Initialize(-1);
        }

        public void ActivateCenterElement(int index)
        {
            iCenterElement.Show(true, index);
            SetCellPosition(iCenterElement);
        }

        public void DeactivateCenterElement()
        {
            iCenterElement.Show(false);
        }

        private void OnCreatePreview(SelviNia.Configs.Building building)
        {
            IsActive = true;
            // The overlay is enabled before PreviewSystem builds the preview, which also receives
            // the game's ExtraCard, MapMarker and MapPing.
            OnOverlayEnable();

            PreviewSystem.CreatePreview(building, Game.currentGame.ExtraCard, Game.currentGame.MapMarker, Game.currentGame.MapPing);
        }

        private void OnShowPreview(BuildingPreview buildingPreview, Building building, HexCell cell)
        {

            IsActive = true;
            PreviewSystem.ShowPreview(cell, buildingPreview);
        }

        private void OnDeslectPreview()
        {
            IsActive = false;
            OnOverlayDisable();
            PreviewSystem.ResetPreview();
        }

        private void OnHidePreview(BuildingPreview buildingPreview, Building building, HexCell cell)
        {
            // Unlike deselecting, hiding does not call OnOverlayDisable; it only marks the overlay
            // inactive.
            IsActive = false;

            PreviewSystem.HidePreview();
        }

        private void OnValidate()
        {
            // OnValidate runs after inspector edits, and the flags are pushed only while a game
            // exists.
            if (Game.currentGame != null)
            {
                PreviewSystem.UseInternalPreviewSystem = useInternalPreviewSystem;
                PreviewSystem.ShowWhenNotBuildable = showWhenNotBuildable;
            }
        }
    }
}
