/*
 * Drives one deck's progress widget. Initialize or SetProgress stores a point band (previous
 * threshold, current points, target), and SetDeckProgress either sets the fill directly or hands
 * the band to DeckProgressBar to animate. During an animation the bar calls back into
 * OnScoreChanged at each counting step. That method updates the counter, can roll the band
 * forward, refreshes the tooltip and visibility, and notifies listeners. OnUpdateFinished redoes
 * the update without animation if points changed mid-count. A Movable on the same object handles
 * reordering, and content only shows while the fill is at or above showProgressLimit.
 */
using System;
using SelviNia.Animations;
using SelviNia.Configs;
using SelviNia.Loca;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SelviNia.UI
{
	public class DeckProgress : MonoBehaviour
	{
		[SerializeField] private RectTransform content;
		[SerializeField] private Image deckImage;
		[SerializeField] private Image tintImage;
		[SerializeField] private DeckProgressBar progressBar;
		[SerializeField] private TooltipTrigger tooltipTrigger;
		/// <summary>
		/// When true, reaching the target while counting shifts the band, so the bar can continue
		/// past the old target.
		/// </summary>
		[SerializeField] private bool overflowProgress = false;
		[SerializeField] private bool showProgressValuesInTooltip = true;
		/// <summary>
		/// Chooses between points relative to the band and absolute totals in the tooltip.
		/// </summary>
		[SerializeField] private bool showRelativePoints = true;

		[SerializeField] private TMPLocalization nextLevelLocaField;
		/// <summary>
		/// Indexed by the current level index plus one; an empty entry hides nextLevelLocaField.
		/// </summary>
		[SerializeField] private string[] nextLevelLocas;

		[SerializeField] private string adiitionalTooltipLocaId = "ui_deckprogression_text";

		/// <summary>
		/// One-shot: cleared right after it fires, once the requested sibling index is reached.
		/// </summary>
		public Action onPositionIsCorrect;
		public Action<int> onProgressbarFilledCompletely;
		[SerializeField] public UnityEvent onCurrentPointsChange;
		[SerializeField] public UnityEvent onScoreIncreaseStep;
		public Action<int> onProgressbarEmptied;
		[SerializeField] public UnityEvent onProgressbarFilledCompletelyEvent;
		
		[SerializeField] private UnityEvent onDissolveAnimation;
		[SerializeField] private UnityEvent onBecomeVisible;
		[SerializeField] private UnityEvent onBecomeInvisible;
		
		public float progress => progressBar.GetFillValue();
		public bool isAtFirstPosition => movable.currentIndex == 0;
		public DeckType deckType { get; private set; }
		
		private Action<int> onProgressBarUpdateFinished;
		private Action<float> onProgressChanged;
		private Action<DeckProgress> onManualValueUpdateCallback;
		private Movable movable;

		private int currentDeckPoints;
		private int targetDeckPoints;
		/// <summary>
		/// Target that the band rolls over to when overflowProgress advances it in OnScoreChanged.
		/// </summary>
		private int newTargetDeckPoints;
		private int prevTargetDeckPoints;
		/// <summary>
		/// Point value the animation has counted up to; SetDeckProgress raises it to at least the
		/// previous threshold, and OnScoreChanged overwrites it at each step.
		/// </summary>
		private int countingPoints;

		/// <summary>
		/// Minimum fill value at which the content is shown.
		/// </summary>
		private float showProgressLimit;
		/// <summary>
		/// Starts true, so the first visibility check below the limit hides the content and raises
		/// onBecomeInvisible.
		/// </summary>
		private bool isVisible = true;
		private string deckLoca = "";
		private bool isAtCorrectPosition = true;
		public bool IsVisible => isVisible;

		/// <summary>
		/// Takes sprite, tint, name and loca from the deck config, then prepares the Movable, which
		/// must sit on the same GameObject. Finally it shows the given band without animation.
		/// </summary>
		public void Initialize(DeckType deckType, int currentDeckPoints, int targetDeckPoints, int prevTargetDeckPoints, RectTransform deckProgresDummyContainer, float showProgressLimit, Action<DeckProgress> onManualValueUpdateCallback = null)
		{
			var deck = Configurations._configs.decks.GetDeckByType(deckType);
			deckLoca = deck.DeckLoca;
			deckImage.sprite = deck.Image;

			if(tintImage != null)
			{
				tintImage.color = deck.TintColor;
			}
			
			this.deckType = deckType;
			name = deck.DeckName;

			this.showProgressLimit = showProgressLimit;
			this.onManualValueUpdateCallback = onManualValueUpdateCallback;

			movable = GetComponent<Movable>();
			movable.Intialize(deckProgresDummyContainer);
			
			// Fill starts at zero; SetDeckProgress below then sets it straight to the band
			// fraction, because withAnimation is false.
			progressBar.SetFillValue(0);
			SetDeckProgress(currentDeckPoints, targetDeckPoints, prevTargetDeckPoints, false, true);
			UpdateVisibility();
		}

		public void SetMovableAutoPosition(bool autoUpdatePosition = true)
		{
			movable.shouldUpdatePosition = autoUpdatePosition;

			if(autoUpdatePosition)
			{
				movable.SetPositionDropSlotPosition();
			}
		}

		/// <summary>
		/// The Movable reports the index it landed on. Only a match with the requested index marks
		/// the position correct and fires onPositionIsCorrect.
		/// </summary>
		public void MoveToSiblingIndex(int index, bool changeAlpha = false)
		{
			movable.MoveToSiblingIndex(index,
				changeAlpha,
				(newIndex) =>
				{
					isAtCorrectPosition = false;

					if(newIndex == index)
					{
						isAtCorrectPosition = true;
						onPositionIsCorrect?.Invoke();
						onPositionIsCorrect = null;
					}
				}
			);
		}

		/// <summary>
		/// Reads the local player's level for this deck. It reapplies that level only when the band
		/// fraction is strictly between 0 and 1, so a full or empty band keeps its current display.
		/// </summary>
		public void AutoUpdateDeckProgressIfNotFullOrEmpty(bool withAnimation = true)
		{
			var playerDeckLevel = Gameplay.Game.currentGame.localPlayer.GetCurrentDeckDeckLevel(deckType);
			var deck = Configurations._configs.decks.GetDeckByType(deckType);
			
			int currentDeckLevel = playerDeckLevel.level;
			int nextDeckPointChange = deck.GetNextDeckUnlockLevel(currentDeckLevel);
			int prevDeckPointChange = deck.GetPreviousDeckUnlockLevel(currentDeckLevel);
			// Points within the current band, e.g. 160 in 100..250 gives 0.4; a deck at max level
			// (next -1) gives 0.
			float progress = nextDeckPointChange > prevDeckPointChange ? (float)(currentDeckLevel - prevDeckPointChange) / (nextDeckPointChange - prevDeckPointChange) : 0;
			
			if(progress != 0 && progress != 1)
			{
				SetProgress(playerDeckLevel, withAnimation);
				UpdateVisibility();
			}
		}

		/// <summary>
		/// Levels for other deck types are ignored.
		/// </summary>
		public void SetProgress(DeckLevel deckLevel, bool withAnimation = true, Action<float> onProgressChanged = null)
		{
			if(deckLevel.deckType == deckType)
			{
				var deck = Configurations._configs.decks.GetDeckByType(deckType);
				int currentDeckLevel = deckLevel.level;
				
				int nextDeckPointChange = deck.GetNextDeckUnlockLevel(currentDeckLevel);
				int currentDeckThreshold = deck.GetPreviousDeckUnlockLevel(currentDeckLevel);
				
				// Replaces, rather than adds to, any earlier progress listener.
				this.onProgressChanged = null;
				this.onProgressChanged += onProgressChanged;

				// The entry after the current level index names the next level.
				SetNextLevelLoca(deck.GetCurrentLevelIndex(currentDeckLevel)+1);
				// The deck level acts as the point value, with the unlock levels around it as
				// target and lower edge. For example, level 7 between unlock levels 5 and 10 fills
				// 0.4.
				SetDeckProgress(currentDeckLevel, nextDeckPointChange, currentDeckThreshold, withAnimation, true);
			}
		}

		private void SetNextLevelLoca(int nextLevel)
		{
			// An index outside nextLevelLocas leaves the field unchanged.
			if (nextLevel >= 0 && nextLevel < nextLevelLocas.Length)
			{
				if (!string.IsNullOrEmpty(nextLevelLocas[nextLevel]))
				{
					if (!nextLevelLocaField.gameObject.activeSelf)
					{
						nextLevelLocaField.gameObject.SetActive(true);	
					}
					nextLevelLocaField.SetLoca(nextLevelLocas[nextLevel]);
				}
				else
				{
					if (nextLevelLocaField.gameObject.activeSelf)
					{
						nextLevelLocaField.gameObject.SetActive(false);	
					}
				}
			}
		}

		/// <summary>
		/// Sets the fill directly, which DeckProgressBar clamps to 0..1, rechecks visibility, and
		/// reports to the callback given to Initialize.
		/// </summary>
		public void SetProgressValue(float value)
		{
			progressBar.SetFillValue(value);
			UpdateVisibility(); // As a value is manually set, we need to recheck visibility if progress is higher than visibility limit
			onManualValueUpdateCallback?.Invoke(this);
		}

		private void SetDeckProgress(int currentDeckPoints, int targetDeckPoints, int prevTargetDeckPoints, bool withAnimation = true, bool isNew = true)
		{
			this.currentDeckPoints = currentDeckPoints;
			this.newTargetDeckPoints = targetDeckPoints;
			this.prevTargetDeckPoints = prevTargetDeckPoints;
			this.targetDeckPoints = targetDeckPoints;

			// A target of -1 or lower means no further level.
			if(targetDeckPoints > -1)
			{
				// Starts the count at the band's lower edge, so the animation never begins below
				// the bar's zero point.
				if (countingPoints < prevTargetDeckPoints)
				{
					countingPoints = prevTargetDeckPoints;
				}
				
				Debug.LogFormat("%% DECK UPDATED PROGRESS: {0} -> {1} / {2} ({3})", countingPoints, this.currentDeckPoints, this.targetDeckPoints, this.prevTargetDeckPoints);

				// The bar keeps the band for its own progress math and score callbacks.
				progressBar.SetPoints(currentDeckPoints, this.targetDeckPoints, prevTargetDeckPoints);
				UpdateDeckProgress(withAnimation);
				
				if (isNew)
				{
					onCurrentPointsChange?.Invoke();
				}
			}
			else // empty given if max level deck already reached
			{
				SetProgressValue(0);
				UpdateVisibility(); // As a value is manually set, we need to recheck visibility if progress is higher than visibility limit
			}
		}
		
		private void UpdateDeckProgress(bool withAnimation = true)
		{
			if(withAnimation)
			{
				// The animation starts from the counted value: previous 100, target 250 and
				// counted 130 give 0.2. The bar then counts toward currentDeckPoints, calling back
				// on fill, empty, finish and each score step.
				int newPoints = (countingPoints - prevTargetDeckPoints);
				int pointsToTarget = (this.targetDeckPoints - prevTargetDeckPoints);
				float actualProgress = (float)newPoints / (float)pointsToTarget;
				
				progressBar.UpdateProgressBar(
					actualProgress, countingPoints, currentDeckPoints, OnProgressBarFilledCompletely, OnProgressBarEmptied, OnUpdateFinished, OnScoreChanged
				);
			}
			else
			{
				int newPoints = (currentDeckPoints - prevTargetDeckPoints);
				int pointsToTarget = (targetDeckPoints - prevTargetDeckPoints);
				// A band of zero or less shows an empty bar instead of dividing by zero.
				float progressValue = pointsToTarget > 0 ? (float)newPoints / (float)pointsToTarget : 0;
				
				SetProgressValue(progressValue);
				UpdateVisibility(); // As a value is manually set, we need to recheck visibility if progress is higher than visibility limit
				movable.SetPositionDropSlotPosition();
				// Runs the same step handling as an animated count, once, with the final values.
				OnScoreChanged(currentDeckPoints, currentDeckPoints, targetDeckPoints);
				
				onProgressChanged?.Invoke(progressValue);
			}
		}

		public void OnProgressBarFilledCompletely(int points)
		{
			onProgressbarFilledCompletely?.Invoke(points);
			onProgressbarFilledCompletelyEvent?.Invoke();
		}

		public void OnProgressBarEmptied(int points)
		{
			onProgressbarEmptied?.Invoke(points);
		}

		/// <summary>
		/// If points changed while the bar was counting, the counted value trails the stored
		/// points. In that case the update is redone without animation so it lands on the stored
		/// points.
		/// </summary>
		public void OnUpdateFinished(int points)
		{
			if (countingPoints == currentDeckPoints)
			{
				onProgressBarUpdateFinished?.Invoke(points);
			}
			else
			{
				// target changed, update again...
				SetDeckProgress(currentDeckPoints, newTargetDeckPoints, prevTargetDeckPoints, false);
			}
		}

		/// <summary>
		/// The parameters shadow fields of the same name. The fields take points, while the
		/// parameter values drive the rollover check and the tooltip.
		/// </summary>
		public void OnScoreChanged(int points, int currentDeckPoints, int targetDeckPoints)
		{
			this.countingPoints = this.currentDeckPoints = points;

			if(overflowProgress)
			{
				// Once the reported points equal the target, the old target becomes the lower edge
				// and newTargetDeckPoints the next target.
				if(currentDeckPoints == this.targetDeckPoints)
				{
					prevTargetDeckPoints = this.targetDeckPoints;
					this.targetDeckPoints = newTargetDeckPoints;
				}
	
				progressBar.SetPoints(this.currentDeckPoints, this.targetDeckPoints, prevTargetDeckPoints);
			}

			UpdateVisibility();

			// tooltip stuff
			if(showProgressValuesInTooltip)
			{
				int newPoints = 0;
				int pointsToTarget = 0;

				// With previous 100, target 250 and current 160, relative mode shows (60/150) and
				// absolute mode (160/250); both show 90 remaining.
				if(showRelativePoints)
				{
					newPoints = currentDeckPoints - prevTargetDeckPoints;
					pointsToTarget = targetDeckPoints - prevTargetDeckPoints;
				}
				else
				{
					newPoints = currentDeckPoints;
					pointsToTarget = targetDeckPoints;
				}

				string remainingPointsText = string.Format("{0} ({1}/{2})\n{3} {4}", LocaTagType.DeckProgressText.ToStringTag(), newPoints, pointsToTarget, adiitionalTooltipLocaId, (pointsToTarget - newPoints));
				LocaTagStyle[] pointsLocaTag = { new LocaTagStyle(){ locaID = this.deckLoca, locaTagType = LocaTagType.DeckProgressText } };
				
				tooltipTrigger.OverrideLocaId(remainingPointsText);
				tooltipTrigger.OverrideLocaParams(pointsLocaTag);
			}
			else
			{
				tooltipTrigger.OverrideLocaId(deckLoca);
			}

			onScoreIncreaseStep?.Invoke();
			// Listeners get the bar's current fill, not a fraction computed from the points.
			onProgressChanged?.Invoke(progress);
		}
		
		/// <summary>
		/// Acts only when the state changes, so each visibility event fires once per transition.
		/// </summary>
		private void UpdateVisibility()
		{
			bool shouldBeVisible = progressBar.GetFillValue() >= showProgressLimit;
			if(shouldBeVisible != isVisible)
			{
				content.gameObject.SetActive(shouldBeVisible);
				isVisible = shouldBeVisible;
				
				if (shouldBeVisible)
				{
					onBecomeVisible?.Invoke();
				}
				else
				{
					onBecomeInvisible?.Invoke();
				}
			}
		}

		public void PlayDissolveAnimation()
		{
			onDissolveAnimation?.Invoke();
		}
	}
}
