/*
 * Base for buttons that reveal an icon, tint and name, either with a flip animation or by
 * activating immediately or after a delay. Derived classes call Show. The caller's callback is
 * either handed to the flip animation or run after the plain reveal. Hover handling is a no-op
 * here.
 */
using System;
using MyBox;
using System.Threading.Tasks;
using SelviNia.Animations;
using SelviNia.Configs;
using SelviNia.Loca;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace SelviNia.UI
{
	[RequireComponent(typeof(Button))]
	public class SelectionButton : Hoverable<Button>
	{
		[SerializeField] protected Image icon;
		[SerializeField] protected Button button;
		[SerializeField] protected TMPLocalization locaText;
		[SerializeField, FormerlySerializedAs("deckNameContainer")] protected RectTransform nameContainer;
		[SerializeField] protected Image tintImage;
		[SerializeField] protected bool hideLocaIfIconIsGiven = false;
		[SerializeField] protected FlipAnimation flipAnimation;
		[SerializeField] protected bool showCardInfo;
		[SerializeField] protected bool playAnimation = false;
		/// <summary>
		/// onAppear and appearWithDelay apply only to the non-animated reveal.
		/// </summary>
		[SerializeField, ConditionalField(nameof(playAnimation), inverse: true)] protected UnityEvent onAppear;
		[SerializeField] protected bool hideVfxOnHover = true;
		[SerializeField, ConditionalField(nameof(playAnimation), inverse: true)] protected bool appearWithDelay = true;

		protected void Show(Sprite sprite, Color color, bool hideLoca, float animationDelay, Action callback)
		{
			// The flip path needs both the flag and a FlipAnimation; otherwise the plain reveal
			// runs.
			if (playAnimation && flipAnimation != null)
			{
				// Without a tint image, the flip only swaps the icon sprite.
				if (tintImage != null)
				{
					PlayFlipAnimation(sprite, tintImage, color, animationDelay, () =>
					{
						if (!hideLoca)
						{
							nameContainer?.gameObject.SetActive(true);
						}
						callback?.Invoke();
					});
				}
				else
				{
					PlayFlipAnimation(sprite, animationDelay, () =>
					{
						if (!hideLoca)
						{
							nameContainer?.gameObject.SetActive(true);
						}
						callback?.Invoke();
					});
				}
			}
			else
			{
				// Plain reveal: fires onAppear, shows the name unless it is hidden, sets sprite
				// and tint, activates the object, then runs the callback.
				Action action = () =>
				{
					onAppear?.Invoke();

					if (!hideLoca)
					{
						nameContainer?.gameObject.SetActive(true);
					}

					icon.sprite = sprite;

					if (tintImage != null)
					{
						tintImage.color = color;
					}

					gameObject.SetActive(true);
					callback?.Invoke();
				};

				if(appearWithDelay)
				{
					// The returned task is not awaited, so Show returns before the delayed reveal
					// runs.
					AppearDelayed(animationDelay, action);
				}
				else
				{
					action?.Invoke();
				}
			}
		}

		protected async Task AppearDelayed(float delay = 0f, Action callback = null)
		{
			// The callback runs only after the delay task completes through WaitOrCancel.
			await TaskHelper.DelayTask(delay).WaitOrCancel();
			callback?.Invoke();
		}

		#region Flip Animations

		public void PlayFlipAnimation(Sprite sprite, float additionalDelay = 0f, Action callback = null)
		{
			if (flipAnimation != null)
			{
				// The object is activated first so the flip can play on it.
				gameObject.SetActive(true);
				flipAnimation.SetImageWithFlipAnimation(icon, sprite, additionalDelay, callback);
			}
		}

		public void PlayFlipAnimation(Sprite sprite, Image tintImage, Color tintColor, float additionalDelay = 0f, Action callback = null)
		{
			if (flipAnimation != null)
			{
				gameObject.SetActive(true);
				flipAnimation.SetImageAndBackgroundColorWithFlipAnimation(icon, sprite, tintImage, tintColor, additionalDelay, callback);
			}
		}
		
		#endregion
		
		/// <summary>
		/// Simulates a click by invoking the onClick listeners directly, and only while the button
		/// is interactable.
		/// </summary>
		public void SelectDeckWithAnimations()
		{
			if (button.interactable)
			{
				button.onClick?.Invoke();
			}
		}

		public void SetToNotInteractable()
		{
			button.interactable = false;
		}

		protected override void OnHover(bool hover, PointerEventData eventData)
		{
		}
	}
}
