/*
 * Shows an extra card as a selectable choice in one of three looks. The first is the default
 * SelectionButton look with a count label. The second is an embedded BuildingCardButton for
 * building and road-building extras. The third is an embedded ExtraCardButton for all other
 * extras. SelectExtra disables the button and hands the stored stack to onExtraSelectedCallback
 * once. Hover shows either full building info or extra-card info through the game menu.
 */
using System;
using SelviNia.Audio;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using MyBox;

namespace SelviNia.UI
{
	public class ExtraSelectionButton : SelectionButton
	{
		[SerializeField] private TextMeshProUGUI countText;

		[SerializeField] private bool useDefaultLook;
		[SerializeField] private GameObject defaultLook;
		[SerializeField] private BuildingCardButton buildingCardButton;
		[SerializeField] private ExtraCardButton extraCardButton;
		/// <summary>
		/// Shown in the inspector only when useDefaultLook is off. ShowInfo uses it to choose
		/// building info over extra-card info.
		/// </summary>
		[SerializeField, ConditionalField(nameof(useDefaultLook), true)]
		private bool showCompleteBuildingInfoTooltip;

		private ExtraCard extra;
        private CardStack extraCardStack;

		public Action<CardStack> onExtraSelectedCallback;

		public void SetExtra(CardStack extraCardStack, float animationDelay = 0f, Action callback = null)
		{
			this.extraCardStack = extraCardStack;
			extra = Configurations._configs.extraCards.GetExtraByType(extraCardStack.cardType);

			if (extra != null)
			{
				if (useDefaultLook)
				{
					var sprite = extra.Image != null ? extra.Image : Configurations._configs.decks.DefaultImage;
					var tintColor = Color.black;
					var hideLoca = hideLocaIfIconIsGiven && extra.Image != null;

					locaText.SetLoca(extra.CardLoca);
					countText.text = extraCardStack.count.ToString();
					nameContainer?.gameObject.SetActive(false);
					button.interactable = true;
					Show(sprite, tintColor, hideLoca, animationDelay, callback);
				}
				else if (extra.ExtraCategory == ExtraCardCategory.RoadBuildings || extra.ExtraCategory == ExtraCardCategory.Buildings)
				{
					// The custom color is passed only if the extra enables it; otherwise null is
					// passed.
					buildingCardButton.SetDeckBuilding(new BuildingStack(extra.BuildingType, extraCardStack.count), extra.UseCustomColor ? extra.CustomColor: null );
					defaultLook.SetActive(false);
					buildingCardButton.gameObject.SetActive(true);
					button.interactable = true;
				}
				else
				{
					extraCardButton.SetExtraCard(extraCardStack);
					defaultLook.SetActive(false);
					extraCardButton.gameObject.SetActive(true);
					button.interactable = true;
				}
			}
		}

		public void SelectExtra()
		{
			Debug.LogFormat("%% SELECT EXTRA");
			// Checking and then clearing interactable means only the first click reports the
			// stack.
			if (button.interactable)
			{
				button.interactable = false;

				if (extraCardStack != null)
				{
					onExtraSelectedCallback?.Invoke(this.extraCardStack);
				}
			}
		}

		protected override void OnHover(bool hover, PointerEventData eventData)
		{
			ShowInfo(true, eventData.position);
		}

		/// <summary>
		/// Building info needs a building extra, a non-default look and
		/// showCompleteBuildingInfoTooltip. Hiding uses the same test, so the matching panel is the
		/// one closed.
		/// </summary>
		private void ShowInfo(bool show, Vector3 position)
		{
			if (showCardInfo)
			{
				if (show && pointerHover)
				{
					if (extra.IsBuildingExtra && !useDefaultLook && showCompleteBuildingInfoTooltip)
						Game.currentGame.gameMenu.ShowBuildingInfo(extra.BuildingType, position);
					else
						Game.currentGame.gameMenu.ShowExtraCardInfo(extraCardStack.cardType, position);
				}
				else
				{
					if (extra.IsBuildingExtra && !useDefaultLook && showCompleteBuildingInfoTooltip)
						Game.currentGame.gameMenu.HideBuildingInfo(extra.BuildingType);
					else
						Game.currentGame.gameMenu.HideExtraCardInfo(extraCardStack.cardType);
				}
			}
		}
	}
}
