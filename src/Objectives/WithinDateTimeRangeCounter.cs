/*
 * Completes an objective when the current time lies inside a configured start and end, both parsed
 * from strings with a shared format. Initialize parses the bounds and updates the hidden state of
 * a DisplayedObjective on the same GameObject, so the objective shows only within the range.
 * Inside the range, ReachedCounter sets Progress to one and reports success. With completeInGame
 * set, it only completes while a game is running.
 */
using System;
using System.Globalization;
using SelviNia.Gameplay;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class WithinDateTimeRangeCounter : ObjectiveCounter
    {
        [SerializeField]
        public bool includeTime = true;
        [SerializeField]
        private string startDate = "2023-10-27 00-00-00";
        [SerializeField]
        private string endDate = "2023-10-31 23-59-59";
        /// <summary>
        /// The strings are parsed with the invariant culture, so both date strings must match this
        /// pattern exactly.
        /// </summary>
        [SerializeField]
        private string format = "yyyy-MM-dd HH-mm-ss";
        [SerializeField] bool completeInGame = true;

        [SerializeField] TerraCounterParamter optionalTerraCounterParameter;
        [SerializeField] ChallengeMapCounterParameter optionalChallengeMapParameter;

        /// <summary>
        /// Set when the instance is created and never refreshed, so every range check compares
        /// against that moment.
        /// </summary>
        DateTime currentDateTime = DateTime.Now;

        DateTime startDateTime;
        DateTime endDateTime;

        public override bool CanCreate()
        {
            if (Game.currentGame == null)
                return false;

            if (optionalTerraCounterParameter != null && optionalTerraCounterParameter.Active)
                return optionalTerraCounterParameter.CanCreate();

            if (optionalChallengeMapParameter != null && optionalChallengeMapParameter.Active)
                return optionalChallengeMapParameter.CanCreate();

            return base.CanCreate();
        }

        public override ObjectiveCounter Initialize()
        {
            // ParseExact throws a FormatException if a string does not match the format.
            startDateTime = DateTime.ParseExact(startDate, format, CultureInfo.InvariantCulture);
            endDateTime = DateTime.ParseExact(endDate, format, CultureInfo.InvariantCulture);

            InitializeHiddenState();

            return base.Initialize();
        }

        // since the objective itself is not being initialied, we can check the hidden state here for the display on the first init of the meta screen
        private void InitializeHiddenState()
        {
            if(TryGetComponent<DisplayedObjective>(out DisplayedObjective displayedObjective))
            {
                displayedObjective.IsHidden = !WithinDateRange();
            }
        }

        public override bool ReachedCounter()
        {
            // With completeInGame set, nothing completes outside a game, even inside the range.
            if(completeInGame && Game.currentGame == null)
            {
                return false;
            }

            if(WithinDateRange())
            {
                Progress = 1;
                return true;
            }

            return false;
        }

        public bool WithinDateRange()
        {            
            // Both bounds are inclusive.
            if (currentDateTime.CompareTo(startDateTime) >= 0 && currentDateTime.CompareTo(endDateTime) <= 0)
            {
                return true;
            }

            return false;
        }
    }
}
