/*
 * Base for UI panels that own a single content RectTransform. Start records whether the content is
 * shown, applies start-time deactivations, rebuilds the layout and reads the longest DOTween delay
 * plus duration. ActivateContent raises the immediate events; when deactivating with a
 * DoTweenHooks component on the content, it defers SetContentActive until the hook's animation
 * callback fires. SetContentActive toggles the content, updates isActive, rebuilds the layout and
 * raises the activated or deactivated events. Turning interactability off starts a coroutine that
 * restores it after the longest animation time.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using SelviNia.Animations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SelviNia.Utilities;

namespace SelviNia.UI
{
	public class Panel : MonoBehaviour
	{
        #region VARIABLES
        [SerializeField, Tooltip("Add additional components (other than 'Content'!) that should be diabled at start")]
        private List<GameObject> deactivatedAtStart = new List<GameObject>();


        [Header("Layout")]
        [SerializeField, Tooltip("Will be rebuild in this exact order!")]
        protected List<RectTransform> forcedRebuildTransforms = new List<RectTransform>();


        public virtual bool isActive { get; protected set; }
		[SerializeField, Tooltip("Check this if the main content of this panel (referenced as 'Content' below) should be deactivated on start")]
		private bool deactivateContentAtStart = false;


		[Header("Events")]
		[SerializeField]
		private UnityEvent onStartEvent;
		[SerializeField, Tooltip("Immediate")]
		private UnityEvent onActivateContentEvent;
		[SerializeField]
		private UnityEvent onContentActivatedEvent;
		[SerializeField, Tooltip("Immediate")]
		private UnityEvent onDeactivateContentEvent;
		[SerializeField]
		private UnityEvent onContentDeactivatedEvent;


		public List<DOTweenAnimation> dOTweenAnimations = new List<DOTweenAnimation>();
		public bool isAnimatingDeactivation { get; private set; } = false;


		public Action onActivated;
		public Action onDeactivated;

		[SerializeField]
		protected RectTransform content;

		/// <summary>
		/// DOTween Animation Variables
		/// </summary>
		private float doTweenMaxAnimationTime = 0;
		/// <summary>
		/// Largest delay plus duration across dOTweenAnimations. For example, a 0.2 delay with a
		/// 0.5 duration and a 0.6 duration with no delay give 0.7. It stays 0 when the list is
		/// empty or holds only nulls.
		/// </summary>
		public float DoTweenMaxAnimationTime { get { return doTweenMaxAnimationTime; } }

		[SerializeField]
		protected bool rebuildDelayed = false;

		private bool isPanelInteractable = true;

		protected Action onDoTweenComplete;

		private DoTweenHooks hooks;
		
		// For handling fast animation play state changes
		private bool isAnimating = false;
		#endregion


		#region INITIALIZATION
		public virtual void Start()
		{
			// Set current state
			isActive = content.gameObject.activeInHierarchy;

			// Get reference
			if (hooks == null)
				hooks = content.GetComponent<DoTweenHooks>();

			// Disable content on start
			if (deactivateContentAtStart)
				SetContentActive(false);

			// Disable other stuff at start
			foreach (GameObject gameObject in deactivatedAtStart)
				gameObject.SetActive(false);

			// deactivateContentAtStart has already set isActive to false above, so a panel hidden
			// at start skips this rebuild.
			if (isActive)
			{
				RebuildLayout();

				if (rebuildDelayed)
					RebuildLayoutAtEndOfFrame();
			}

			// Invoke events
			onStartEvent?.Invoke();

			// Prepare parent for do-tween animations
			InitializeDoTween();
		}

		protected virtual void OnDestroy()
		{
			onDoTweenComplete = null;
		}

		/// <summary>
		/// Gets the maximum DoTween animation time and makes the panel interactable.
		/// </summary>
		private void InitializeDoTween()
		{
			if (dOTweenAnimations != null && dOTweenAnimations.Count > 0)
			{
				// Get max animation time out of do-tween animations
				foreach (var dotAnim in dOTweenAnimations)
				{
					if (dotAnim != null && doTweenMaxAnimationTime < dotAnim.delay + dotAnim.duration)
						doTweenMaxAnimationTime = (dotAnim.delay + dotAnim.duration);
				}
			}
			// Since isPanelInteractable starts as true, this call returns at once unless
			// interactability was switched off before Start.
			SetPanelInteractable(true, true);
		}

		public bool IsPanelInteractable()
		{
			return isPanelInteractable;
		}

		public void SetInteractable(bool newState)
		{
			SetPanelInteractable(newState, true);
		}

		/// <summary>
		/// Switching off with auto starts WaitForAnimation, which switches back on after the
		/// longest animation time. isAnimating prevents a repeated switch-off during that wait from
		/// starting a second coroutine. Switching on only sets the flag and does not stop a running
		/// wait.
		/// </summary>
		protected virtual void SetPanelInteractable(bool state, bool auto = true)
		{
			// Stop
			if (isPanelInteractable == state)
				return;

			// Change panel interactable state
			isPanelInteractable = state;

			// Auto call after duration
			if (auto && !state && !isAnimating)
				StartCoroutine(WaitForAnimation());
		}

		private IEnumerator WaitForAnimation()
		{
			isAnimating = true;
			yield return new WaitForSeconds(doTweenMaxAnimationTime);
			// onDoTweenComplete runs before interactability is restored, so its handlers still see
			// the panel as not interactable.
			onDoTweenComplete?.Invoke();
			isPanelInteractable = true;
			isAnimating = false;
		}
		#endregion


		#region CONTENT ACTIVATION
		/// <summary>
		/// Activates the main content GameObject of this panel by using the SetContentActive() method.
		/// </summary>
		/// <param name="activate"></param>
		/// <param name="callback"></param>
		/// <param name="tryUseHook"></param>
		public virtual void ActivateContent(bool activate = true, Action callback = null, bool tryUseHook = true)
		{
			if (content == null)
				return;

			if (activate)
				onActivateContentEvent?.Invoke();
			else
				onDeactivateContentEvent?.Invoke();

			// If isAnimatingDeactivation is still set after this call, neither branch below runs,
			// and this request's state change and callback are left to the pending hook.
			if (isAnimatingDeactivation)
				hooks.FinishCallbackImmediately();

			// The animated path is taken only for a real deactivation of currently active content
			// with a hook present; activations and redundant deactivations switch immediately. The
			// flag is set before the hook starts so that overlapping calls see it.
			if (tryUseHook && hooks != null && !activate && isActive != activate && !isAnimatingDeactivation)
			{
				isAnimatingDeactivation = true;

				hooks.DeactivateAfterAnimation(() =>
				{
					SetContentActive(activate);
					isAnimatingDeactivation = false;
					callback?.Invoke();
				});
			}
			else if (!isAnimatingDeactivation)
			{
				SetContentActive(activate);
				callback?.Invoke();
			}
		}

		public void SetContentActive(bool active)
		{
			if (content != null)
			{
				content.gameObject.SetActive(active);

				isActive = active;

				// Activation rebuilds the layout now or at end of frame depending on
				// rebuildDelayed, then raises the inspector event before the onActivated action.
				if (isActive)
				{
					if (rebuildDelayed)
						RebuildLayoutAtEndOfFrame();
					else
						RebuildLayout();

					onContentActivatedEvent?.Invoke();
					onActivated?.Invoke();
				}
				else
				{
					onContentDeactivatedEvent?.Invoke();
					onDeactivated?.Invoke();
				}
			}
		}
		#endregion


		#region LAYOUT
		protected void RebuildLayoutAtEndOfFrame(Action callback = null)
		{
			// Unity cannot start a coroutine on an inactive GameObject, so in that case nothing is
			// scheduled and the callback is never invoked.
			if (gameObject.activeInHierarchy)
				StartCoroutine(RebuildLayoutAtEndOfFrameCoroutine(callback));
		}

		protected IEnumerator RebuildLayoutAtEndOfFrameCoroutine(Action callback = null)
		{
			yield return new WaitForEndOfFrame();
			RebuildLayout();
			callback?.Invoke();
		}

		protected void RebuildLayout()
		{
			Helper.ForceRebuildLayouts(forcedRebuildTransforms);
		}
		#endregion

		public void DeleteCallbacks()
		{
			// Clears only the action delegates; the inspector UnityEvents stay wired.
			onActivated = null;
			onDeactivated = null;
		}
	}
}
