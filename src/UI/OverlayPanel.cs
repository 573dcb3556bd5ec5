/*
 * Drives a full-screen fade overlay reached through a lazily found static Instance. StartFadeIn
 * crossfades the fade-in image to opaque. StartFadeOut crossfades the fade-out image to
 * transparent, first waiting for an active loading screen to complete. Each fade schedules its
 * chained completion callbacks through an async countdown slightly longer than the fade. A shared
 * isFading flag makes any call made during a fade only append its callback to that direction's
 * delegate instead of starting a new fade.
 */
using DG.Tweening;
using System;
using System.Threading.Tasks;
using SelviNia.Gameplay;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
	public class OverlayPanel : Panel
	{
		[SerializeField]
		private float fadeInTime = 1.5f;
		[SerializeField]
		private float fadeOutTime = 1.5f;

		[SerializeField]
		private Image fadeInImage;
		[SerializeField]
		private Image fadeOutImage;

		private Action onFadeOutComplete;
		private Action onFadeInComplete;

		private bool isFading = false;

		/// <summary>
		/// Cleared in OnDestroy, so the Instance getter searches the scene again instead of
		/// returning a destroyed panel.
		/// </summary>
		private static OverlayPanel instance;
		public static OverlayPanel Instance
		{
			get
			{
				if (instance == null)
					instance = FindObjectOfType<OverlayPanel>();

				return instance;
			}
		}

		#region INITIALIZATION
		public void Awake()
		{
			instance = this;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			instance = null;
			onFadeOutComplete = null;
			onFadeInComplete = null;
		}
		#endregion

		#region FADE
		public void StartFadeOut(Action onComplete = null)
		{
			if (isFading)
			{
				onFadeOutComplete += onComplete;
				return;
			}

			onFadeOutComplete = onComplete;
			// FadeOutCompleted is added after the caller's callback, so it runs after it, clears
			// the delegate and hides the overlay.
			onFadeOutComplete += FadeOutCompleted;

			isFading = true;
			if (LoadingScreen.IsActive())
				LoadingScreen.onComplete += FadeOut;
			else
				FadeOut();
		}

		/// <summary>
		/// Sets the visual state to fully opaque, nothing else will be done (e.g. being able to call onCompleteCallback by calling StartFadeOut() later accordingly)
		/// </summary>
		public void SetToOpaque()
		{
			fadeOutImage.gameObject.SetActive(false);
			fadeInImage.gameObject.SetActive(true);
			Show();
			fadeInImage.canvasRenderer.SetAlpha(1);
		}

		public void StartFadeIn(Action onComplete = null)
		{
			if (isFading)
			{
				onFadeInComplete += onComplete;
				return;
			}

			onFadeInComplete = onComplete;
			onFadeInComplete += FadeInCompleted;

			isFading = true;
			fadeOutImage.gameObject.SetActive(false);
			fadeInImage.gameObject.SetActive(true);
			Show();
			fadeInImage.canvasRenderer.SetAlpha(0);
			fadeInImage.CrossFadeAlpha(1, fadeInTime, false);
			// Waits 0.05 seconds beyond the crossfade before invoking the chained callbacks, for
			// example 1.55 seconds with the default fadeInTime of 1.5.
			StartCountdown(fadeInTime + 0.05f, () => onFadeInComplete?.Invoke());
		}

		private void FadeOut()
		{
			fadeOutImage.gameObject.SetActive(true);
			fadeInImage.gameObject.SetActive(false);
			Show();
			fadeOutImage.canvasRenderer.SetAlpha(1);
			fadeOutImage.CrossFadeAlpha(0, fadeOutTime, false);
			StartCountdown(fadeOutTime + 0.05f, () => onFadeOutComplete?.Invoke());
		}

		/// <summary>
		/// isFading is reset only after the callback has run, so a fade started from inside a
		/// completion callback is treated as a call during a fade and only has its callback
		/// appended.
		/// </summary>
		private async Task StartCountdown(float waitForSeconds, Action callback)
		{
			await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(waitForSeconds));
			callback?.Invoke();
			isFading = false;
		}

		public void FadeOutCompleted()
		{
			// Free memory for next use
			onFadeOutComplete = null;
			// Disable block input component (just in case)
			Show(false);
		}

		public void FadeInCompleted()
		{
			// Free memory for next use
			onFadeInComplete = null;
		}

		public void Show(bool show = true)
		{
			ActivateContent(show);
		}
		#endregion
	}
}
