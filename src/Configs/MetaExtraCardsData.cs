/*
 * Reports which extra cards and card slots meta progression has unlocked, reading the extra-card
 * configuration each time it is asked. A slot or card counts as unlocked when its UnlockID is null
 * or empty, or when the objective with that ID is completed. Cards taking the objective path must
 * also have IsUnlockable set.
 */
using System;
using SelviNia.Gameplay;

namespace SelviNia.Configs
{
    [Serializable]
    public class MetaExtraCardsData
    {
        public int GetUnlockedExtraCardSlots()
        {
            System.Collections.Generic.List<ExtraCardSlot> slots = Configurations._configs.extraCards.GetExtraCardSlots();
            
            int amount = 0;
            
            for (int i = 0; i < slots.Count; i++)
            {
                if(string.IsNullOrEmpty(slots[i].UnlockID) || MetaProgression.IsObjectiveCompleted(slots[i].UnlockID))
                {
                    // Slot amounts add up, so a slot with Amount 2 and no UnlockID plus a slot
                    // with Amount 3 whose objective is completed give 5.
                    amount += slots[i].Amount;
                }
            }

            return amount;
        }

        public System.Collections.Generic.List<ExtraCard> GetUnlockedExtraCards()
        {
            System.Collections.Generic.List<ExtraCard> cards = Configurations._configs.extraCards.GetAllExtras();
            System.Collections.Generic.List<ExtraCard> unlockedCards = new System.Collections.Generic.List<ExtraCard>();

            for (int i = 0; i < cards.Count; i++)
            {
                // A card with an UnlockID but IsUnlockable false is never added, even if its
                // objective is completed.
                if (string.IsNullOrEmpty(cards[i].UnlockID) || (cards[i].IsUnlockable && MetaProgression.IsObjectiveCompleted(cards[i].UnlockID)))
                {
                    unlockedCards.Add(cards[i]);
                }
            }

            return unlockedCards;
        }
        
        public bool IsExtraCardUnlocked(ExtraCardType type)
        {
            ExtraCard card = Configurations._configs.extraCards.GetExtraByType(type);

            // Uses the same rule as GetUnlockedExtraCards, applied to the single card configured
            // for this type.
            return string.IsNullOrEmpty(card.UnlockID) || (card.IsUnlockable && MetaProgression.IsObjectiveCompleted(card.UnlockID));
        }
    }
}
