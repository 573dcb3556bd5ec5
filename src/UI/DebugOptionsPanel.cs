/*
 * Stores a debug switch as an int in PlayerPrefs under playerPrefString_debug_useWfc: ToggleWFC
 * writes 1 or 0, and the static GetToggledWFC can be read without a panel instance, treating any
 * value above 0 as true and a missing key as 0. On Start the panel hides its content after the
 * base setup.
 */
using DG.Tweening;
using SelviNia.Configs;
using SelviNia.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class DebugOptionsPanel : Panel
    {
        public static string playerPrefString_debug_useWfc = "debug_useWFC";

        [SerializeField] private Toggle wfcToggle;

        public override void Start()
        {
            base.Start();
            SetContentActive(false);
        }

        private void ToggleWFC(bool value)
        {
            int v = value ? 1 : 0;
            PlayerPrefs.SetInt(playerPrefString_debug_useWfc, v);
        }

        public static bool GetToggledWFC()
        {
            int boolFromInt = PlayerPrefs.GetInt(playerPrefString_debug_useWfc, 0);
            if (boolFromInt > 0)
            {
                return true;
            }

            return false;
        }
    }
}
