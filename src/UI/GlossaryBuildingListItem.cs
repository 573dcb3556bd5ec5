/*
 * Fills a glossary row with a building's name and a single-card stack, with the building looked up
 * by type or given directly.
 */
using SelviNia.Configs;
using SelviNia.Loca;
using UnityEngine;

namespace SelviNia.UI
{
	public class GlossaryBuildingListItem : MonoBehaviour
	{
		[SerializeField] private TMPLocalization buildingLoca;

		[SerializeField] private BuildingCardButton buildingCard;
		
		public void SetBuilding(BuildingType buildingType, bool isUnlocked)
		{
			var building = Configurations._configs.buildings.GetBuildingByType(buildingType);
			SetBuilding(building, isUnlocked);
		}
		
		public void SetBuilding(Building building, bool isUnlocked)
		{
			// Locked buildings leave the row as it is.
			if (isUnlocked)
			{
				buildingLoca.SetLoca(building.BuildingLoca);
				buildingCard.SetDeckBuilding(new BuildingStack(building.BuildingType, 1));
			}
		}
	}
}
