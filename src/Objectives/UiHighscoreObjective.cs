/*
 * UI entry for a highscore objective. It shows either a custom tier icon with a background colour,
 * or switches on the GameObjects linked to the objective's rating icon type. Initialize subscribes
 * SetText to language changes, so the text is redrawn when the language changes.
 */
using System.Collections.Generic;
using UnityEngine;
using MyBox;
using TMPro;
using SelviNia.Configs.Objectives;
using static SelviNia.UIUtilities;
using SelviNia.Settings;
using System;

namespace SelviNia.Objectives
{
	public class UiHighscoreObjective : UiObjective
	{
		[SerializeField] List<DisplayedRating> ratings = new List<DisplayedRating>();
		public Sprite tierSprite;
		public Color tierBackgroundColor;

		public override void Initialize(DisplayedObjective objective)
		{
			this.Objective = objective;
			// The handler is added here and not removed anywhere in this class.
			CurrentSettings.languageChangeEvent += SetText;

			SetText();
			SetIcon(Objective.GetIconType);
		}

		public override void SetIcon(ObjectiveIconType objectiveIconType, bool completed = false)
		{
			// CustomTier returns early, so no rating objects are enabled and the custom icon is
			// kept.
			if(objectiveIconType == ObjectiveIconType.CustomTier)
			{
				SetCustomIcon(tierSprite);
				SetCustomBackgroundColor(tierBackgroundColor);
				return;
			}

			for(int i = 0; i < ratings.Count; i++)
			{
				// Only the first matching rating is activated; later entries with the same type
				// are skipped. Objects enabled earlier are not switched off.
				if(ratings[i].ActivateRating(objectiveIconType) == true)
				{
					RebuildLayout();
					break;
				}
			}

			// Clears any custom icon so the rating objects are shown instead.
			SetCustomIcon(null);
		}

		[Serializable]
		class DisplayedRating
		{
			[SerializeField] ObjectiveIconType rating;
			[SerializeField] List<GameObject> activeRatings = new List<GameObject>();

			/// <summary>
			/// Returns true only on a match, and enables every listed object when it does.
			/// </summary>
			public bool ActivateRating(ObjectiveIconType rating)
			{
				if(this.rating == rating)
				{
					for(int i = 0; i < activeRatings.Count; i++)
					{
						activeRatings[i].SetActive(true);
					}

					return true;
				}

				return false;
			}
		}

	}
}
