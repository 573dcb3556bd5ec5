/*
 * Loads the localization table once before the first scene and answers text lookups for a key and
 * a language. Init loads the CSV asset through AddressablesHelper and parses it into a map from
 * localization ID to a map from language to text. The completion handler and the exception handler
 * both replace the shared table with whatever content they receive. Get falls back first to a
 * second language and then to a caller-given text, and the two-argument Get uses the key itself as
 * that text. Until a parse has run, every lookup returns its fallback text.
 */
using LumenWorks.Framework.IO.Csv;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SelviNia.AddressableUtilities;
using SelviNia.Settings;
using UnityEngine;

namespace SelviNia.Loca
{
    public class LocaDB
    {
        /// <summary>
        /// Asset address handed to the loader.
        /// </summary>
        private const string locaPath = "Assets/Scripts/Localization/localization.csv";

        /// <summary>
        /// Shared by every caller and replaced as a whole on each Init, so a lookup never sees a
        /// half-built table.
        /// </summary>
        private static Dictionary<string, Dictionary<LocaLanguage, string>> locaTexts =
            new Dictionary<string, Dictionary<LocaLanguage, string>>();


        /// <summary>
        /// Runs before the first scene loads, and Localization.OnValidate calls it again so that a
        /// reload picks up edits to the CSV.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Init()
        {
            AddressablesHelper.SyncLoadingTextAsset(locaPath,
                handleComplete: (loadedContent) =>
                {
                    locaTexts = ParseXml(loadedContent);
                },
                handleException: (loadedContent) =>
                {
                    locaTexts = ParseXml(loadedContent);
                }
                );
        }

        /// <summary>
        /// Parses semicolon-delimited CSV, not XML. The first row is a header and is skipped, and
        /// every field is trimmed. Column 0 holds the ID, and column n maps to the LocaLanguage
        /// value n - 1. For example, the row "quit;Quit;Beenden" becomes "quit" mapped to
        /// {(LocaLanguage)0: "Quit", (LocaLanguage)1: "Beenden"}.
        /// </summary>
        private static Dictionary<string, Dictionary<LocaLanguage, string>> ParseXml(string locaContent)
        {
            var locaTextsTemp = new Dictionary<string, Dictionary<LocaLanguage, string>>();

            StringBuilder locaReadLog = new StringBuilder("Localization lines read:");
            using (StringReader reader = new StringReader(locaContent))
            {
                using (var csv = new LumenWorks.Framework.IO.Csv.CsvReader(reader, hasHeaders: true, delimiter: ';', quote: '"', escape: '\\', comment: '\0', ValueTrimmingOptions.All))
                {
                    foreach (var line in csv)
                    {
                        // A row needs an ID and at least one text column, or it is ignored.
                        if (line.Length >= 2)
                        {
                            string locaID = line[0];
                            Dictionary<LocaLanguage, string> locaDict = new Dictionary<LocaLanguage, string>();
                            locaReadLog.Append("\n- \"")
                                    .Append(locaID)
                                    .Append("\": ");
                            for (int lang = 1; lang < line.Length; lang++)
                            {
                                LocaLanguage langEnum = (LocaLanguage)(lang - 1);

                                string locaTxt = line[lang];
                                locaDict[langEnum] = locaTxt;

                                locaReadLog.Append("\"")
                                        .Append(locaTxt)
                                        .Append("\" ");
                            }
                            // Rows with an empty ID are parsed but dropped, and a repeated ID
                            // replaces the earlier row.
                            if (!string.IsNullOrEmpty(locaID))
                            {
                                locaTextsTemp[locaID] = locaDict;
                            }
                        }
                    }
                }
            }

            return locaTextsTemp;
        }

        /// <summary>
        /// An unknown key comes back unchanged, so missing translations show their ID on screen.
        /// </summary>
        public static string Get(string key, LocaLanguage lang)
        {
            return Get(key, lang, key, LocaLanguage.english);
        }

        /// <summary>
        /// The trimmed key is looked up first in lang, and only a non-empty entry counts. Otherwise
        /// the entry for fallbackLang is used. If that is missing or empty, or the key is null,
        /// empty or unknown, fallbackText is returned. For example, when lang holds "" and english
        /// holds "Play", the result is "Play".
        /// </summary>
        public static string Get(string key, LocaLanguage lang, string fallbackText, LocaLanguage fallbackLang = LocaLanguage.english)
        {
            if (!string.IsNullOrEmpty(key))
            {
                key = key.Trim(); // trim due to possible spaces in config text, which also are not filtered in unity editor!

                if (locaTexts.ContainsKey(key))
                {
                    string locaTxt = "";
                    if (locaTexts[key].ContainsKey(lang) && !string.IsNullOrEmpty(locaTexts[key][lang]))
                    {
                        locaTxt = locaTexts[key][lang];
                    }
                    else if (locaTexts[key].ContainsKey(fallbackLang))
                    {
                        locaTxt = locaTexts[key][fallbackLang];
                    }
                    // An empty text from fallbackLang drops through to fallbackText instead of
                    // being returned.
                    if (!string.IsNullOrEmpty(locaTxt))
                    {
                        return locaTxt;
                    }
                }
            }

            return fallbackText;
        }
    }
}
