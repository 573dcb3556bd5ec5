/*
 * Fills a small icon widget with the image, localized name and tooltip of a building, a merged
 * building or a map blocker, each looked up by type in the configurations. When a lookup succeeds,
 * each setter activates the widget and its content. When it fails, only the content is hidden. The
 * image, name and tooltip references are optional and are skipped when unassigned, while content
 * is always used.
 */
using UnityEngine;
using SelviNia.Configs;
using SelviNia.Loca;
using SelviNia.Utilities;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class BuildingIcon : MonoBehaviour
    {
        [SerializeField] private RectTransform content;
        [SerializeField] private Image image;
        [SerializeField] private TMPLocalization nameLoca;
        [SerializeField] private TooltipTrigger tooltipTrigger;
        /// <summary>
        /// Serialized like the other fields, as an asset reference.
        /// </summary>
        [SerializeField] private Sprite hiddenImage;

        /// <summary>
        /// Only the content is hidden; the icon's own GameObject stays active, so a later setter
        /// can show it again.
        /// </summary>
        public void Hide()
        {
            content.gameObject.SetActive(false);
        }

        public void SetBuilding(BuildingType buildingType, bool hidden = false)
        {
            var building = Configurations._configs.buildings.GetBuildingByType(buildingType);
            if (building != null)
            {
                gameObject.SetActive(true);

                if (image != null)
                {
                    // A hidden building gets hiddenImage, an empty name and a disabled, cleared
                    // tooltip, so nothing on the icon identifies it.
                    image.sprite = hidden ? hiddenImage : building.Image;
                }
                if (nameLoca != null)
                {
                    nameLoca.SetLoca(!hidden ? building.BuildingLoca : "");
                }
                if (tooltipTrigger != null)
                {
                    tooltipTrigger.enabled = !hidden;
                    tooltipTrigger.OverrideLocaId(!hidden ? building.TooltipLoca : "");
                }
                
                content.gameObject.SetActive(true);
            }
            else
            {
                content.gameObject.SetActive(false);
            }
        }

        public void SetMergedBuilding(MergedBuildingType mergedBuildingType)
        {
            var mergedBuilding = Configurations._configs.mergedBuildings.GetMergedBuildingByType(mergedBuildingType);
            if (mergedBuilding != null)
            {
                gameObject.SetActive(true);

                if (image != null)
                {
                    image.sprite = mergedBuilding.Image;
                }
                if (nameLoca != null)
                {
                    nameLoca.SetLoca(mergedBuilding.MergedBuildingLoca);
                }
                if (tooltipTrigger != null)
                {
                    // Unlike SetBuilding and SetBlocker, this leaves the tooltip's enabled state
                    // as it was, so a trigger disabled by an earlier hidden building stays
                    // disabled.
                    tooltipTrigger.OverrideLocaId(mergedBuilding.TooltipLoca);
                }
                content.gameObject.SetActive(true);
            }
            else
            {
                content.gameObject.SetActive(false);
            }
        }

        public void SetBlocker(HexCellFeature blockerType)
        {
            var blocker = Configurations._configs.mapFeatures.GetMapFeatureByType(blockerType);
            if (blocker != null)
            {
                gameObject.SetActive(true);

                if (image != null)
                {
                    image.sprite = blocker.Image;
                }
                if (nameLoca != null)
                {
                    // The name comes from the feature's tooltip loca id built by Helper. The
                    // tooltip is re-enabled here, which undoes an earlier hidden SetBuilding call.
                    nameLoca.SetLoca(Helper.ToTooltipLocaId(blocker.FeatureType));
                }
                if (tooltipTrigger != null)
                {
                    tooltipTrigger.enabled = true;
                    tooltipTrigger.OverrideLocaId(blocker.TooltipLocaCached);
                }
                
                content.gameObject.SetActive(true);
            }
            else
            {
                content.gameObject.SetActive(false);
            }
        }
    }
}
