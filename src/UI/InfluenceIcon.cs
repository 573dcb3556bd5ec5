/*
 * Renders one influence entry as an icon plus localized text. ShowInfluence hides every icon
 * container, sends the entry to the unlocked or locked renderer, and then forces the layout
 * rebuild. The flag overload writes its arguments into the serialized display settings before
 * rendering, so those settings stay in effect for later single-argument calls on the same
 * component. Unlocked entries pick their colors from the sign of their points and from
 * highlighting, and pick their icon container by influence type. Locked entries and the "+N"
 * overflow entry from ShowAdditionalInfluences both use the locked container, the locked label and
 * lockedColor.
 */
#region

using System.Collections.Generic;
using MyBox;
using SelviNia.Configs;
using SelviNia.Loca;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace SelviNia.UI {
    public class InfluenceIcon : MonoBehaviour {
        #region Inspector

        [SerializeField]
        private bool showText = true;

        [SerializeField]
        private bool showPoints = true;

        [SerializeField]
        private bool tintText = true;

        [SerializeField]
        private bool showIcon = true;

        [SerializeField]
        private bool tintIcon = true;

        [SerializeField]
        private bool tintIconBorder = true;

        [SerializeField]
        private bool useBoldForHighlights = true;

        [SerializeField]
        private bool useColorForHighlights = true;

        /// <summary>
        /// Used as the Building tag for locked and overflow entries and as the tooltip loca ID for
        /// locked entries, so the real building is never named while it is locked.
        /// </summary>
        [SerializeField]
        private string lockedLocaId = "ui_locked_building";

        /// <summary>
        /// Fallback Deck tag, used only in the locked path when the building has no deckLocaId of
        /// its own.
        /// </summary>
        [SerializeField]
        private string lockedDeckLocacId = "ui_locked_building";

        [Header("Locked")]
        [SerializeField]
        private RectTransform lockedContainer;

        [SerializeField]
        private Image lockedBuildingIcon;

        /// <summary>
        /// Only takes effect when showPoints is on and the locked entry's type is exactly Building.
        /// </summary>
        [SerializeField]
        private bool showDeckForLockedBuildings;

        [Header("Text")]
        [SerializeField]
        private RectTransform textContainer;

        [SerializeField]
        private TMPLocalization influenceLoca;

        [SerializeField]
        private TextMeshProUGUI influenceText;

        [Header("Building Icon")]
        [SerializeField]
        private RectTransform influenceBuildingContainer;

        [SerializeField]
        private Image influenceBuildingIcon;

        [SerializeField]
        private Image influenceBuildingBorder;

        [Header("Feature Icon")]
        [SerializeField]
        private RectTransform influenceFeatureContainer;

        [SerializeField]
        private Image influenceFeatureIcon;

        [SerializeField]
        private Image influenceFeatureBorder;

        [Header("Biome Icon")]
        [SerializeField]
        private RectTransform influenceBiomeContainer;

        [SerializeField]
        private Image influenceBiomeIcon;

        [SerializeField]
        private Image influenceBiomeBoder;

        [Header("Colors")]
        [SerializeField]
        [ConditionalField(nameof(tintText), false)]
        private Color positiveTextColor = Color.green;

        [SerializeField]
        [ConditionalField(nameof(tintText), false)]
        private Color negativeTextColor = Color.red;

        [SerializeField]
        [ConditionalField(nameof(tintIconBorder), false)]
        private Color positiveIconBorderColor = Color.green;

        [SerializeField]
        [ConditionalField(nameof(tintIconBorder), false)]
        private Color negativeIconBorderColor = Color.red;

        [SerializeField]
        [ConditionalField(nameof(tintIcon), false)]
        private Color positiveIconColor = Color.green;

        [SerializeField]
        [ConditionalField(nameof(tintIcon), false)]
        private Color negativeIconColor = Color.red;

        /// <summary>
        /// When an entry is highlighted, its highlight color replaces the text, icon and border
        /// colors alike.
        /// </summary>
        [SerializeField]
        [ConditionalField(nameof(useColorForHighlights), false)]
        private Color positiveHighlightColor = Color.green;

        [SerializeField]
        [ConditionalField(nameof(useColorForHighlights), false)]
        private Color negativeHighlightColor = Color.red;

        /// <summary>
        /// Applied to the text of locked and overflow entries whether or not tintText is on.
        /// </summary>
        [SerializeField]
        private Color lockedColor = Color.grey;

        [Header("Tooltip")]
        [SerializeField]
        private TooltipTrigger tooltipTrigger;

        /// <summary>
        /// Passed to ForceRebuildLayouts at the end of each ShowInfluence call.
        /// </summary>
        [Header("Layout")]
        [SerializeField]
        [Tooltip("Will be rebuild in this exact order!")]
        private List<RectTransform> forcedRebuildTransforms = new();

        #endregion



        /// <summary>
        /// The assignments overwrite the Inspector flags rather than applying only to this call.
        /// The tooltip is enabled or disabled only after rendering, and the single-argument
        /// overload never changes tooltipTrigger.enabled.
        /// </summary>
        public void ShowInfluence(InfluenceInfo influence, bool showIcon, bool tintIcon, bool tintIconBorder,
            bool showText, bool tintText, bool showPoints, bool showTooltip) {
            this.showIcon = showIcon;
            this.tintIcon = tintIcon;
            this.tintIconBorder = tintIconBorder;

            this.showText = showText;
            this.tintText = tintText;
            this.showPoints = showPoints;

            ShowInfluence(influence);

            tooltipTrigger.enabled = showTooltip;
        }

        /// <summary>
        /// All icon containers, including the locked one, are hidden first so an icon left over
        /// from an earlier call never stays visible next to the new one.
        /// </summary>
        public void ShowInfluence(InfluenceInfo influence) {
            influenceBuildingContainer.gameObject.SetActive(false);
            influenceBiomeContainer.gameObject.SetActive(false);
            influenceFeatureContainer.gameObject.SetActive(false);
            lockedContainer.gameObject.SetActive(false);
            // Re-enabled on every call because ShowUnlockedInfluence hides it when neither text
            // nor points are shown.
            textContainer.gameObject.SetActive(true);

            if (influence.isUnlocked) {
                ShowUnlockedInfluence(influence);
            } else {
                ShowLockedInfluence(influence);
            }

            // Runs after either branch so the rebuild sees the final active state and text.
            forcedRebuildTransforms.ForceRebuildLayouts();
        }

        /// <summary>
        /// With zero points none of the branches below applies, so the text stays white, the icon
        /// and border stay black and the highlight color stays white. For example, a highlighted
        /// entry with points = 0 ends up all white, while one with points = 4 ends up all
        /// positiveHighlightColor.
        /// </summary>
        private void ShowUnlockedInfluence(InfluenceInfo influence) {
            var textColor = Color.white;
            var iconBorderColor = Color.black;
            var iconColor = Color.black;
            var highlightColor = Color.white;

            if (influence.points > 0) {
                textColor = positiveTextColor;
                iconBorderColor = positiveIconBorderColor;
                iconColor = positiveIconColor;
                highlightColor = positiveHighlightColor;
            } else if (influence.points < 0) {
                textColor = negativeTextColor;
                iconBorderColor = negativeIconBorderColor;
                iconColor = negativeIconColor;
                highlightColor = negativeHighlightColor;
            }

            if (influence.isHighlighted) {
                var usedColor = highlightColor;
                iconColor = usedColor;
                iconBorderColor = usedColor;
                textColor = usedColor;
            }

            Image activeIcon = null;
            Image activeBorder = null;
            RectTransform activeContainer = null;
            // A local copy, so the DeckBuilding case can suppress points without changing the
            // showPoints setting.
            var pointsShown = showPoints;

            switch (influence.type) {
                case InfluenceType.Building:
                // Merged buildings share the regular building icon, border and container.
                case InfluenceType.MergedBuilding:
                    activeIcon = influenceBuildingIcon;
                    activeBorder = influenceBuildingBorder;
                    activeContainer = influenceBuildingContainer;
                    break;
                case InfluenceType.DeckBuilding:
                    activeIcon = influenceBuildingIcon;
                    activeBorder = influenceBuildingBorder;
                    activeContainer = influenceBuildingContainer;
                    // Points are hidden for this deck building entry only.
                    pointsShown = false;
                    break;
                case InfluenceType.Feature:
                    activeIcon = influenceFeatureIcon;
                    activeBorder = influenceFeatureBorder;
                    activeContainer = influenceFeatureContainer;
                    break;
                case InfluenceType.Biome:
                    activeIcon = influenceBiomeIcon;
                    activeBorder = influenceBiomeBoder;
                    activeContainer = influenceBiomeContainer;
                    break;
            }

            if (activeIcon != null) {
                // The sprite is always replaced, but the color changes only when tinting is on;
                // otherwise the icon keeps whatever color it already has.
                activeIcon.sprite = influence.image;

                if (tintIcon) {
                    activeIcon.color = iconColor;
                }
            }

            if (activeBorder != null && tintIconBorder) {
                activeBorder.color = iconBorderColor;
            }

            // The other icon containers were already hidden in ShowInfluence, so at most this one
            // is visible.
            activeContainer.gameObject.SetActive(showIcon);

            // There are four outcomes. With both text and points, a "{Building} ({Points})"
            // template is used with the points tag bold and in textColor. With text only, the
            // entry's own loca ID is shown. With points only, the bare number is shown. With
            // neither, the text container is hidden.
            if (showText) {
                if (pointsShown) {
                    var locaString = string.Format("{0} ({1})", LocaTagType.Building.ToStringTag(),
                        LocaTagType.Points.ToStringTag());
                    // The number is passed as a loca ID so the Points tag prints it; -2 becomes
                    // "-2", keeping its sign.
                    var pointLocaId = influence.points.ToString();
                    var tags = new[] {
                        new LocaTagStyle {
                            locaID = influence.locaId, locaTagType = LocaTagType.Building
                        },
                        new LocaTagStyle {
                            locaID = pointLocaId, locaTagType = LocaTagType.Points, color = textColor, locaStyles = new() {
                                LocaStyleType.Bold
                            }
                        }
                    };

                    influenceLoca.SetLoca(locaString, tags);
                } else {
                    influenceLoca.SetLoca(influence.locaId);
                }
            } else if (pointsShown) {
                // The points string is passed straight to SetLoca, so 7 displays as "7".
                influenceLoca.SetLoca(influence.points.ToString());
            } else {
                // ShowInfluence shows the text container again on every call, so hiding it here
                // only affects this entry.
                textContainer.gameObject.SetActive(false);
            }

            // Tints the whole text, while the points tag above carries its own color through its
            // LocaTagStyle.
            if (tintText && influenceText != null) {
                influenceText.color = textColor;
            }

            if (influence.isHighlighted && useBoldForHighlights) {
                // Bold is OR-ed into the current style, so other styles already set are kept.
                influenceText.fontStyle |= FontStyles.Bold;
            }

            // The tooltip gets this entry's own loca ID and points; the locked path overrides only
            // the loca ID.
            tooltipTrigger.OverrideLocaId(influence.tooltipLocaId);
            tooltipTrigger.OverridePoints(influence.points);
        }


        /// <summary>
        /// The showPoints setting is checked directly here, so the DeckBuilding rule from the
        /// unlocked path does not apply to locked entries.
        /// </summary>
        private void ShowLockedInfluence(InfluenceInfo influence) {
            // ShowInfluence hides the locked container first, so it only shows for locked entries.
            lockedContainer.gameObject.SetActive(showIcon);

            if (showPoints) {
                // Pretend like the building has a deck icon
                if (influence.type == InfluenceType.Building && showDeckForLockedBuildings) {
                    // For example, this gives "{Building} [{Deck}] ({Points})", where the building
                    // is shown by the locked label and the deck by the entry's deck ID or the
                    // fallback.
                    var locaString = string.Format("{0} [{1}] ({2})", LocaTagType.Building.ToStringTag(),
                        LocaTagType.Deck.ToStringTag(), LocaTagType.Points.ToStringTag());
                    var pointLocaId = influence.points.ToString();
                    var tags = new[] {
                        new LocaTagStyle {
                            locaID = lockedLocaId, locaTagType = LocaTagType.Building
                        },
                        new LocaTagStyle {
                            locaID = influence.deckLocaId != null ? influence.deckLocaId : lockedDeckLocacId,
                            locaTagType = LocaTagType.Deck
                        },
                        new LocaTagStyle {
                            locaID = pointLocaId, locaTagType = LocaTagType.Points
                        }
                    };

                    influenceLoca.SetLoca(locaString, tags);
                } else {
                    var locaString = string.Format("{0} ({1})", LocaTagType.Building.ToStringTag(),
                        LocaTagType.Points.ToStringTag());
                    var pointLocaId = influence.points.ToString();
                    var tags = new[] {
                        new LocaTagStyle {
                            locaID = lockedLocaId, locaTagType = LocaTagType.Building
                        },
                        new LocaTagStyle {
                            locaID = pointLocaId, locaTagType = LocaTagType.Points
                        }
                    };

                    influenceLoca.SetLoca(locaString, tags);
                }
            } else {
                influenceLoca.SetLoca(lockedLocaId);
            }

            // Uses lockedColor directly, ignoring tintText and the sign of the points.
            influenceText.color = lockedColor;

            tooltipTrigger.OverrideLocaId(lockedLocaId);
        }


        /// <summary>
        /// Shows an overflow count in the locked style. Unlike ShowInfluence, it leaves the other
        /// containers, the tooltip and the layout as they are. The template "+{Points} {Building}"
        /// puts the count first, so count = 3 shows "+3" followed by the locked label.
        /// </summary>
        public void ShowAdditionalInfluences(int count) {
            lockedContainer.gameObject.SetActive(showIcon);

            var locaString = string.Format("+{0} {1}", LocaTagType.Points.ToStringTag(),
                LocaTagType.Building.ToStringTag());
            var tags = new[] {
                new LocaTagStyle {
                    locaID = lockedLocaId, locaTagType = LocaTagType.Building
                },
                new LocaTagStyle {
                    locaID = count.ToString(), locaTagType = LocaTagType.Points
                }
            };

            influenceLoca.SetLoca(locaString, tags);

            influenceText.color = lockedColor;
        }
    }
}
