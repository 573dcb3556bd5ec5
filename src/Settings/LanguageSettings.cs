/*
 * Picks the localization language that matches the operating system language Unity reports.
 */
using UnityEngine;

namespace SelviNia.Settings
{
    public static class LanguageSettings
    {
        /// <summary>
        /// Converts the Unity system language into a LocaLanguage
        /// </summary>
        public static LocaLanguage ConvertFromSystemLanguage()
        {
            SystemLanguage systemLangauge = Application.systemLanguage;
            // Regional variants are fixed: Spanish maps to the Spain variant, Portuguese to the
            // Brazil variant, and all three Chinese values to the simplified one. Every language
            // not listed, including an unknown system language, falls back to English.
            switch (systemLangauge)
            {
                case SystemLanguage.English:
                    return LocaLanguage.english;
                case SystemLanguage.German:
                    return LocaLanguage.german;
                case SystemLanguage.French:
                    return LocaLanguage.french;
                case SystemLanguage.Italian:
                    return LocaLanguage.italian;
                case SystemLanguage.Spanish:
                    return LocaLanguage.spanishspain;
                case SystemLanguage.Portuguese:
                    return LocaLanguage.portuguesebrazil;
                case SystemLanguage.Dutch:
                    return LocaLanguage.dutch;
                case SystemLanguage.Polish:
                    return LocaLanguage.polish;
                case SystemLanguage.Russian:
                    return LocaLanguage.russian;
                case SystemLanguage.Japanese:
                    return LocaLanguage.japanese;
                case SystemLanguage.Korean:
                    return LocaLanguage.korean;
                case SystemLanguage.Chinese:
                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.ChineseTraditional:
                    return LocaLanguage.chinesesimple;
                default:
                    return LocaLanguage.english;
            }
        }
    }
}
