/*
 * Singleton panel that displays one tooltip at a time at a screen position. ShowTooltip sets the
 * localized text, places the box beside the point on a chosen side, shows the points value and
 * rebuilds the layout. The current loca id is remembered so HideTooltip can ignore hide requests
 * meant for another tooltip. Start must have run before ShowTooltip, since the side check reads
 * the canvas RectTransform cached there.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SelviNia.Loca;

namespace SelviNia.UI
{
    public class TooltipPanel : Panel
    {
        [SerializeField] RectTransform tooltipRectTransform = null;
        [SerializeField] RectTransform positionRectTransform = null;
        [SerializeField] RectTransform textRectTransform = null;
        [SerializeField] TMPLocalization tooltipLoca = null;
        [SerializeField] TextMeshProUGUI pointsText = null;

        [SerializeField] private Canvas canvas;
        [SerializeField][Range(0, 1)] private float leftFromMouseScreenRatio = 0.7f;
        [SerializeField][Range(0, 0.2f)][Tooltip("Distance from mouse")] private float offset_X = 0.0f;
        [SerializeField][Range(0, 1)][Tooltip("Pivot Alignment: Bottom == 1; Center == 0.5; Top == 0")] private float offset_Y = 0.0f;
        [SerializeField][Header("Settings")] Color colorPos = Color.green;
        [SerializeField] Color colorNeg = Color.red;

        private RectTransform rect;
        private string locaId;

        private static TooltipPanel instance;
        public static TooltipPanel Instance {
            get {
                if (instance == null) instance = FindObjectOfType<TooltipPanel>();
                return instance;
            } 
        }

        void Awake()
        {
            instance = this;
        }

        public override void Start()
        {
            base.Start();

            rect = canvas.GetComponent<RectTransform>();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Clearing the static makes Instance search the scene again instead of returning a
            // destroyed panel.
            instance = null;
        }

        public void ShowTooltip(string locaId, Vector2 position, LocaTag[] locaParams = null, int points = 0)
        {
            this.locaId = locaId;

            // set loca id and params
            if (locaParams != null)
            {
                tooltipLoca.SetLoca(locaId, locaParams);
            }
            else
            {
                tooltipLoca.SetLoca(locaId);
            }

            // set hover position
            tooltipRectTransform.position = position;

            // check if show content on left side
            bool showLeft = position.x > rect.sizeDelta.x * leftFromMouseScreenRatio * canvas.scaleFactor;

            // set pivot and alignment
            float newPivot = showLeft ? 1 : 0;
            // The box flips to the left of the point once x passes leftFromMouseScreenRatio of the
            // canvas width in pixels. With width 1920, ratio 0.7 and scale 1, the limit is 1344,
            // so x 1500 shows left with pivot 1 and x 800 shows right with pivot 0. offset_X is
            // added on the left and subtracted on the right, so 0.05 gives 1.05 or -0.05.
            float offset = showLeft ? offset_X : -offset_X;
            positionRectTransform.anchorMin = new Vector2(newPivot + offset, offset_Y);
            positionRectTransform.anchorMax = new Vector2(newPivot + offset, offset_Y);
            positionRectTransform.pivot = new Vector2(newPivot + offset, offset_Y);

            // set content visible
            ActivateContent(this.locaId != null && !string.IsNullOrEmpty(this.locaId));

            // set points
            SetPoints(points);

            // rebuild layout
            RebuildLayout();
        }

        public void SetPoints(int points = 0)
        {
            // Zero hides the points text; 5 shows "5" in colorPos and -3 shows "-3" in colorNeg,
            // with no plus sign for positive values.
            bool show = points != 0;
            pointsText.gameObject.SetActive(show);

            if (show)
            {
                string text = points.ToString();
                Color col = Color.white;

                if (points > 0)
                {
                    text = points.ToString();
                    col = colorPos;
                }
                else if (points < 0)
                {
                    text = points.ToString();
                    col = colorNeg;
                }

                pointsText.text = text;
                pointsText.color = col;
            }
        }

        public void HideTooltip(string locaId = null)
        {
            // A null or empty id hides unconditionally; otherwise only the matching tooltip is
            // hidden, so a trigger for "b" leaving after "a" was shown leaves "a" visible. Setting
            // the loca to null clears the text.
            if (string.IsNullOrEmpty(locaId) || locaId.Equals(this.locaId))
            {
                ActivateContent(false);
                tooltipLoca.SetLoca(null);
            }
        }
    }
}
