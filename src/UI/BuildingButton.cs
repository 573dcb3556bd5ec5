/*
 * Pooled UI button bound to a HexCell that shows a localized label, an icon, or both. Clicking it
 * asks the current game to start a new deck choice. SetContent fills both the text and the sprite,
 * shows or hides the two containers by buttonType, and then rebuilds the layout. HidePooledObject
 * clears the cell binding and customPosition before the object goes back to the pool.
 */
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Map;
using SelviNia.Settings;

using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class BuildingButton : PooledUiElement
    {
        [SerializeField] private Button button;

        // text content
        [SerializeField] private Transform textContainer;
        [SerializeField] private TMPLocalization locaText;

        // image content
        [SerializeField] private Transform imageContainer;
        [SerializeField] private Image image;

        [SerializeField] private BuildingButtonType buttonType;

        public HexCell hexCell
        {
            get { return _hexCell; }
            set
            {
                _hexCell = value;
            }
        }

        public override HexCell GetHexCell()
        {
            return hexCell;
        }

        public override void SetHexCell(HexCell hexCell)
        {
            this.hexCell = hexCell;
        }

        public override void Start()
        {
            base.Start();

            button.onClick.AddListener(OnClick);
        }

        public void SetContent(string locaId, Sprite icon)
        {
            locaText.SetLoca(locaId);
            image.sprite = icon;

            // Icon hides the text container and Text hides the image container; any other type
            // leaves both visible. Both contents are always filled, so a changed buttonType takes
            // effect on the next SetContent call.
            textContainer.gameObject.SetActive(!(buttonType == BuildingButtonType.Icon));
            imageContainer.gameObject.SetActive(!(buttonType == BuildingButtonType.Text));

            RebuildLayout();
        }

        private void OnClick()
        {
            Game.currentGame.TriggerNewDeckChoice();
        }

        protected override void Hide()
        {
            // no actions
        }

        public override void HidePooledObject()
        {
            hexCell = null;
            gameObject.SetActive(false);
            Hide();
            customPosition = null;
        }
    }
}
