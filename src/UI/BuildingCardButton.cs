/*
 * Shows one building stack from the deck as a card and routes card actions to the current game.
 * SetDeckBuilding looks up the building's config by type and fills the base card with its sprite,
 * name, count and recycle value. It also picks the matching quality frame and a background color.
 * SelectCard, Recyle and TryActivateRecycleButton read the cached building directly, so
 * SetDeckBuilding must have run first.
 */
using System.Collections.Generic;
using UnityEngine;
using SelviNia.Configs;
using SelviNia.Gameplay;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class BuildingCardButton : CardButton
    {
        [SerializeField] private Image backgroundImage;
        [SerializeField] private bool showName = true;
        [SerializeField] private List<QualityFrame> qualityFrames = new();
        /// <summary>
        /// Config entry for the shown stack; if the lookup returns null, SetDeckBuilding leaves the
        /// card unchanged.
        /// </summary>
        private Building building;

        public void Intialize(BuildingStack deckBuilding, RectTransform buildingsContainer)
        {
            // The count is set to 1 and the increase callback fires before the building data is
            // loaded.
            SetCount(1);
            onIncreaseCardCount?.Invoke();
            SetDeckBuilding(deckBuilding);
        }

        ///<param name="customColor">If provided, the normally set deck color will be overwritten with this color</param>
        public void SetDeckBuilding(BuildingStack buildingStack, Color? customColor = null)
        {
            building = Configurations._configs.buildings.GetBuildingByType(buildingStack.buildingType);

            if (building != null)
            {
                Sprite sprite = building.Image != null ? building.Image : Configurations._configs.decks.DefaultImage;
                // The label is filled when there is no image to identify the card or when showName
                // is set; otherwise it is empty.
                string buildingButtonName = (building.Image == null || showName) ? building.BuildingLoca : "";
                // Connectors show "-". Other types show their recycle points floored at 0, so -3
                // is shown as "0".
                string valueUI = "-";
                if (building.BuildingType != BuildingType.Connector)
                {
                    valueUI = Mathf.Max(building.QualityRecyclePoints, 0).ToString();
                }
                SetData(sprite, building.BuildingName, buildingButtonName, building.BuildingLoca, buildingStack.count, valueUI, building.BuildingType != BuildingType.Connector, buildingStack.infinite);
                
                foreach (var qualityFrame in qualityFrames)
                {
                    // A frame is shown only when its buildingValue equals the building's value,
                    // and every other frame is hidden.
                    qualityFrame.frame.SetActive(qualityFrame.buildingValue == building.BuildingValue);
                }

                // Color priority is the custom color, then the extra-card color for buildings with
                // no main deck, then the deck color. If none of these applies, the background
                // keeps its current color.
                if(customColor != null)
                {
                    backgroundImage.color = (Color)customColor;
                }
                else
                {
                    if (building.MainBuildingInDeck == DeckType.None)
                    {
                        var extraCard = Configurations._configs.extraCards.GetBuildingExtraByType(building.BuildingType);
                        if (extraCard != null && extraCard.UseCustomColor) 
                        { 
                            backgroundImage.color = extraCard.CustomColor; 
                        }
                    }
                    else
                    {
                        var deck = Configurations._configs.decks.GetDeckByType(building.MainBuildingInDeck);
                        if (deck != null) 
                        { 
                            backgroundImage.color = deck.Color; 
                        }
                    }
                }

                if (showTooltip) { tooltipTrigger.OverrideLocaId(building.BuildingLoca); }
            }
        }

        public override void SelectCard()
        {
            Game.currentGame.OnBuildingSelected(building.BuildingType);
        }

        public override void TryActivateRecycleButton(bool activate)
        {
            // Connectors never change the recycle button here, and infinite stacks keep it hidden.
            if(building.BuildingType != BuildingType.Connector)
            {
                recycleButtonObject.SetActive(activate && !isInfinite);
            }
        }

        public void Recyle()
        {
            Recyle(1);
        }

        /// <summary>
        /// The parameter shadows the count field. Only one card is removed from this button
        /// whatever value is passed. The clamped count (a negative value becomes 0) and the
        /// per-card recycle points go to the game. An empty stack does nothing.
        /// </summary>
        public override void Recyle(int count = 1)
        {
            if (this.count > 0)
            {
                base.Recyle(1);

                count = Mathf.Max(count, 0);

                int recycleValue = building.QualityRecyclePoints;

                Game.currentGame.RecycleBuilding(building.BuildingType, count, recycleValue);
            }
        }

        public override void ShowInfo(bool show, Vector3 position)
        {
            if (showCardInfo && building != null)
            {
                // Info opens only while cardInfoPointerHover is set. Otherwise the info is hidden,
                // unless the card is selected and showTooltipWhileSelected keeps it open.
                if (show && cardInfoPointerHover)
                {
                    Game.currentGame.gameMenu.ShowBuildingInfo(building.BuildingType, position);
                }
                else
                {
                    if (!showTooltipWhileSelected || !isSelected)
                    {
                        Game.currentGame.gameMenu.HideBuildingInfo(building.BuildingType);
                    }
                }
            }
        }
    }
}
