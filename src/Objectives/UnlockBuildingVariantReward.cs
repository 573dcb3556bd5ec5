/*
 * Reward that unlocks one weighted prefab variant of a building type. The building config supplies
 * the base image, the variant's override image and the shared unlock tooltip. The variant is
 * chosen by BuildingPrefabIndex, and the text ID comes from the variant's override when it has
 * one, otherwise from the building.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using SelviNia.Gameplay;
using SelviNia.Configs;
using SelviNia.Loca;
using MyBox;
using SelviNia.Settings;

namespace SelviNia.Objectives
{
	public class UnlockBuildingVariantReward : ObjectiveReward
	{
		[SerializeField] BuildingType type;
		[SerializeField] int buildingPrefabIndex;

		/// <summary>
		/// The public setters let code configure the reward after it is created, not only through
		/// the Inspector.
		/// </summary>
		public BuildingType BuildingType { get => type; set => type = value; }
		public int BuildingPrefabIndex { get => buildingPrefabIndex; set => buildingPrefabIndex = value; }

		protected override string GetRewardDisplay()
		{
			return LocaDB.Get(GetTextLocaID(), CurrentSettings.currentLanguage);
		}

		protected override string GetTextLocaID()
		{
			// The variant is looked up before the null check on the building further down.
			var weightedPrefab = Configurations._configs.buildings.GetBuildingByType(BuildingType).GetWeightedPrefabByIndex(BuildingPrefabIndex);

			// Original variants, and variants whose override ID is null or empty, fall back to the
			// building's name ID.
			if(weightedPrefab.buildingVariant != BuildingVariant.Original && string.IsNullOrEmpty(weightedPrefab.overrideLocaID) == false)
				return weightedPrefab.overrideLocaID;

			var building = Configurations._configs.buildings.GetBuildingByType(BuildingType);

			if(building != null)
				return building.BuildingLoca;

			return base.GetTextLocaID();
		}

		protected override Sprite GetSprite()
		{
			return Configurations._configs.buildings.GetBuildingByType(BuildingType).Image;
		}

		protected override Sprite GetSpriteVariant()
		{
			// Returns the variant's own image, which may differ from the building image returned
			// by GetSprite.
			return Configurations._configs.buildings.GetBuildingByType(BuildingType).GetWeightedPrefabByIndex(BuildingPrefabIndex).overrideImage;
		}

		protected override string GetTooltipLocaID()
		{
			return Configurations._configs.buildings.MetaRewardUnlockTooltipLocaID;
		}

	}

}
