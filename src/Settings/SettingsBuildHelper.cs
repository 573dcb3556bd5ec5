/*
 * Holds a serialized reference to the graphic quality list and nothing else.
 */
using UnityEngine;

namespace SelviNia.Settings
{
    public class SettingsBuildHelper : MonoBehaviour
    {
        [SerializeField] private GraphicQualities graphicQualitySettings;
    }
}
