/*
 * A button whose label is set from a localization id; clicks are forwarded to the public onClick
 * action through a listener added in Start.
 */
using System;
using SelviNia.Loca;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
	[RequireComponent(typeof(Button))]
	public class LocaTextButton : MonoBehaviour
	{
		[SerializeField] private TMPLocalization loca;

		public Action onClick;

		private void Start()
        {
			var button = GetComponent<Button>();
			button.onClick.AddListener(OnClick);
		}

		private void Destroy()
        {
			var button = GetComponent<Button>();
			button.onClick.RemoveListener(OnClick);
		}

		public void SetLoca(string locaId)
        {
			// Changes only the label text; the click handling stays the same.
			loca.SetLoca(locaId);
		}

		private void OnClick()
		{
			onClick?.Invoke();
		}
    }
}
