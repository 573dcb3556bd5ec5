/*
 * Concrete Localization that reads and writes the text of a TMP_InputField on the same object. The
 * SetLoca and SetParams overloads switch between plain and tag mode and refresh at once.
 */
using SelviNia.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.Loca
{
    [RequireComponent(typeof(TMP_InputField))]
    public class TMPInputLocalization : Localization<TMP_InputField>
    {
        private TMP_InputField _component = null;

        /// <summary>
        /// Looked up on first use and cached. The null checks below only skip the write when no
        /// field is found.
        /// </summary>
        private TMP_InputField component
        {
            get
            {
                if (_component == null)
                {
                    _component = GetComponent<TMP_InputField>();
                }
                return _component;
            }
        }

        protected override string GetText()
        {
            if (component != null)
            {
                return component.text;
            }

            return null;
        }

        protected override void SetText(string text)
        {
            if (component != null)
            {
                component.text = text;
            }
        }

        /// <summary>
        /// Plain mode: any stored locaParams stay set but are ignored while useTags is false.
        /// </summary>
        public override void SetLoca(string loca)
        {
            useTags = false;
            locaId = loca;
            UpdateLoca();
        }

        public override void SetLoca(string loca, LocaTag[] locaTags)
        {
            useTags = true;
            locaId = loca;
            locaParams = locaTags;
            UpdateLoca();
        }

        /// <summary>
        /// Keeps the current locaId and reapplies the text with the new tags.
        /// </summary>
        public override void SetParams(LocaTag[] locaParams)
        {
            useTags = true;
            this.locaParams = locaParams;
            UpdateLoca();
        }
    }
}
