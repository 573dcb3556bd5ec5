/*
 * Counts how many decks from a configured list the local player has unlocked in the current game,
 * and requires the whole list. Creation needs a running game and the terra parameter's approval.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class UnlockDeckCounter : ObjectiveCounter
    {
        [UnityEngine.SerializeField]
        List<DeckType> toUnlockDecks = new List<DeckType>();

        [SerializeField] TerraCounterParamter terraCounterParamter;

        public override ObjectiveCounter Initialize()
        {
            // The target equals the list length, so every listed deck must be unlocked; an empty
            // list gives a target of 0.
            requiredAmount = toUnlockDecks.Count;

            return base.Initialize();
        }

        public override bool CanCreate()
        {
            if (Game.currentGame == null)
                return false;

            return terraCounterParamter.CanCreate();
        }

        protected override int GetCurrentValue()
        {
            if (Game.currentGame == null)
                return 0;

            List<DeckType> unlockedDecks = Game.currentGame.localPlayer.GetUnlockedDecks();

            int unlockedDeckCount = 0;

            for (int i = 0; i < unlockedDecks.Count; i++)
            {
                for (int j = 0; j < toUnlockDecks.Count; j++)
                {
                    // Example: listed decks A, B and C with unlocked decks A, C and D give 2. The
                    // break keeps a duplicate in the list from counting one unlocked deck twice.
                    if (unlockedDecks[i] == toUnlockDecks[j])
                    {
                        unlockedDeckCount++;
                        break;
                    }
                }
            }

            return unlockedDeckCount;
        }
    }
}
