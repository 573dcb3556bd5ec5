/*
 * Builds the glossary hint list from the GlossaryHints config when the panel starts. It makes one
 * tab button per hint, with separators in between, and shows the selected hint's title and text.
 * Each hint's title loca id is both its button label and the key ShowHint uses to look the hint up
 * again.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using UnityEngine;

namespace SelviNia.UI
{
    public class GlossaryHintsPanel : TabPanel
    {
        [SerializeField]
        public string headingLocaId = "ui_glossray_hints";

        [SerializeField] private GlossaryHints glossaryHints;

        [SerializeField] private Loca.TMPLocalization hintTitleLoca;
        [SerializeField] private Loca.TMPLocalization hintTextLoca;
        [SerializeField] private RectTransform hintListContainer;
        [SerializeField] private GlossaryScrollEntry hintButtonPrefab;
        [SerializeField] private GameObject listSeperatorPrefab;

        public override void Start()
        {
            base.Start();
            CreateHintsList();
        }

        public void CreateHintsList()
        {
            List<GlossaryHint> hints = glossaryHints.GetGlossaryHints();
            if (hints.Count > 0)
            {
                TabBar tabBar = hintListContainer.GetComponent<TabBar>();
                for (int i = 0; i < hints.Count; i++)
                {
                    // Copied into a local so each click handler keeps its own hint.
                    GlossaryHint hint = hints[i];
                    GlossaryScrollEntry newHintButton = Instantiate(hintButtonPrefab, hintListContainer);
                    newHintButton.name = "HintButton_" + hint.hintTitleLoca;

                    newHintButton.SetLoca(hint.hintTitleLoca);
                    newHintButton.onClick += () => { ShowHint(hint.hintTitleLoca); };

                    if (tabBar != null)
                    {
                        TabButton tabButton = newHintButton.GetComponent<TabButton>();
                        if (tabButton != null)
                        {
                            tabBar.AddTabButton(tabButton);
                            if (i == 0)
                            {
                                tabButton.SelectAndShow(true, false, null);
                            }
                        }
                    }

                    // Separators are placed only between entries, so n hints give n - 1
                    // separators.
                    if (i < hints.Count - 1)
                    {
                        Instantiate(listSeperatorPrefab, hintListContainer);
                    }
                }

                // The first hint is shown at start, matching the first tab button that was
                // selected.
                ShowHint(hints[0].hintTitleLoca);
            }
        }

        public void ShowHint(string hintTitleLoca)
        {
            // Looks the hint up again by its title loca id. If several hints share a title, the
            // lookup decides which one is shown.
            GlossaryHint? hint = glossaryHints.GetGlossaryHintByTitleLoca(hintTitleLoca);
            if (hint != null)
            {
                this.hintTitleLoca.SetLoca(hint.Value.hintTitleLoca);
                hintTextLoca.SetLoca(hint.Value.hintTextLoca);
            }
            else
            {
                // When no hint matches, only the body text is cleared. The title keeps whatever it
                // showed before.
                hintTextLoca.SetLoca("");
            }

            RebuildLayout();
        }
    }
}
