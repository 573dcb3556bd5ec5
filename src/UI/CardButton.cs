/*
 * Drives a hand-card button: it shows a card's sprite, localized name, count and recycle tooltip,
 * tracks selection and highlight state, and plays fade and recycle effects. SetData fills
 * everything and sends the count through either SetInfinite or SetCount. AddCount and ReduceCount
 * change the count through SetCount, whose boolean result tells callers the stack is empty or
 * infinite. Hover changes from the separate cardInfoHoverable go to the virtual ShowInfo, which
 * subclasses fill in. Hovering the button itself clears the new-unlock and new-draw highlights.
 */
using DG.Tweening;
using Mirror;
using System;
using SelviNia.Audio;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace SelviNia.UI
{

	public class CardButton : Hoverable<Button>
	{
        /// <summary>
        /// When false, the count label is hidden while exactly one copy is held; infinite cards
        /// still show their label.
        /// </summary>
        [SerializeField] private bool showCardCountIfOnlyOne = true;
        [SerializeField] private bool highlightNewDrawOnStart = true;
        [SerializeField] private bool overrideButtonColors = true;

        [SerializeField] private Button button;
		[SerializeField] protected CardInfoHoverable cardInfoHoverable;
		[SerializeField][FormerlySerializedAs("buildingPreview")] protected Image cardPreview;
		[SerializeField] [FormerlySerializedAs("buildingName")] protected TMPLocalization cardName;
		[SerializeField] [FormerlySerializedAs("buildingCount")] protected TextMeshProUGUI cardCount;
		[SerializeField] private RectTransform cardCountRect;

		[SerializeField] protected TooltipTrigger tooltipTrigger;
		[SerializeField] private GameObject newUnlockHighlight;
		[SerializeField] private GameObject newDrawHighlight;

		[SerializeField] private Color normalColor;
		[SerializeField] private Color selectedColor;

		[SerializeField] protected GameObject recycleButtonObject;
		[SerializeField] protected TextMeshProUGUI cardRecyclePoints;
		[SerializeField] protected TooltipTrigger recyclingTooltipTrigger;
		[SerializeField] private ParticleSystem recycleParticleVfx;

		[SerializeField] private DOTweenAnimation fadeAnimation;

		[SerializeField] protected string recycleLocaId = "ui_recycle_card";

		[SerializeField] protected UnityEvent onIncreaseCardCount;
		[SerializeField] protected UnityEvent onDecreaseCardCount;

		[SerializeField] protected bool showTooltip;
		[SerializeField] protected bool showTooltipWhileSelected;
		[SerializeField] protected bool showCardInfo = true;

		public bool isCardInfoHoverableHovered => cardInfoHoverable.isHovered;
		public bool isSelected { get; private set; }

		public bool isNewUnlockHighlighted { get; private set; }
		public bool isNewDrawHighlighted { get; private set; }

		/// <summary>
		/// Infinite cards skip every count change, and count is pinned to 1 while infinite.
		/// </summary>
		protected bool isInfinite = false;
		protected int count;
		protected bool cardInfoPointerHover => cardInfoHoverable.PointerHover;

		private void Start()
		{
			// If button is not wired in the inspector, it falls back to the Button on this object.
			if (button == null)
			{
				button = GetComponent<Button>();
			}

			if (cardInfoHoverable != null)
			{
				// Unsubscribing first keeps ShowInfo from being attached twice if the hoverable
				// already holds this handler.
				cardInfoHoverable.onHoverChanges -= ShowInfo;
				cardInfoHoverable.onHoverChanges += ShowInfo;
			}
			if (highlightNewDrawOnStart) { HighlightNewDraw(true); }
		}

		/// <summary>
		/// Detaches from the hoverable so it no longer calls ShowInfo on a destroyed button.
		/// </summary>
		private void OnDestroy()
		{
			if (cardInfoHoverable != null)
			{
				cardInfoHoverable.onHoverChanges -= ShowInfo;
			}
		}

		/// <summary>
		/// The object is activated and the count or infinite mode is set before the tooltips, so a
		/// zero count hides the recycle button right away. With useRecycleTooltipTags, recycleText
		/// becomes the points label and is also passed as a PlayerSecondaryLink-styled parameter to
		/// the recycleLocaId entry. Otherwise recycleText itself is used as the tooltip's loca id.
		/// </summary>
		public void SetData(Sprite image, string name, string locaId, string tooltipId, int count, string recycleText,
			bool useRecycleTooltipTags = true, bool infinite = false)
		{
			cardPreview.sprite = image;
			cardName.SetLoca(locaId);
			// The GameObject's name is replaced with the passed name.
			this.name = name;

			gameObject.SetActive(true);

			if (infinite)
			{
				SetInfinite(true);
			}
			else
			{
				SetCount(count);
			}

			if (useRecycleTooltipTags)
			{
				cardRecyclePoints.text = recycleText;
				string recycleLocaIdString = $"{recycleLocaId} {LocaTagType.PlayerSecondaryLink.ToStringTag()}";
				LocaTagStyle[] locaTagStyle = { new LocaTagStyle {locaID = recycleText, locaTagType = LocaTagType.PlayerSecondaryLink} };
				recyclingTooltipTrigger.OverrideLocaId(recycleLocaIdString);
				recyclingTooltipTrigger.OverrideLocaParams(locaTagStyle);
			}
			else
			{
				recyclingTooltipTrigger.OverrideLocaId(recycleText);
			}

			if (showTooltip)
			{
				tooltipTrigger.OverrideLocaId(tooltipId);
			}
		}

		/// <summary>
		/// Negative values are clamped to 0. For example, SetCount(-3) stores 0, shows "0" and
		/// hides the recycle button. Returns true when the stack is empty. For infinite cards it
		/// returns true without changing anything.
		/// </summary>
		public bool SetCount(int count)
		{
			if (!isInfinite)
			{
                this.count = Mathf.Max(count, 0);
                cardCount.text = this.count.ToString();
                
				// The label is hidden only when the count is exactly 1 and showCardCountIfOnlyOne
				// is off.
				cardCountRect.gameObject.SetActive(this.count != 1 || showCardCountIfOnlyOne);
				if (this.count < 1)
				{
					TryActivateRecycleButton(false);
				}
				return this.count < 1;
			}
			return true;
		}

		/// <summary>
		/// onDecreaseCardCount fires before the change, even when the count is already 0. Example:
		/// with count 1, ReduceCount() stores 0 and returns true.
		/// </summary>
		public bool ReduceCount(int reduceCount = 1)
		{
			if (!isInfinite)
			{
				onDecreaseCardCount?.Invoke();
				int count = this.count - reduceCount;
				return SetCount(count);
			}
			return true;
		}

		/// <summary>
		/// Adding also turns the new-draw highlight back on. Example: with count 2, AddCount(3)
		/// gives 5 and returns false.
		/// </summary>
		public bool AddCount(int addCount = 1)
		{
			if (!isInfinite)
			{
				onIncreaseCardCount?.Invoke();
				// The compound assignment already stores the sum in this.count; SetCount then
				// writes the clamped value again and refreshes the label.
				int count = Mathf.Max(0, this.count += addCount);
				HighlightNewDraw(true);
				return SetCount(count);
			}
			return true;
		}

		/// <summary>
		/// Turning infinite off keeps the last stored count, which is 1 if the card was infinite
		/// before.
		/// </summary>
		public void SetInfinite(bool infinite = true)
		{
			isInfinite = infinite;
			if (infinite)
			{
				// A count of 1 lets the count > 0 checks in PlayDisappearVFX and in subclass
				// recycling treat an infinite card as still available.
				count = 1;
				cardCount.text = "∞";
				cardCountRect.gameObject.SetActive(infinite);
				HighlightNewDraw(false);
			}
			else
			{
				cardCount.text = count.ToString();
				cardCountRect.gameObject.SetActive(count != 1 || showCardCountIfOnlyOne);
			}
		}

		public virtual void SelectCard()
		{
            SetSelected(!isSelected);
		}

		/// <summary>
		/// The button is recolored and EventSystem selection is moved only when the state actually
		/// changes. Deselecting clears the EventSystem selection only if this button currently
		/// holds it.
		/// </summary>
		public void SetSelected(bool selected = true)
		{
			if (button != null && isSelected != selected)
			{
				isSelected = selected;
				if (overrideButtonColors)
				{
					var colors = button.colors;
					colors.normalColor = selected ? selectedColor : normalColor;
					colors.selectedColor = selected ? selectedColor : normalColor;
					button.colors = colors;
				}

				if (selected)
				{
					button.Select();
				}
				else if (EventSystem.current.currentSelectedGameObject == button.gameObject)
				{
					EventSystem.current.SetSelectedGameObject(null);
				}
			}
			// Cycling interactable and enabled makes the Selectable redo its color transition, so
			// the new normal and selected colors show at once.
			button.interactable = false;
			button.enabled = false;
			button.enabled = true;
			button.interactable = true;
		}

		public void HighlightNewUnlock(bool highlighted = true)
		{
			if (isInfinite)
			{
				isNewDrawHighlighted = false;
				newDrawHighlight.SetActive(false);
			}
			else if (isNewUnlockHighlighted != highlighted && newUnlockHighlight != null)
			{
				isNewUnlockHighlighted = highlighted;
				newUnlockHighlight.SetActive(highlighted);
			}
		}

		public void HighlightNewDraw(bool highlighted = true)
		{
			if (isInfinite)
			{
				isNewDrawHighlighted = false;
				newDrawHighlight.SetActive(false);
			}
			else if (isNewDrawHighlighted != highlighted && newDrawHighlight != null)
			{
				isNewDrawHighlighted = highlighted;
				newDrawHighlight.SetActive(highlighted);
			}
		}

		/// <summary>
		/// Disables the button and card info while the fade plays. The completion listener removes
		/// itself. If copies remain (count &gt; 0), the fade is rewound and the button is
		/// re-enabled; otherwise the callback runs.
		/// </summary>
		public void PlayDisappearVFX(Action callback = null)
		{
            fadeAnimation.onComplete.AddListener(() =>
            {
                fadeAnimation.onComplete.RemoveAllListeners();

                if (count > 0)
                {
                    button.interactable = true;
                    showCardInfo = true;
                    fadeAnimation.DORewind();
                }
                else
                {
                    callback?.Invoke();
                }
            });

			button.interactable = false;
			showCardInfo = false;
			fadeAnimation.DORestart();
		}

		/// <summary>
		/// The base only restarts the particle effect and ignores count; subclasses do the actual
		/// recycling.
		/// </summary>
		public virtual void Recyle(int count = 1)
		{
			recycleParticleVfx.Stop();
			recycleParticleVfx.Play();
		}

		public virtual void TryActivateRecycleButton(bool activate)
		{
			// Infinite cards never show the recycle button.
			recycleButtonObject.SetActive(activate && !isInfinite);
		}

		/// <summary>
		/// Any hover, entering or leaving, clears both highlights.
		/// </summary>
		protected override void OnHover(bool hover, PointerEventData eventData)
		{
			HighlightNewUnlock(false);
			HighlightNewDraw(false);
		}

		/// <summary>
		/// Empty hook that receives cardInfoHoverable's hover changes together with the pointer
		/// position.
		/// </summary>
		public virtual void ShowInfo(bool show, Vector3 position) { }
	}
}
