/*
 * Marker button that reports its marker type to a callback when clicked, and switches between a
 * selected and a normal look. Initialize must run first, because SelectMarkerButton does nothing
 * while the button field is unset.
 */
using System;
using SelviNia.Configs;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
	[RequireComponent(typeof(Button))]
	public class MapMarkerButton : MonoBehaviour
	{
		[SerializeField] private MapMarkerType markerType;
		[SerializeField] private bool overrideButtonColors = true;
		[SerializeField] private Color normalColor;
		[SerializeField] private Color selectedColor;
		[SerializeField] private GameObject additionalSelectedGameObject;

		private Button button;
		private Color additionalImageNormalColor;
		private Action<MapMarkerType> onSelect;
		
		public MapMarkerType MarkerType => markerType;
		public bool isSelected { get; private set; }
		
		public void Initialize(Action<MapMarkerType> onSelect)
		{
			button = GetComponent<Button>();
			// Each call adds the callback and the click listener again, so repeated Initialize
			// calls fire it several times per click.
			this.onSelect += onSelect;

			if (button != null)
			{
				button.onClick.AddListener(OnSelect);
			}
		}

		public void SelectMarkerButton(bool selected)
		{
			// Requests for the state it already has are skipped.
			if(button != null && isSelected != selected)
			{
				isSelected = selected;

				if(overrideButtonColors)
				{
					var colors = button.colors;
					colors.normalColor = selected ? selectedColor : normalColor;
					colors.selectedColor = selected ? selectedColor : normalColor;
					button.colors = colors;

					if(additionalSelectedGameObject != null)
					{
						additionalSelectedGameObject.SetActive(selected);
					}
				}

				if(selected)
				{
					button.Select();
				}
				else if(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == button.gameObject)
				{
					UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
				}

				// Cycling interactable and enabled makes the Selectable reapply its state
				// transition, so the new colours show at once.
				button.interactable = false;
				button.enabled = false;
				button.enabled = true;
				button.interactable = true;
			}
		}
		
		private void OnSelect() => onSelect?.Invoke(markerType);
	}
}
