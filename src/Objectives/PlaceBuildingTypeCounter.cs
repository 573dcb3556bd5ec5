/*
 * Reads a card count for a configured deck through a deck parameter. The Normal option uses the
 * parameter's normal card count, and every other option uses its special card count. Creation
 * needs a running game and then defers to an active optional terra map parameter, or else to the
 * base check. Localization tags carry the deck name for Normal and the extra card name for
 * Special.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class PlaceBuildingTypeCounter : ObjectiveCounter
    {
        [SerializeField]
        DeckCounterParameter deckCounterParameter;

        [SerializeField] TerraCounterParamter optionalTerraMapParameter;

        public override bool CanCreate()
        {
            if (Game.currentGame == null)
                return false;

            if (optionalTerraMapParameter != null && optionalTerraMapParameter.Active)
                return optionalTerraMapParameter.CanCreate();
            
            return base.CanCreate();
        }

        protected override int GetCurrentValue()
        {
            // Without a game the value is 0, so the deck parameter is only asked during a game.
            if (Game.currentGame == null)
                return 0;

            if (deckCounterParameter.GetOption == DeckCounterParameter.DeckCounterType.Normal)
            {
                return deckCounterParameter.GetNormalCardCount();
            }
            else
            {
                return deckCounterParameter.GetSpecialCardCount();
            }
        }

        public override List<LocaTag> GetLocaTags()
        {
            List<LocaTag> allTags = base.GetLocaTags();

            // Only Normal and Special add a name tag; any other option adds none.
            if (deckCounterParameter.GetOption == DeckCounterParameter.DeckCounterType.Normal)
            {
                string deckLoca = Configurations._configs.decks.GetDeckByType(deckCounterParameter.GetDeckType).DeckLoca;
                allTags.Add(LocaTags.CreateLocaTagStyle(deckLoca, LocaTagType.DeckName));
            }
            else if (deckCounterParameter.GetOption == DeckCounterParameter.DeckCounterType.Special)
            {
                string extraLoca = Configurations._configs.extraCards.GetExtraByType(deckCounterParameter.GetExtraCardType).CardLoca;
                allTags.Add(LocaTags.CreateLocaTagStyle(extraLoca, LocaTagType.ExtraCardName));
            }

            return allTags;
        }
    }
}
