/*
 * Calls CurrentSettings.ReadCurrentLanguage once, when the component starts.
 */
using SelviNia.Settings;
using UnityEngine;

namespace SelviNia.Loca
{
    public class Localizer : MonoBehaviour
    {
        private void Start()
        {
            CurrentSettings.ReadCurrentLanguage();
        }
    }
}
