/*
 * Extends LocaTag so that the inserted text is wrapped in styles through LocaTags.StyleText, using
 * the tag's color. The constructors copy the ID, type and colour from their arguments, and most of
 * them add a colour style by default. ProcessText applies the styles in list order to the
 * replacement, or to the whole text for the Empty type.
 */
using System;
using System.Collections.Generic;
using SelviNia.Configs;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SelviNia.Loca
{
    [Serializable]
    public class LocaTagStyle : LocaTag
    {
        /// <summary>
        /// Applied in list order, and each style wraps the result of the previous one. A null list
        /// means no styling.
        /// </summary>
        public List<LocaStyleType> locaStyles;

        public LocaTagStyle() { }

        /// <summary>
        /// C# picks this overload for a single-argument call, because it has no optional parameter,
        /// so new LocaTagStyle(tag) leaves locaStyles null.
        /// </summary>
        public LocaTagStyle(LocaTag locaTag)
        {
            this.locaID = locaTag.locaID;
            this.locaTagType = locaTag.locaTagType;
            this.color = locaTag.color;
        }

        public LocaTagStyle(LocaTag locaTag, bool colorStyle = true)
        {
            this.locaID = locaTag.locaID;
            this.locaTagType = locaTag.locaTagType;
            this.color = locaTag.color;
            if (colorStyle)
            {
                locaStyles = new List<LocaStyleType>() { LocaStyleType.color };
            }
        }

        /// <summary>
        /// colorStyle defaults to true, so this constructor adds a colour style unless told
        /// otherwise.
        /// </summary>
        public LocaTagStyle(string locaID, LocaTagType locaTagType, Color color, bool colorStyle = true)
        {
            this.locaID = locaID;
            this.locaTagType = locaTagType;
            this.color = color;
            if (colorStyle)
            {
                locaStyles = new List<LocaStyleType>() { LocaStyleType.color };
            }
        }

        /// <summary>
        /// The marker check comes before the Empty check here, unlike in the base class. An Empty
        /// tag therefore styles the whole text, but only when its marker occurs in it.
        /// </summary>
        public override string ProcessText(string text)
        {
            if (!text.Contains(GetReplaceTag))
            {
                return text;
            }
            if (locaTagType == LocaTagType.Empty)
            {
                if (locaStyles != null)
                {
                    for (int i = 0; i < locaStyles.Count; i++)
                    {
                        text = LocaTags.StyleText(text, locaStyles[i], color);
                    }
                }
                return text;
            }

            // The styles wrap only the inserted text, so the markup surrounds just the replaced
            // part of the sentence.
            string replaceText = GetReplaceText();

            if (locaStyles != null)
            {
                for (int i = 0; i < locaStyles.Count; i++)
                {
                    replaceText = LocaTags.StyleText(replaceText, locaStyles[i], color);
                }
            }

            return text.Replace(GetReplaceTag, replaceText);
        }
    }
}
