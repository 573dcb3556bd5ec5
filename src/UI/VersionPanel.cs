/*
 * On start, fills the version type label from a localization key and the version number label from
 * Application.version, each only when its flag is set.
 */
using SelviNia.Loca;
using UnityEngine;

namespace SelviNia.UI
{
    public class VersionPanel : MonoBehaviour
    {
        [SerializeField] private bool showVersionType;
        [SerializeField] private bool showVersionNumber;

        [SerializeField] private TMPLocalization versionType;
        [SerializeField] private TMPLocalization versionNumber;

        [SerializeField] private string versionTypeLoca = "";

        private void Start()
        {
            if (showVersionType)
            {
                versionType.SetLoca(versionTypeLoca);
            }
        
            if (showVersionNumber)
            {
                versionNumber.SetLoca(Application.version.ToString());
            }
        }
    }
}
