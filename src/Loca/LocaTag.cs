/*
 * Describes one placeholder in a localized text: which marker to look for and what replaces it.
 * The marker is "[locaID]" for parsedCustom. Otherwise it is customTag when that is set, and
 * otherwise the type's ToStringTag(). The replacement is either the current-language text for
 * locaID or a caller-given string, and the Empty type leaves text untouched.
 */
using System;
using System.Linq;
using SelviNia.Configs;
using SelviNia.Settings;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SelviNia.Loca
{
    [Serializable]
    public class LocaTag
    {
        /// <summary>
        /// Serves as the lookup key for the replacement, and for parsedCustom it also forms the
        /// bracketed marker.
        /// </summary>
        public string locaID;
        public LocaTagType locaTagType;
        public string customTag;
        /// <summary>
        /// Not used here; LocaTagStyle passes it to the colour style.
        /// </summary>
        public Color color;

        /// <summary>
        /// A parsedCustom tag ignores customTag. For example, locaID "wood" gives the marker
        /// "[wood]".
        /// </summary>
        protected string GetReplaceTag
        {
            get
            {
                if (locaTagType == LocaTagType.parsedCustom)
                {
                    return "[" + locaID + "]";
                } 
                else if (!string.IsNullOrEmpty(customTag))
                {
                    return customTag;
                }
                return locaTagType.ToStringTag();
            }
        }

        /// <summary>
        /// Replaces every occurrence of the marker with the localized text for locaID. The lookup
        /// is skipped when the marker is absent.
        /// </summary>
        public virtual string ProcessText(string text)
        {
            if (locaTagType == LocaTagType.Empty)
            {
                return text;
            }
            else if (!text.Contains(GetReplaceTag))
            {
                return text;
            }
            string replaceText = GetReplaceText();
            return text.Replace(GetReplaceTag, replaceText);
        }

        /// <summary>
        /// Same as the one-argument form, but inserts replaceText as given, without a lookup.
        /// </summary>
        public virtual string ProcessText(string text, string replaceText)
        {
            if (locaTagType == LocaTagType.Empty)
            {
                return text;
            }
            else if (!text.Contains(GetReplaceTag))
            {
                return text;
            }
            return text.Replace(GetReplaceTag, replaceText);
        }

        /// <summary>
        /// An unknown locaID is inserted as the ID itself.
        /// </summary>
        protected string GetReplaceText()
        {
            return LocaDB.Get(locaID, CurrentSettings.currentLanguage);
        }
    }
}
