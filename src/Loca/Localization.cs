/*
 * Base for components that write localized text into a UI component T. Subclasses supply reading
 * and writing of the text, and SetLoca or SetParams, which set useTags, locaId and locaParams
 * before calling UpdateLoca. UpdateLoca resolves locaId into text. It then applies each tag in
 * order when useTags is set, passes the result through LocaTags.ReplaceDynamicTags and writes it.
 * The text is rebuilt on Start, on OnEnable, on inspector validation and on every language change
 * event.
 */
using System;
using System.Text.RegularExpressions;
using SelviNia.Settings;
using UnityEngine;

namespace SelviNia.Loca
{
    public abstract class Localization<T> : MonoBehaviour where T : Component
    {
        /// <summary>
        /// Can hold several keys, separated by spaces and newlines, and each one is looked up on
        /// its own.
        /// </summary>
        [SerializeField] protected string locaId;
        [SerializeField] protected bool removeEmptyLines;

        /// <summary>
        /// Stays false until a subclass's SetLoca with tags or SetParams sets it.
        /// </summary>
        protected bool useTags = false;
        protected string locaText;
        protected LocaTag[] locaParams;

        protected abstract string GetText();

        protected abstract void SetText(string text);

        public abstract void SetLoca(string loca);

        public abstract void SetLoca(string loca, LocaTag[] locaTags);

        public abstract void SetParams(LocaTag[] locaParams);

        private void Awake()
        {
            // Removing before adding keeps this instance's handler registered at most once.
            CurrentSettings.languageChangeEvent -= UpdateLoca;
            CurrentSettings.languageChangeEvent += UpdateLoca;
        }

        private void Start()
        {
            UpdateLoca();
        }

        private void OnEnable()
        {
            UpdateLoca();
        }

        /// <summary>
        /// Reloads the table and refreshes the text, so that inspector edits show at once.
        /// </summary>
        private void OnValidate()
        {
            LocaDB.Init();
            UpdateLoca();
        }

        private void OnDestroy()
        {
            // Removes the handler so the static event stops calling a destroyed component.
            CurrentSettings.languageChangeEvent -= UpdateLoca;
        }

        public void UpdateLoca()
        {
            if (useTags)
            {
                UpdateParamsLoca();
            }
            else
            {
                UpdateSimpleLoca();
            }
        }

        private void UpdateSimpleLoca()
        {
            locaText = GetLocalizedText(locaId);
            locaText = LocaTags.ReplaceDynamicTags(locaText);

            SetText(locaText);
        }

        /// <summary>
        /// A null locaId still produces an empty string that goes through the dynamic tags. Tags
        /// run in array order, so a later tag can match text inserted by an earlier one.
        /// </summary>
        private void UpdateParamsLoca()
        {
            string localizedText = "";
            if (locaId != null)
            {
                localizedText = GetLocalizedText(locaId);

                if (locaParams != null)
                {
                    foreach (var locaTag in locaParams)
                    {
                        localizedText = locaTag.ProcessText(localizedText);
                    }
                }
            }
            locaText = localizedText;

            locaText = LocaTags.ReplaceDynamicTags(locaText);

            SetText(locaText);
        }

        /// <summary>
        /// Splits the ID into lines on '\n' and each line into parts on ' ', then looks up every
        /// part and rejoins them with the same separators. For example, "hdr_a hdr_b\nfooter"
        /// becomes Get(hdr_a) + " " + Get(hdr_b) + "\n" + Get(footer). Unknown parts stay as
        /// written, and a double space yields an empty part that is looked up as "", which keeps
        /// both spaces.
        /// </summary>
        private string GetLocalizedText(string locaId)
        {
            string returnText = "";

            if (locaId != null)
            {
                var multipleLocaLines = locaId.Split('\n');

                if (multipleLocaLines.Length > 0)
                {
                    for (int i = 0; i < multipleLocaLines.Length; i++)
                    {
                        string multipleLocaLine = "";

                        var locaParts = multipleLocaLines[i].Split(' ');
                        // A line without spaces is looked up whole, and LocaDB.Get trims it.
                        if (locaParts.Length > 1)
                        {
                            for (int k = 0; k < locaParts.Length; k++)
                            {
                                if (k > 0)
                                {
                                    multipleLocaLine += " ";
                                }
                                multipleLocaLine += LocaDB.Get(locaParts[k], CurrentSettings.currentLanguage);
                            }
                        }
                        else
                        {
                            multipleLocaLine = LocaDB.Get(multipleLocaLines[i], CurrentSettings.currentLanguage);
                        }

                        if (i > 0)
                        {
                            returnText += "\n";
                        }

                        returnText += multipleLocaLine;
                    }
                }
                else
                {
                    var locaParts = returnText.Split(' ');
                    if (locaParts.Length > 1)
                    {
                        for (int i = 0; i < locaParts.Length; i++)
                        {
                            if (i > 0)
                            {
                                returnText += " ";
                            }
                            returnText += LocaDB.Get(locaParts[i], CurrentSettings.currentLanguage);
                        }
                    }
                    else
                    {
                        returnText = LocaDB.Get(this.locaId, CurrentSettings.currentLanguage);
                    }
                }

                // Removes whitespace-only lines and every '\r', then trims the end. For example,
                // "A\n\nB\n" becomes "A\nB".
                if (removeEmptyLines)
                {
                    returnText = Regex.Replace(returnText, @"^\s*$\n|\r", string.Empty, RegexOptions.Multiline).TrimEnd();
                }
            }

            return returnText;
        }
    }
}
