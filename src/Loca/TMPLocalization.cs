/*
 * Concrete Localization that writes the resolved text into a TextMeshProUGUI on the same object.
 * Its SetLoca and SetParams overloads set the mode, key and tags, then rebuild at once.
 */
using System;
using SelviNia.Configs;
using SelviNia.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace SelviNia.Loca
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TMPLocalization : Localization<TextMeshProUGUI>
    {
        private TextMeshProUGUI _component;

        /// <summary>
        /// Looked up on first use and cached, so repeated updates avoid GetComponent.
        /// </summary>
        private TextMeshProUGUI component
        {
            get
            {
                if (_component == null)
                {
                    _component = GetComponent<TextMeshProUGUI>();
                }
                return _component;
            }
        }

        /// <summary>
        /// Reads the colour straight from the component, with no null check unlike GetText.
        /// </summary>
        public Color textColor => component.color;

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
        /// Switches to plain mode, so any stored tags are ignored from now on.
        /// </summary>
        public override void SetLoca(string loca)
        {
            useTags = false;
            locaId = loca;
            UpdateLoca();
        }

        /// <summary>
        /// Replaces both the key and the tags, then resolves the new text.
        /// </summary>
        public override void SetLoca(string loca, LocaTag[] locaParams)
        {
            useTags = true;
            locaId = loca;
            this.locaParams = locaParams;
            UpdateLoca();
        }

        /// <summary>
        /// Keeps the current key and reapplies the text with the new tags.
        /// </summary>
        public override void SetParams(LocaTag[] locaParams)
        {
            useTags = true;
            this.locaParams = locaParams;
            UpdateLoca();
        }
    }
}
