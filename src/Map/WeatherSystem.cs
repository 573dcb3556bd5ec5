/*
 * Centres this object over the hex map once the game and map are ready, and shows or hides cloud
 * and cloud-shadow objects from the current settings. Start hooks Initialize to game
 * initialization, applies the cloud settings once and re-applies them on each change; OnDestroy
 * removes both hooks.
 */
using System.Collections.Generic;
using SelviNia.Gameplay;
using SelviNia.Settings;
using UnityEngine;

namespace SelviNia.Map
{
    public class WeatherSystem : MonoBehaviour
    {


        HexGrid hexGrid;
        float mapSizeX;
        float mapSizeZ;


        /// <summary>
        /// Draws the map rectangle from the origin to (mapSizeX, mapSizeZ) at height 0; both sizes
        /// stay 0 until Initialize runs.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(new Vector3(0, 0, 0), new Vector3(mapSizeX, 0, 0));
            Gizmos.DrawLine(new Vector3(mapSizeX, 0, 0), new Vector3(mapSizeX, 0, mapSizeZ));
            Gizmos.DrawLine(new Vector3(mapSizeX, 0, mapSizeZ), new Vector3(0, 0, mapSizeZ));
            Gizmos.DrawLine(new Vector3(0, 0, mapSizeZ), new Vector3(0, 0, 0));
        }


        private void Start()
        {
            Game.currentGame.onGameInitializationComplete += Initialize;
            UpdateClouds();
            CurrentSettings.cloudsBehaviourChangeEvent += UpdateClouds;
        }

        void OnDestroy()
        {
            Game.currentGame.onGameInitializationComplete -= Initialize;
            CurrentSettings.cloudsBehaviourChangeEvent -= UpdateClouds;
        }

        /// <summary>
        /// Finds the object named "Hex Grid" on first use, then sizes at once if its map is
        /// complete or waits for onMapCreationCompleted; any exception, such as a missing object,
        /// is swallowed.
        /// </summary>
        public void Initialize()
        {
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
            catch (System.Exception)
            {
            }
        }

        public void Initialize(HexGrid hexGrid)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;

            // Sizes come from the field this.hexGrid, not the parameter. Example: 3 chunks each
            // way give 3 × 4 × 8.660254 × 2 ≈ 207.85 and 3 × 4 × 10 × 1.5 = 180, moving the object
            // to about (103.9, 0, 90).
            mapSizeX = this.hexGrid.chunkCountX * 4 * 8.660254f * 2f;
            mapSizeZ = this.hexGrid.chunkCountZ * 4 * 10f * 1.5f;


            Vector3 repositionOffset = new Vector3(mapSizeX / 2f, 0, mapSizeZ / 2f);



            transform.localPosition = repositionOffset;
        }
        #region Clouds
        [SerializeField] List<GameObject> cloudGameObjects = new List<GameObject>();
        [SerializeField] List<GameObject> cloudShadowGameObjects = new List<GameObject>();

        /// <summary>
        /// Reads both toggles on every call, so it serves both the start-up call and the settings
        /// change event.
        /// </summary>
        public void UpdateClouds()
        {
            bool cloudsActive = CurrentSettings.ReadCloudsToggledAsBoolean();

            foreach(var cloud in cloudGameObjects)
            {
                cloud.SetActive(cloudsActive);
            }

            bool cloudShadowsActive = CurrentSettings.ReadCloudShadowsToggledAsBoolean();

            foreach (var cloudShadow in cloudShadowGameObjects)
            {
                cloudShadow.SetActive(cloudShadowsActive);
            }
        }

        #endregion
    }
}
