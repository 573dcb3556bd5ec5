/*
 * Opens a web address when its Button is clicked. It uses either the fixed url or one looked up in
 * LocaDB by urlLocaId for the current language.
 */
using MyBox;
using SelviNia.Loca;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
	[RequireComponent(typeof(Button))]
	public class OpenUrlButton : MonoBehaviour
	{
		[SerializeField] private bool useLocalizedUrl;
		[SerializeField, Tooltip("Is also used as fallback if url cannot be localized"), ConditionalField(nameof(useLocalizedUrl), inverse: true)] private string url = string.Empty;
		[SerializeField, ConditionalField(nameof(useLocalizedUrl))] private string urlLocaId = string.Empty;

		private void Awake()
		{
			// The click listener is registered once, in Awake.
			var button = GetComponent<Button>();
			button.onClick.AddListener(OnClickUrl);
		}

		private void OnClickUrl()
		{
			if (useLocalizedUrl)
			{
				// url goes in as the third argument, which its tooltip names as the fallback.
				string localizedUrl = LocaDB.Get(urlLocaId, Settings.CurrentSettings.currentLanguage, url);
				Application.OpenURL(localizedUrl);
			}
			else
			{
				Application.OpenURL(url);
			}
		}
	}
}
