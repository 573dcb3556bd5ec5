/*
 * UI panel that creates objective, requirement and highscore entries from prefabs and returns each
 * entry's IUiObjective component. The panel starts hidden. Creating an entry shows it without the
 * animation hook and rebuilds its layout straight away. Callers that change entries later use
 * UpdateLayout, which merges repeated requests into one rebuild at the end of the frame.
 */
using MyBox;
using SelviNia.UI;
using UnityEngine;

namespace SelviNia.Objectives
{
	public class ObjectivePanel : Panel
	{
		[SerializeField] GameObject mapRequirementPrefab;
		[SerializeField] GameObject mapObjectivePrefab;
		[SerializeField] GameObject highscoreObjectivePrefab;
		[SerializeField] Transform mapRequirementContainer;
		[SerializeField] Transform mapObjectiveContainer;

		/// <summary>
		/// True while an end-of-frame rebuild is pending. The completion callback clears it.
		/// </summary>
		bool rebuildingLayout;

		/// <summary>
		/// Starts hidden, without the hide animation, until an entry is created.
		/// </summary>
		void Awake()
		{
			ActivateContent(false, tryUseHook: false);
		}

		public void UpdateLayout()
		{
			// A second call in the same frame is ignored, because the pending rebuild will cover
			// it.
			if(rebuildingLayout == false)
			{
				rebuildingLayout = true;
				RebuildLayoutAtEndOfFrame(() => rebuildingLayout = false);
			}
		}

		public IUiObjective CreateObjective()
		{
			var go = Instantiate(mapObjectivePrefab, mapObjectiveContainer);

			SetState(true);
			RebuildLayout();
			return go.GetComponent<IUiObjective>();
		}

		public IUiObjective CreateRequirement()
		{
			var go = Instantiate(mapRequirementPrefab, mapRequirementContainer);

			SetState(true);
			RebuildLayout();
			return go.GetComponent<IUiObjective>();
		}

		public IUiObjective CreateHighscore()
		{
			// Highscore entries share the requirement container rather than having their own.
			var go = Instantiate(highscoreObjectivePrefab, mapRequirementContainer);

			SetState(true);
			RebuildLayout();
			return go.GetComponent<IUiObjective>();
		}

		/// <summary>
		/// Reads the flag from the prefab, not from a created instance. Callers can ask before any
		/// entry exists.
		/// </summary>
		public bool IsMapRequirementDestroyOnCompletion()
		{
			return mapRequirementPrefab.GetComponent<IUiObjective>().DestroyOnCompletionOrFailed;
		}

		public bool IsMapObjectiveDestroyOnCompletion()
		{
			return mapObjectivePrefab.GetComponent<IUiObjective>().DestroyOnCompletionOrFailed;
		}

		void SetState(bool state)
		{
			// Only ever shows the panel. Calling it with false on an active panel does nothing.
			if(isActive == false)
				ActivateContent(state, tryUseHook: false);
		}
	}
}
