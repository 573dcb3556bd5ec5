/*
 * Test component that shows a localization ID with two parameters on the TMPLocalization of the
 * same object. The parameters are the amount as an Integer tag and the chosen building's loca as a
 * UI tag. It applies them once after the game finishes initializing, and again whenever update is
 * set.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using UnityEngine;

namespace SelviNia.Loca
{
    public class LocaTester : MonoBehaviour
    {
        public string locaID = string.Empty;
        public int amount = 3;
        public BuildingType buildingType = BuildingType.FarmAdvanced;
        /// <summary>
        /// Works as a one-shot trigger: Update clears it and reapplies the values.
        /// </summary>
        public bool update = false;

        private void Start()
        {
            // The handler removes itself, so the values are set only once from initialization.
            GameManager.onInitializationComplete += OnGameInit;
        }

        private void OnGameInit(GameManager gameManager)
        {
            GameManager.onInitializationComplete -= OnGameInit;

            SetValues();
        }

        private void Update()
        {
            if (update)
            {
                update = false;
                SetValues();
            }
        }

        /// <summary>
        /// Needs configurations to be loaded and a TMPLocalization on this object. Both tags are
        /// styled, the integer tag comes first, and both are then passed to SetLoca.
        /// </summary>
        private void SetValues()
        {
            List<LocaTag> locaTags = new List<LocaTag>
            {
                LocaTags.CreateLocaTagStyle(amount.ToString(), LocaTagType.Integer),
                LocaTags.CreateLocaTagStyle(Configurations._configs.buildings.GetBuildingByType(buildingType).BuildingLoca, LocaTagType.UI)
            };
            GetComponent<TMPLocalization>().SetLoca(locaID, locaTags.ToArray());
        }
    }
}
