/*
 * Measures score on a terra map, and can only be created while a game runs and the terra parameter
 * accepts. With an active deck parameter, the value is that parameter's normal or special card
 * count, chosen by its option. Otherwise the value is the local player's current points.
 * GetLocaTags adds the deck or extra card name only when the deck parameter is active.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class ScoreTerraCounter : ObjectiveCounter
    {
        [SerializeField]
        TerraCounterParamter terraMapParameter;

        [SerializeField] DeckCounterParameter optionalDeckCounterParameter;

        public override bool CanCreate()
        {
            if (Game.currentGame == null)
                return false;

            return terraMapParameter.CanCreate();
        }

        protected override int GetCurrentValue()
        {
            // Returns 0 with no game, so the deck parameter and the local player are read only
            // during a game.
            if (Game.currentGame == null)
                return 0;

            if (optionalDeckCounterParameter.Active)
            {
                // Every option other than Normal falls through to the special card count, while
                // GetLocaTags tags only Normal and Special.
                if (optionalDeckCounterParameter.GetOption == DeckCounterParameter.DeckCounterType.Normal)
                {
                    return optionalDeckCounterParameter.GetNormalCardCount();
                }
                else
                {
                    return optionalDeckCounterParameter.GetSpecialCardCount();
                }
            }
            else
            {
                return Game.currentGame.localPlayer.GetCurrentPoints();
            }
        }

        public override List<LocaTag> GetLocaTags()
        {
            List<LocaTag> allTags = base.GetLocaTags();

            if (optionalDeckCounterParameter.Active)
            {
                if (optionalDeckCounterParameter.GetOption == DeckCounterParameter.DeckCounterType.Normal)
                {
                    string deckLoca = Configurations._configs.decks.GetDeckByType(optionalDeckCounterParameter.GetDeckType).DeckLoca;
                    allTags.Add(LocaTags.CreateLocaTagStyle(deckLoca, LocaTagType.DeckName));
                }
                else if (optionalDeckCounterParameter.GetOption == DeckCounterParameter.DeckCounterType.Special)
                {
                    string extraLoca = Configurations._configs.extraCards.GetExtraByType(optionalDeckCounterParameter.GetExtraCardType).CardLoca;
                    allTags.Add(LocaTags.CreateLocaTagStyle(extraLoca, LocaTagType.ExtraCardName));
                }
            }

            return allTags;
        }
    }
}
