/*
 * Labels a button with a map feature's or biome's name and adds a click listener that passes that
 * object to the given callback.
 */
using System;
using SelviNia.Configs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
	[RequireComponent(typeof(Button))]
	public class FeatureButton : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI text;

		private Button button;

		private void Awake() => button = GetComponent<Button>();

		public void SetFeature(MapFeature feature, Action<MapFeature> onButtonClick)
		{
			text.text = feature.Name;
			// Listeners are added, not replaced, so every call puts one more callback on the
			// button.
			button.onClick.AddListener(() => onButtonClick?.Invoke(feature));
		}

		public void SetBiome(MapBiome biome, Action<MapBiome> onButtonClick)
		{
			text.text = biome.Name;
			button.onClick.AddListener(() => onButtonClick?.Invoke(biome));
		}
	}
}
