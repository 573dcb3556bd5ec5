using System.Collections.Generic;
using System.Text.RegularExpressions;
using SelviNia.Configs;
using SelviNia.Loca;
using SelviNia.Settings;
using UnityEngine;

namespace SelviNia
{
    /// <summary>
    /// Tag replacement in localized texts. Dynamic tags are "[locaID]" placeholders written in a
    /// text itself; each is replaced by the translation of that id when the id is known.
    /// </summary>
    public static class LocaTags
    {
        private static readonly Regex dynamicTagPattern = new Regex(@"\[([^\[\]\s]+)\]");

        public static string ReplaceDynamicTags(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return dynamicTagPattern.Replace(text, match =>
            {
                // Unknown ids keep their brackets, so ordinary bracketed text stays as written.
                string replaceText = LocaDB.Get(match.Groups[1].Value, CurrentSettings.currentLanguage, null);
                return replaceText ?? match.Value;
            });
        }

        /// <summary>
        /// Applies the given tags in list order, then the dynamic tags left in the text.
        /// </summary>
        public static string ReplaceDynamicTags(string text, List<LocaTag> locaTags)
        {
            if (text != null && locaTags != null)
            {
                for (int i = 0; i < locaTags.Count; i++)
                {
                    if (locaTags[i] != null)
                    {
                        text = locaTags[i].ProcessText(text);
                    }
                }
            }
            return ReplaceDynamicTags(text);
        }

        /// <summary>
        /// Puts replaceText in place of the dynamic value placeholder.
        /// </summary>
        public static string ReplaceWithCustomText(string text, string replaceText)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            LocaTag valueTag = new LocaTag { locaTagType = LocaTagType.DynamicValue };
            return valueTag.ProcessText(text, replaceText ?? string.Empty);
        }

        /// <summary>
        /// A plain (unstyled) style tag; callers may add styles later, e.g. for notifications.
        /// </summary>
        public static LocaTagStyle CreateLocaTagStyle(string locaID, LocaTagType locaTagType)
        {
            return new LocaTagStyle(locaID, locaTagType, Color.white, false);
        }

        public static string StyleText(string text, LocaStyleType style, Color color)
        {
            switch (style)
            {
                case LocaStyleType.color:
                    return "<color=#" + ToHex(color) + ">" + text + "</color>";
                case LocaStyleType.Bold:
                    return "<b>" + text + "</b>";
                case LocaStyleType.STYLE_COLOR_NOTIFICATION:
                    return "<style=\"ColorNotification\">" + text + "</style>";
                default:
                    return text;
            }
        }

        private static string ToHex(Color color)
        {
            int r = Mathf.Clamp(Mathf.RoundToInt(color.r * 255f), 0, 255);
            int g = Mathf.Clamp(Mathf.RoundToInt(color.g * 255f), 0, 255);
            int b = Mathf.Clamp(Mathf.RoundToInt(color.b * 255f), 0, 255);
            int a = Mathf.Clamp(Mathf.RoundToInt(color.a * 255f), 0, 255);
            return a < 255 ? $"{r:X2}{g:X2}{b:X2}{a:X2}" : $"{r:X2}{g:X2}{b:X2}";
        }
    }
}
