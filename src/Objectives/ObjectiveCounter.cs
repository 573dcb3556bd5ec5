/*
 * Base for counters that track progress toward requiredAmount by taking differences of a value
 * that subclasses report through GetCurrentValue. Initialize records the starting value, and each
 * ReachedCounter call adds the change since the previous call to Progress and reports whether the
 * target is met. Setting Progress to a new value raises onProgressChanged. CanCreate blocks
 * creation in sandbox or multiplayer games when the matching flag is set, and GetLocaTags exposes
 * the required amount for text.
 */
using MyBox;
using System;
using System.Collections.Generic;
using SelviNia.GameEvents;
using SelviNia.Gameplay;
using SelviNia.Loca;
using UnityEngine;
using static SelviNia.LocaTags;

namespace SelviNia.Objectives
{
    public abstract class ObjectiveCounter : MonoBehaviour, ICanCreateGameEvent, IDynamicLocaTags
    {
        #region Members

        [SerializeField] protected int requiredAmount = 1;
        [SerializeField] protected bool dontUseInSandbox = true;
        [SerializeField] protected bool dontUseInMultiplayer = true;

        public Action onProgressChanged;

        /// <summary>
        /// Can be set from saved data, so it need not match the current value.
        /// </summary>
        int progress;

        public int RequiredAmount
        {
            get => requiredAmount;
            set => requiredAmount = value;
        }
        public int Progress
        {
            get => progress;
            set
            {
                if (value == progress)
                {
                    return;
                }

                progress = value;
                onProgressChanged?.Invoke();
            }
        }

        /// <summary>
        /// The last value read from GetCurrentValue; only differences from it are added to
        /// Progress.
        /// </summary>
        protected int LastValue { get; set; }

        public string GetProgressDisplayString => Progress.ToString() + "/" + requiredAmount.ToString();
        public string GetMetaDisplayString
        {
            get
            {
                // Meta objectives show saved progress from MetaProgression by their GameEvent ID,
                // so a GameEvent must sit on this object.
                if (GetComponent<MetaObjective>())
                {
                    return MetaProgression.GetObjectiveData(GetComponent<GameEvent>().ID).progress.ToString() + "/" + requiredAmount.ToString();
                }
                else
                {
                    return GetProgressDisplayString;
                }

            }
        }


        bool onlyAdditive;
        public bool OnlyAdditive { get => onlyAdditive; set => onlyAdditive = value; }

        #endregion

        public virtual ObjectiveCounter Initialize()
        {
            LastValue = GetCurrentValue();
            return this;
        }

        protected virtual int GetCurrentValue()
        {
            return 0;
        }

        /// <summary>
        /// Adds new value to progress and returns whether the required amount has been reached.
        /// </summary>
        public virtual bool ReachedCounter()
        {
            // Example: with LastValue 2, a current value of 5 and Progress 2, Progress becomes 5.
            // If the value then drops to 3, Progress becomes 3, unless OnlyAdditive is set, in
            // which case it stays 5. A negative value leaves Progress and LastValue unchanged and
            // reports false.
            int currentValue = GetCurrentValue();
            if (currentValue < 0)
            {
                return false;
            }

            if (!OnlyAdditive)
            {
                if (currentValue != LastValue)
                {
                    Progress += currentValue - LastValue;
                }
            }
            else
            {
                if (currentValue > LastValue)
                {
                    Progress += currentValue - LastValue;
                }
            }

            // Updated even when a drop is ignored, so in OnlyAdditive mode a later rise counts
            // only from the lower value; a rise from 3 to 4 adds 1.
            LastValue = currentValue;
            return Progress >= requiredAmount;
        }

        public virtual bool CanCreate()
        {
            GameData gameData = GameData.loadedData;
            if (gameData != null)
            {

                // Sandbox is checked first, so the multiplayer flag is never consulted for a
                // sandbox game.
                if (gameData.GetCurrentGameMode() == GameMode.Sandbox)
                {
                    if (dontUseInSandbox)
                    {
                        return false;
                    }
                }
                else if (gameData.IsCurrentGameModeMultiplayer())
                {
                    if (dontUseInMultiplayer)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// This checks whether the result expects something other than completion.
        /// </summary>
        public virtual bool ReachedValidation()
        {
            // The base never expects anything besides completion.
            return false;
        }

        public virtual List<LocaTag> GetLocaTags()
        {
            List<LocaTag> locaTags = new List<LocaTag>();
            // This is the only tag the base supplies; the Auto replacement in DisplayedObjective
            // reads these tags.
            locaTags.Add(CreateLocaTagStyle(requiredAmount.ToString(), Configs.LocaTagType.DynamicValue));

            return locaTags;
        }

    }
}
