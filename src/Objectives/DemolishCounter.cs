/*
 * Counts demolitions the player performs with extra cards, filtered by the kinds of target the
 * configured DemolishType covers. Initialize seeds LastValue from the stored Progress and
 * subscribes to the game's player-action update and undo events. Each matching UsedExtra action
 * adds one to both fields, each undone one subtracts one, and GetCurrentValue returns LastValue.
 * OnDestroy unsubscribes the same handlers.
 */
using SelviNia.Configs;
using SelviNia.Gameplay;

namespace SelviNia.Objectives
{
    public class DemolishCounter : ObjectiveCounter
    {
        /// <summary>
        /// Groups of card kinds. Buildings matches Housing and Mining, Features matches Forest, and
        /// Blocker matches Remove. The combined members match the union of their parts, and All
        /// matches all four.
        /// </summary>
        private enum DemolishType
        {
            Buildings, Features, Blocker, BuildingsAndFeatures, FeaturesAndBlocker, All
        }

        #region VARIABLES
        [UnityEngine.SerializeField] private TerraCounterParamter optionalTerraCounterParameter;
        [UnityEngine.SerializeField] private DemolishType demolishType;
        #endregion
        #region CALCULATION
        public override bool CanCreate()
        {
            if(Game.currentGame == null)
            {
                return false;
            }

            // An active terra parameter decides alone; otherwise base.CanCreate decides.
            if (optionalTerraCounterParameter.Active)
            {
                return optionalTerraCounterParameter.CanCreate();
            }

            return base.CanCreate();
        }

        public override ObjectiveCounter Initialize()
        {
            LastValue = Progress;

            if (Game.currentGame != null)
            {
                Game.currentGame.onUpdatePlayerAction += OnUpdatePlayerAction;
                Game.currentGame.onUndoPlayerAction += OnUndoPlayerAction;
            }

            return this;
        }

        private void OnDestroy()
        {
            if (Game.currentGame != null)
            {
                Game.currentGame.onUpdatePlayerAction -= OnUpdatePlayerAction;
                Game.currentGame.onUndoPlayerAction -= OnUndoPlayerAction;
            }
        }

        protected override int GetCurrentValue()
        {
            return LastValue;
        }

        private void OnUndoPlayerAction(PlayerAction action)
        {
            CheckAndUpdateProgress(action, -1);
        }

        private void OnUpdatePlayerAction(PlayerAction action)
        {
            CheckAndUpdateProgress(action, 1);
        }

        /// <summary>
        /// Null actions and actions other than UsedExtra are ignored. The action's enumIndex is
        /// read as an ExtraCardType, and amount is applied if that type falls in the group chosen
        /// by demolishType. Example: with demolishType FeaturesAndBlocker, a Forest card adds 1 on
        /// use and removes 1 on undo, while a Housing card leaves the count unchanged.
        /// </summary>
        private void CheckAndUpdateProgress(PlayerAction playerAction, int amount)
        {
            if (playerAction == null || playerAction.actionType != PlayerAction.PlayerActionType.UsedExtra)
            {
                return;
            }

            ExtraCardType cardType = GetExtraCardType(playerAction.enumIndex);

            switch(demolishType)
            {
                case DemolishType.Buildings:
                    if (cardType == ExtraCardType.Housing || cardType == ExtraCardType.Mining)
                    {
                        UpdateProgress(amount);
                    }
                    break;
                case DemolishType.Features:
                    if (cardType == ExtraCardType.Forest)
                    {
                        UpdateProgress(amount);
                    }
                    break;
                case DemolishType.Blocker:
                    if (cardType == ExtraCardType.Remove)
                    {
                        UpdateProgress(amount);
                    }
                    break;
                case DemolishType.BuildingsAndFeatures:
                    if (cardType == ExtraCardType.Housing || cardType == ExtraCardType.Mining || cardType == ExtraCardType.Forest)
                    {
                        UpdateProgress(amount);
                    }
                    break;
                case DemolishType.FeaturesAndBlocker:
                    if (cardType == ExtraCardType.Remove || cardType == ExtraCardType.Forest)
                    {
                        UpdateProgress(amount);
                    }
                    break;
                case DemolishType.All:
                    if (cardType == ExtraCardType.Remove || cardType == ExtraCardType.Forest || cardType == ExtraCardType.Mining || cardType == ExtraCardType.Housing)
                    {
                        UpdateProgress(amount);
                    }
                    break;
            }
        }

        /// <summary>
        /// Plain cast. An index outside ExtraCardType's members yields a value that matches none of
        /// the cases above.
        /// </summary>
        private ExtraCardType GetExtraCardType(int enumIndex)
        {
            return (ExtraCardType)enumIndex;
        }

        /// <summary>
        /// Keeps LastValue and Progress moving together, so GetCurrentValue agrees with Progress.
        /// </summary>
        private void UpdateProgress(int amount)
        {
            LastValue += amount;
            Progress += amount;
        }
        #endregion
    }
}
