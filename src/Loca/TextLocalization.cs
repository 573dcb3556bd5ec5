/*
 * Concrete Localization for a legacy UI Text on the same object. It reads and writes the text
 * through a cached component lookup, and each SetLoca or SetParams call rebuilds the text straight
 * away.
 */
using SelviNia.Configs;
using SelviNia.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.Loca
{
    [RequireComponent(typeof(Text))]
    public class TextLocalization : Localization<Text>
    {
        private Text _component = null;

        /// <summary>
        /// Fetched on first use and then reused. Writes are skipped while no Text is found.
        /// </summary>
        private Text component
        {
            get
            {
                if (_component == null)
                {
                    _component = GetComponent<Text>();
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
        /// Switches to plain mode: the previous tags stay stored but are not applied.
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
        /// Keeps locaId and switches to tag mode with the new tags.
        /// </summary>
        public override void SetParams(LocaTag[] locaParams)
        {
            useTags = true;
            this.locaParams = locaParams;
            UpdateLoca();
        }
    }
}
