/*
 * Flies one spawned object across the hex map on straight random passes from one map edge to a
 * different one, starting and ending mapOffset beyond the edges at a fixed height. Start waits for
 * the game's initialization event, Initialize then waits for the hex grid's map to finish, and
 * once it has, the map extents are computed and the object is spawned. Update moves it each frame
 * once it exists. Every arrival at the end point picks a fresh pair of edges and places the object
 * at the new start.
 */
#region

using System.Collections.Generic;
using SelviNia.Map;
using SelviNia.Utilities;
using UnityEngine;

#endregion

namespace SelviNia.Gameplay
{
    public class EventMovingObjectManager : MonoBehaviour
    {
        /// <summary>
        /// Edge codes; they fill the list DetermineRandomPositions draws from, and
        /// GetRandomPositionByDirection maps each one to a side of the map rectangle.
        /// </summary>
        private const int DIRECTION_TOP    = 0;
        private const int DIRECTION_RIGHT  = 1;
        private const int DIRECTION_LEFT   = 2;
        private const int DIRECTION_BOTTOM = 3;

        [SerializeField]
        private GameObject objectPrefab;
        [SerializeField]
        private float      movementSpeed = 2; 

        private HexGrid     hexGrid;
        /// <summary>
        /// Map extents in world units, set by Initialize(HexGrid); edge points range from 0 to
        /// these values.
        /// </summary>
        private float       mapSizeX;
        private float       mapSizeZ;

        private GameObject movingObject;
        private Vector3    endPosition;
        private int        randomEndDirection;

        /// <summary>
        /// World y of every start and end point, so each pass stays level.
        /// </summary>
        [SerializeField]
        private float height = 50; 
        /// <summary>
        /// Distance added before the start edge point and after the end edge point along the flight
        /// line, so the object appears and vanishes outside the map.
        /// </summary>
        [SerializeField]
        private float mapOffset = 500;

        private void Start()
        {
            Game.currentGame.onGameInitializationComplete += Initialize;
        }

        public void Initialize()
        {
            try
            {
                // The grid is looked up by name once. If no object called "Hex Grid" exists, Find
                // returns null, GetComponent throws, and the catch below ends setup with nothing
                // spawned.
                if (hexGrid == null)
                    hexGrid = GameObject
                        .Find("Hex Grid")
                        .GetComponent<HexGrid>();

                if (hexGrid.mapCreationCompleted)
                {
                    Initialize(hexGrid);
                }
                else
                {
                    // Setup is deferred until the grid reports its map finished, since the extents
                    // depend on its chunk counts.
                    hexGrid.onMapCreationCompleted += () =>
                    {
                        Initialize(hexGrid);
                    };
                }
            }
            catch (System.Exception)
            {
                // - if we're doing a demo purpose scene
                return;
            }
        }
        public void Initialize(HexGrid hexGrid)
        {
            // Example: chunkCountX 2 gives 2*4*8.660254*2 = 138.56, and chunkCountZ 3 gives
            // 3*4*10*1.5 = 180.
            mapSizeX = this.hexGrid.chunkCountX * 4 * 8.660254f * 2f;
            mapSizeZ = this.hexGrid.chunkCountZ * 4 * 10 * 1.5f;

            StartNewMoveCycle();
        }

        private void Update()
        {
            if (movingObject != null)
            {
                MoveObject();
            }
        }

        private void MoveObject()
        {
            // MoveTowards never overshoots and returns the target exactly once it is within one
            // step, so the exact equality check below is reached.
            float step = movementSpeed * Time.deltaTime;
            movingObject.transform.position =
                Vector3.MoveTowards(movingObject.transform.position,
                    endPosition, step);

            if (movingObject.transform.position == endPosition)
            {
                // Arrival starts the next pass by moving the object straight to a new start point.
                DetermineRandomPositions();
            }
        }

        private void StartNewMoveCycle()
        {
            // The prefab is instantiated once, as a child of this object, and reused for every
            // pass.
            if (movingObject == null)
                movingObject = Instantiate(objectPrefab, transform);

            DetermineRandomPositions();
        }

        private void DetermineRandomPositions()
        {
            // The drawn start entry is removed before the end is drawn, so the two edges always
            // differ and every pass crosses the map.
            List<int> directions = new List<int>
                {DIRECTION_TOP, DIRECTION_RIGHT, DIRECTION_LEFT, DIRECTION_BOTTOM};

            int randomStartIndex = Helper.RandomRange(0, directions.Count);
            int randomStartDirection = directions[randomStartIndex];
            directions.RemoveAt(randomStartIndex);
            randomEndDirection = directions[Helper.RandomRange(0, directions.Count)];

            Vector3 randomStartPosition =
                GetRandomPositionByDirection(randomStartDirection);
            Vector3 randomEndPosition =
                GetRandomPositionByDirection(randomEndDirection);

            // Example: start (0, 50, 100), end (138.56, 50, 100) and mapOffset 500 give direction
            // (1, 0, 0), a spawn at (-500, 50, 100) and a target at (638.56, 50, 100).
            Vector3 direction =
                (randomEndPosition - randomStartPosition).normalized;
            endPosition = randomEndPosition + direction * mapOffset;
            movingObject.transform.position =
                randomStartPosition - direction * mapOffset;
            
            movingObject.transform.LookAt(endPosition);
        }

        private void StartMoveToNewPosition()
        {
            Vector3 randomStartPosition =
                movingObject.transform.position;

            List<int> directions = new List<int>
                {DIRECTION_TOP, DIRECTION_RIGHT, DIRECTION_LEFT, DIRECTION_BOTTOM};

            directions.RemoveAt(randomEndDirection);
            randomEndDirection = directions[Helper.RandomRange(0, directions.Count)];


            Vector3 randomEndPosition =
                GetRandomPositionByDirection(randomEndDirection);

            Vector3 direction =
                (randomEndPosition - randomStartPosition).normalized;
            endPosition = randomEndPosition + direction * mapOffset;
            movingObject.transform.position = randomStartPosition;
            
            movingObject.transform.LookAt(endPosition);
        }

        private Vector3 GetRandomPositionByDirection(int direction)
        {
            Vector3 randomPosition = Vector3.zero;
            randomPosition.y = height;

            // Each case pins one coordinate to an edge of the rectangle from (0, 0) to (mapSizeX,
            // mapSizeZ) and draws the other coordinate along that edge; any other value leaves x
            // and z at 0.
            switch (direction)
            {
                case DIRECTION_TOP:
                    randomPosition.x = mapSizeX;
                    randomPosition.z =
                        Helper.RandomRange(0f, mapSizeZ);
                    break;
                case DIRECTION_RIGHT:
                    randomPosition.x =
                        Helper.RandomRange(0f, mapSizeX);
                    randomPosition.z = mapSizeZ;
                    break;
                case DIRECTION_LEFT:
                    randomPosition.x = 0;
                    randomPosition.z =
                        Helper.RandomRange(0f, mapSizeZ);
                    break;
                case DIRECTION_BOTTOM:
                    randomPosition.x =
                        Helper.RandomRange(0f, mapSizeX);
                    randomPosition.z = 0;
                    break;
            }

            return randomPosition;
        }

    }
}
