/*
 * Hands out pooled screen elements over hex cells from four per-type lists and looks up existing
 * elements before taking a free one. Animated labels are matched by cell and building type, range
 * labels by cell and origin, and buttons by cell alone. Plain labels come straight from the cell's
 * own pointsLabel. GetFree is shared by every getter: it reuses an inactive element or makes a new
 * one and activates it. A single static instance is set in Awake, or found or created on first
 * access.
 */
using System.Collections.Generic;
using SelviNia.Map;
using UnityEngine;

namespace SelviNia.UI
{
    /// <summary>
    /// Hands out the screen labels and buttons that sit over hex cells, reusing inactive ones.
    /// Elements come from the prefabs when set, else they are made bare.
    /// </summary>
    public class InWorldUiPoolingSystem : MonoBehaviour
    {
        /// <summary>
        /// Parent for newly made elements; when unset they go under this object's own transform.
        /// </summary>
        [SerializeField] private RectTransform container;
        [SerializeField] private PointsLabel pointsLabelPrefab;
        [SerializeField] private PointsLabelAnimated pointsLabelAnimatedPrefab;
        [SerializeField] private PointsRangeLabelAnimated pointsRangeLabelAnimatedPrefab;
        [SerializeField] private BuildingButton buildingButtonPrefab;

        /// <summary>
        /// Each list holds elements in use (active) and free ones (inactive); destroyed entries
        /// stay until GetFree prunes them.
        /// </summary>
        private readonly List<PointsLabel> pointsLabels = new List<PointsLabel>();
        private readonly List<PointsLabelAnimated> pointsLabelsAnimated = new List<PointsLabelAnimated>();
        private readonly List<PointsRangeLabelAnimated> pointsRangeLabelsAnimated = new List<PointsRangeLabelAnimated>();
        private readonly List<BuildingButton> buildingButtons = new List<BuildingButton>();

        /// <summary>
        /// Set by Awake and cleared only by its own OnDestroy, so a later instance's reference is
        /// never wiped by an older one.
        /// </summary>
        private static InWorldUiPoolingSystem instance;

        /// <summary>
        /// The scene's pooling system, or a new one when the scene has none.
        /// </summary>
        public static InWorldUiPoolingSystem pointsLabelPoolingSystem
        {
            get
            {
                if (instance == null)
                {
                    // Without the include-inactive flag, this finds only active objects, so an
                    // inactive pooling system in the scene leads to a new one being made.
                    instance = FindObjectOfType<InWorldUiPoolingSystem>();
                    if (instance == null)
                    {
                        // A system made here has no container or prefabs, so GetFree builds bare
                        // components under its transform.
                        instance = new GameObject(nameof(InWorldUiPoolingSystem)).AddComponent<InWorldUiPoolingSystem>();
                    }
                }
                return instance;
            }
        }

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        public PointsLabel GetPooledPointsLabel(HexCell hexCell)
        {
            // An inactive label counts as released, so only an active one is handed back as-is.
            if (hexCell.pointsLabel != null && hexCell.pointsLabel.gameObject.activeSelf)
            {
                return hexCell.pointsLabel;
            }
            PointsLabel label = GetFree(pointsLabels, pointsLabelPrefab);
            label.SetHexCell(hexCell);
            return label;
        }

        public PointsLabelAnimated GetPooledPointsLabelAnimated(HexCell hexCell, PointsLabelBuildingType buildingType)
        {
            // Checking for an existing label first keeps one label per cell and building type
            // instead of stacking duplicates.
            PointsLabelAnimated label = GetExistingPooledPointsLabelAnimated(hexCell, buildingType);
            if (label == null)
            {
                label = GetFree(pointsLabelsAnimated, pointsLabelAnimatedPrefab);
                label.SetHexCell(hexCell);
                label.BuildingType = buildingType;
            }
            return label;
        }

        public PointsLabelAnimated GetExistingPooledPointsLabelAnimated(HexCell hexCell, PointsLabelBuildingType buildingType)
        {
            return pointsLabelsAnimated.Find(x => x != null && x.gameObject.activeSelf && x.GetHexCell() == hexCell && x.BuildingType == buildingType);
        }

        public PointsRangeLabelAnimated GetPooledPointsRangeLabelAnimated(HexCell hexCell, HexCell origin)
        {
            PointsRangeLabelAnimated label = GetExistingPooledPointsRangeLabelAnimated(hexCell, origin);
            if (label == null)
            {
                label = GetFree(pointsRangeLabelsAnimated, pointsRangeLabelAnimatedPrefab);
                label.SetHexCell(hexCell);
                label.Origin = origin;
            }
            return label;
        }

        public PointsRangeLabelAnimated GetExistingPooledPointsRangeLabelAnimated(HexCell hexCell, HexCell origin)
        {
            return pointsRangeLabelsAnimated.Find(x => x != null && x.gameObject.activeSelf && x.GetHexCell() == hexCell && x.Origin == origin);
        }

        public BuildingButton GetPooledBuildingButton(HexCell hexCell)
        {
            // Same reuse rule as the labels: one active button per cell.
            BuildingButton button = buildingButtons.Find(x => x != null && x.gameObject.activeSelf && x.GetHexCell() == hexCell);
            if (button == null)
            {
                button = GetFree(buildingButtons, buildingButtonPrefab);
                button.SetHexCell(hexCell);
            }
            return button;
        }

        /// <summary>
        /// An inactive element of the list, activated, or a new one added to it.
        /// </summary>
        private T GetFree<T>(List<T> elements, T prefab) where T : PooledUiElement
        {
            // Destroyed Unity objects compare equal to null; removing them first keeps the Find
            // below from touching a destroyed GameObject.
            elements.RemoveAll(x => x == null);
            // Being inactive is the only mark of a free element, so deactivating an element
            // returns it to the pool.
            T element = elements.Find(x => !x.gameObject.activeSelf);
            if (element == null)
            {
                Transform parent = container != null ? container : transform;
                if (prefab != null)
                {
                    element = Instantiate(prefab, parent);
                }
                else
                {
                    GameObject elementObject = new GameObject(typeof(T).Name);
                    elementObject.transform.SetParent(parent);
                    element = elementObject.AddComponent<T>();
                }
                elements.Add(element);
            }
            // Cleared so a reused element does not keep the position set by its previous use.
            element.customPosition = null;
            element.gameObject.SetActive(true);
            return element;
        }
    }
}
