/*
 * Declares an empty component with no fields or methods of its own.
 */
using UnityEngine;

namespace SelviNia.Map
{
    public class GizmoUtility : MonoBehaviour
    {
    }
}
