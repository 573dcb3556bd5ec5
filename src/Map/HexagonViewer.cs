/*
 * Declares a component whose Inspector toggles choose which inner and outer hexagon outlines and
 * perturbation areas to show, and whether to disable the object or gizmos on start.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.Map
{
    public class HexagonViewer : MonoBehaviour
    {
        [SerializeField] private bool disableGameobjectOnStart;
        [SerializeField] private bool showInnerHexagon;
        [SerializeField] private bool showOuterHexagon;
        [SerializeField] private bool showInnerHexagonOfOuterCells;
        [SerializeField] private bool showOuterHexagonOfOuterCell;

        [SerializeField] private bool showInnerPerturbationArea;


        private List<Vector2Int> neighbors;
        [SerializeField] private bool disableGizmosOnStart = true;
    }
}
