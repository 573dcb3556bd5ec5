using UnityEngine;

namespace SelviNia.Map
{
    /// <summary>
    /// Slot for a wave-function-collapse map generator. HexGrid keeps a serialized reference to it
    /// but always builds the map with its default generator, so nothing is asked of this component.
    /// </summary>
    public class WFCMapGeneration : MonoBehaviour
    {
    }
}
