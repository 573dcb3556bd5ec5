/*
 * Reward that gives a number of buildings of one type. It looks up the building's config entry by
 * type for its tooltip, sprite and labels. For example, an amount of 2 shows "(2x " plus the
 * localized building name plus ")" in GetRewardDisplay, and "2 x " plus the name in GetAmount. On
 * completion it adds those buildings to the current game.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using SelviNia.Gameplay;
using SelviNia.Configs;

namespace SelviNia.Objectives
{
	public class BuildingReward : ObjectiveReward
	{
		[SerializeField] BuildingType buildingType;
		[SerializeField] int amount = 1;

		void Start()
		{
			// Positive marks this as a benefit rather than a penalty. The tooltip ID is taken from
			// the building config here, in Start.
			IsPositive = true;

			var building = Configurations._configs.buildings.GetBuildingByType(buildingType);
			GetTooltipID = building.TooltipLoca;
		}

		protected override string GetRewardDisplay()
		{
			var building = Configurations._configs.buildings.GetBuildingByType(buildingType);
			return "(" + amount.ToString() + "x " + Loca.LocaDB.Get(building.BuildingLoca, Settings.CurrentSettings.currentLanguage) + ")";
		}
		protected override Sprite GetSprite()
		{
			var building = Configurations._configs.buildings.GetBuildingByType(buildingType);
			return building.Image;
		}

		protected override string GetAmount()
		{
			var building = Configurations._configs.buildings.GetBuildingByType(buildingType);
			return amount.ToString() + " x " + Loca.LocaDB.Get(building.BuildingLoca, Settings.CurrentSettings.currentLanguage);
		}

		protected override void OnComplete()
		{
			var buildingData = Configurations._configs.buildings.GetBuildingByType(buildingType);
			// Uses the type stored in the config entry, not the serialized field. Both are the
			// same as long as the lookup returns a matching entry.
			Game.currentGame.AddBuilding(buildingData.BuildingType, amount);
		}
	}
}
