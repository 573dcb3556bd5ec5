/*
 * Dropdown whose options are localization keys rather than texts. Init stores the keys, rebuilds
 * each option label in the current language, optionally sets the selection and refreshes the shown
 * label. A language change calls UpdateLocas, which runs Init again with the current selection.
 */
using System;
using System.Collections.Generic;
using SelviNia.Settings;
using TMPro;

namespace SelviNia.Loca
{
    public class LocalizedDropdown : TMP_Dropdown
    {
        /// <summary>
        /// Kept so that the labels can be rebuilt after a language change.
        /// </summary>
        private List<string> optionLocas = new List<string>();

        protected override void Awake()
        {
            CurrentSettings.languageChangeEvent -= UpdateLocas;
            CurrentSettings.languageChangeEvent += UpdateLocas;
        }

        protected override void Start()
        {
            base.Start();
        }

        protected override void OnDestroy()
        {
            CurrentSettings.languageChangeEvent -= UpdateLocas;
        }
        /// <summary>
        /// Each call clears and re-adds all options. Every call also adds one more listener to the
        /// base onValueChanged.
        /// </summary>
        public void Init(List<string> optionLocas, int selectedIndex = -1, Action<int> onValueChanged = null)
        {
            this.optionLocas = optionLocas;

            options.Clear();

            foreach (var optionLoca in optionLocas)
            {
                string locaText = LocaDB.Get(optionLoca, CurrentSettings.currentLanguage);

                options.Add(new OptionData()
                {
                    text = locaText
                });
            }

            // The default of -1 keeps the current value.
            if (selectedIndex > -1)
            {
                value = selectedIndex;
            }
            RefreshShownValue();

            // The wrapper allows a null callback, in which case nothing is invoked.
            base.onValueChanged.AddListener((value) =>
            {
                onValueChanged?.Invoke(value);
            });
        }

        /// <summary>
        /// Passes the current value so the selection survives the switch. No callback is given, so
        /// the listener added here invokes nothing.
        /// </summary>
        public void UpdateLocas()
        {
            Init(optionLocas, value);
        }
    }
}
