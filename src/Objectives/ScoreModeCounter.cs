/*
 * Measures score for a game mode. During a game it reads the local player's current points or,
 * with an active deck parameter, a deck or extra card statistic. With
 * checkHighscoresScoreIfGameIsNull set, it also works outside a game by summing every stored
 * highscore from GameManager.highscores, which Initialize captures and uses to seed Progress. In
 * that mode ReachedCounter recomputes Progress itself instead of using the base check, and the
 * value never drops below the existing Progress.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class ScoreModeCounter : ObjectiveCounter
    {
        [SerializeField]
        GameModeCounterParameter gameModeCounterParameter;

        [SerializeField] DeckCounterParameter optionalDeckCounterParameter;

        /// <summary>
        /// When set, creation and progress also work while no game is running.
        /// </summary>
        [SerializeField] bool checkHighscoresScoreIfGameIsNull;
        /// <summary>
        /// Captured only in Initialize, and only when no game is running and the flag is set; the
        /// outside-game branch of GetCurrentValue reads it.
        /// </summary>
        HighscoreData highscore;

        public override ObjectiveCounter Initialize()
        {
            if(Game.currentGame == null && checkHighscoresScoreIfGameIsNull)
            {
                highscore = GameManager.highscores;
                // Progress is seeded before base initialization so the stored highscores count
                // right away.
                Progress = GetCurrentValue();
            }

            return base.Initialize();
        }

        public override bool CanCreate()
        {
            // Outside a game, creation depends only on the highscore flag, not on the game mode
            // parameter.
            if (Game.currentGame == null)
                return checkHighscoresScoreIfGameIsNull;

            return gameModeCounterParameter.CanCreate();
        }

        protected override int GetCurrentValue()
        {   
            if(Game.currentGame != null)
            {
                if (optionalDeckCounterParameter.Active) // use points on specific deck
                {
                    // Every option other than Normal falls through to the extra card count.
                    if (optionalDeckCounterParameter.GetOption == DeckCounterParameter.DeckCounterType.Normal)
                    {
                        return GetNormalCardCount();
                    }
                    else
                    {
                        return GetSpecialCardCount();
                    }
                }
                else // take overall points
                {
                    return Game.currentGame.localPlayer.GetCurrentPoints();
                }
            }
            else if(checkHighscoresScoreIfGameIsNull)
            {
                // if a highscore has been achieved higher than the normal score, take the overall highscore count
                int highscoreValue = 0;
                
                // Example: highscores of 120 and 80 plus a tier highscore of 50 sum to 250; with
                // Progress at 300 the result stays 300.
                for(int i = 0; i < highscore.highscoreDatas.Count; i++)
                {
                    highscoreValue += highscore.highscoreDatas[i].highscore;
                }

                for(int i = 0; i < highscore.tierHighscoreDatas.Count; i++)
                {
                    highscoreValue += highscore.tierHighscoreDatas[i].highscore;
                }

                return Mathf.Max(highscoreValue, Progress);
            }

            return 0;
        }

        public override bool ReachedCounter()
        {
            if(Game.currentGame == null && checkHighscoresScoreIfGameIsNull)
            {
                // Recomputing here lets progress follow the highscore total without a running
                // game.
                Progress = GetCurrentValue();
                return Progress >= requiredAmount;
            }

            return base.ReachedCounter();
        }

        int GetSpecialCardCount()
        {   
            if(Game.currentGame != null)
            {
                GameStats localPlayerStats = Game.currentGame.localPlayer.GetGameStats();

                // Returns the count of the first extra entry of the configured type, or 0 if none
                // matches.
                for (int i = 0; i < localPlayerStats.builtExtras.Count; i++)
                {
                    if (localPlayerStats.builtExtras[i].extraType == optionalDeckCounterParameter.GetExtraCardType)
                    {
                        return localPlayerStats.builtExtras[i].count;
                    }
                }
            }

            return 0;
        }

        private int GetNormalCardCount()
        {   
            if(Game.currentGame != null)
            {
                GameStats localPlayerStats = Game.currentGame.localPlayer.GetGameStats();

                for (int i = 0; i < localPlayerStats.drawnDecks.Count; i++)
                {
                    if (localPlayerStats.drawnDecks[i].deckType == optionalDeckCounterParameter.GetDeckType)
                    {
                        // For the first matching deck, overall points are returned when that flag
                        // is set, else the entry's count; 0 if no deck matches.
                        if (optionalDeckCounterParameter.UseOverallPoints)
                        {
                            return localPlayerStats.drawnDecks[i].overallPoints;
                        }
                        else
                        {
                            return localPlayerStats.drawnDecks[i].count;
                        }
                    }
                }
            }

            return 0;
                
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
