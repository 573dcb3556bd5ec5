/*
 * Configures a Toggle entry with a localized label and icon for a biome, a map feature or plain
 * text. It forwards value changes together with the matching biome or feature type.
 */
using System;
using SelviNia.Configs;
using SelviNia.Loca;
using UnityEngine;
using UnityEngine.UI;
using Helper = SelviNia.Utilities.Helper;

namespace SelviNia.UI
{
	[RequireComponent(typeof(Toggle))]
	public class ToggleButton : MonoBehaviour
	{
		[SerializeField] private TMPLocalization loca;
		[SerializeField] private Image icon;

		private Toggle toggle;

		void Awake()
		{
			toggle = GetComponent<Toggle>();
		}

		public void SetToggleGroup(ToggleGroup toggleGroup)
		{
			// Awake may not have run yet, for example while the object is inactive, so the Toggle
			// is fetched here as well.
			if (toggle == null)
			{
				toggle = GetComponent<Toggle>();
			}

			toggle.group = toggleGroup;
		}

		public void SetLocaText(string locaId)
		{
			this.loca.SetLoca(locaId);
		}

		public void SetBiome(MapBiome biome, Action<HexCellBiome, bool> onValueChanged)
		{
			loca.SetLoca(Helper.ToLocaId(biome.BiomeType));
			icon.sprite = biome.Image;
			if (toggle == null)
			{
				toggle = GetComponent<Toggle>();
			}
			// Listeners accumulate, so calling SetBiome twice reports each change twice.
			toggle.onValueChanged.AddListener((isSelected) => onValueChanged?.Invoke(biome.BiomeType, isSelected));
		}
		
		public void SetFeature(MapFeature feature, Action<HexCellFeature, bool> onValueChanged)
		{
			if (toggle == null)
			{
				toggle = GetComponent<Toggle>();
			}
			
			if (feature != null)
			{
				loca.SetLoca(Helper.ToLocaId(feature.FeatureType));
				icon.sprite = feature.Image;
				toggle.onValueChanged.AddListener((isSelected) => onValueChanged?.Invoke(feature.FeatureType, isSelected));
			}
			else
			{
				loca.SetLoca("[NONE]");
				toggle.onValueChanged.AddListener((isSelected) => onValueChanged?.Invoke(HexCellFeature.None, isSelected));
			}
		}
	}
}
