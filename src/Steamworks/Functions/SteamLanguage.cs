/*
 * Maps Steam's current game language to the game's LocaLanguage and stores the result in a static
 * field when the component is enabled with Steam running.
 */
using UnityEngine;
using SelviNia.Settings;
using Selvinia.Steamworks;

namespace Steamworks.Functions {

    public class SteamLanguage : MonoBehaviour {

        /// <summary>
        /// Stays null when Steam was not initialized or this is not a Steam project, so readers can
        /// tell that no Steam language is known.
        /// </summary>
        public static LocaLanguage? steamLanguage = null;

        void OnEnable() {
            if (SteamManager.Initialized && SteamManager.IsSteamProject) {
                steamLanguage = ConvertFromSteamLanguage();
            }
        }

        public static LocaLanguage ConvertFromSteamLanguage() {
            string currentLanguage = SteamApps.GetCurrentGameLanguage();


            // Both Chinese codes map to the same LocaLanguage value.
            switch (currentLanguage) {
                case "english": return LocaLanguage.english;
                case "german": return LocaLanguage.german;
                case "french": return LocaLanguage.french;
                case "italian": return LocaLanguage.italian;
                case "spanish": return LocaLanguage.spanishspain;
                case "portuguese": return LocaLanguage.portuguesebrazil;
                case "dutch": return LocaLanguage.dutch;
                case "polish": return LocaLanguage.polish;
                case "russian": return LocaLanguage.russian;
                case "japanese": return LocaLanguage.japanese;
                case "koreana": return LocaLanguage.korean;
                case "schinese":
                case "tchinese": return LocaLanguage.chinesesimple;

            }

            // Any language code not listed in the switch falls back to English.
            return LocaLanguage.english;  //return english default
        }
    }
}
