/*
 * Measures progress on a challenge map, and can only be created while a game is running and the
 * map parameter accepts. GetCurrentValue picks one source: an active deck parameter's card count
 * first, otherwise an active building parameter's statistics, otherwise the local player's current
 * points. The building helpers read built-building stats with the same flag rules as
 * PlaceBuildingCounter. OnValidate keeps the challenge map parameter active and the two optional
 * parameters mutually exclusive. GetLocaTags names whichever deck, extra card or building the
 * active parameter points at.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class ScoreChallengeMapCounter : ObjectiveCounter
    {
        [SerializeField]
        ChallengeMapCounterParameter challengeMapParameter;

        [SerializeField]
        DeckCounterParameter optionalDeckCounterParameter;
        [SerializeField]
        BuildingCounterParameter optionalBuildingCounterParameter;

        public override bool CanCreate()
        {
            if (Game.currentGame == null)
                return false;

            return challengeMapParameter.CanCreate();
        }

        protected override int GetCurrentValue()
        {   
            // The deck parameter is checked before the building one, so if both were active the
            // building settings would be ignored.
            if(optionalDeckCounterParameter.Active) // check for decks first
            {
                // Every option other than Normal falls through to the special card count.
                if (optionalDeckCounterParameter.GetOption == DeckCounterParameter.DeckCounterType.Normal)
                {
                    return optionalDeckCounterParameter.GetNormalCardCount();
                }
                else
                {
                    return optionalDeckCounterParameter.GetSpecialCardCount();
                }
            }
            else if(optionalBuildingCounterParameter.Active)
            {
                return GetBuildingCount();
            }
            else // its the overall decks
            {
                return Game.currentGame.localPlayer.GetCurrentPoints();
            }
        }

        int GetBuildingCount()
        {
            // Any aggregates over all building types; every other option looks up the configured
            // type alone.
            if (optionalBuildingCounterParameter.GetOption == Option.Any)
            {
                return GetAllBuildingPoints();
            }
            else
            {
                return GetSpecificBuildingPoints();
            }
        }

        int GetSpecificBuildingPoints()
        {
            GameStats localPlayerStats = Game.currentGame.localPlayer.GetGameStats();

            if (localPlayerStats.builtBuildings.Count == 0)
            {
                return 0;
            }

            // Uses the first entry matching the type: overall points if that flag is set, else
            // highest points if set, else the placed count. Returns 0 when no entry matches.
            for (int i = 0; i < localPlayerStats.builtBuildings.Count; i++)
            {
                if (localPlayerStats.builtBuildings[i].buildingType == optionalBuildingCounterParameter.GetBuildingType)
                {
                    if (optionalBuildingCounterParameter.UseOverallPoints)
                    {
                        return localPlayerStats.builtBuildings[i].overallPoints;
                    }
                    else if (optionalBuildingCounterParameter.UseHighestPoints)
                    {
                        return localPlayerStats.builtBuildings[i].highestPoints;
                    }
                    else
                    {
                        return localPlayerStats.builtBuildings[i].count;
                    }
                }
            }

            return 0;
        }

        int GetAllBuildingPoints()
        {
            GameStats localPlayerStats = Game.currentGame.localPlayer.GetGameStats();

            // An empty list gives 0 without reading any flag.
            if (localPlayerStats.builtBuildings.Count == 0)
            {
                return 0;
            }

            int newProgress = 0;

            // Count-as-points sums the counts; for example, counts 1, 3 and 4 give 8. The
            // overall-points branch sums in the same way.
            if (optionalBuildingCounterParameter.UseCountAsPoints)
            {
                for (int i = 0; i < localPlayerStats.builtBuildings.Count; i++)
                {
                    newProgress += localPlayerStats.builtBuildings[i].count;
                }

                return newProgress;
            }
            else if (optionalBuildingCounterParameter.UseOverallPoints)
            {
                for (int i = 0; i < localPlayerStats.builtBuildings.Count; i++)
                {
                    newProgress += localPlayerStats.builtBuildings[i].overallPoints;
                }

                return newProgress;
            }
            else
            {
                newProgress = 0;
                // Otherwise the result is the single largest highestPoints value, starting from 0.
                for (int i = 0; i < localPlayerStats.builtBuildings.Count; i++)
                {
                    if (localPlayerStats.builtBuildings[i].highestPoints > newProgress)
                    {
                        newProgress = localPlayerStats.builtBuildings[i].highestPoints;
                    }
                }

                return newProgress;
            }
        }

        private void OnValidate()
        {
            // Editor validation: the challenge map parameter is forced active, since CanCreate
            // depends on it alone.
            if (challengeMapParameter != null && !challengeMapParameter.Active)
            {
                challengeMapParameter.Active = true;
            }

            // If both optional parameters are active, the deck parameter keeps priority and the
            // building one is switched off, which matches the order in GetCurrentValue.
            if(optionalDeckCounterParameter != null && optionalDeckCounterParameter.Active)
            {
                optionalBuildingCounterParameter.Active = false;
            }
            else if(optionalBuildingCounterParameter != null && optionalBuildingCounterParameter.Active)
            {
                optionalDeckCounterParameter.Active = false;
            }
        }

        public override List<LocaTag> GetLocaTags()
        {
            List<LocaTag> allTags = base.GetLocaTags();

            // Tags follow the same priority as GetCurrentValue, so the text names the source
            // actually being counted; the Any building option and the plain points case add no
            // tag.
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
            else if (optionalBuildingCounterParameter.Active)
            {
                if (optionalBuildingCounterParameter.GetOption == Option.Specific)
                {
                    string buildingLoca = Configurations._configs.buildings.GetBuildingByType(optionalBuildingCounterParameter.GetBuildingType).BuildingLoca;
                    allTags.Add(LocaTags.CreateLocaTagStyle(buildingLoca, LocaTagType.BuildingName));
                }
            }

            return allTags;
        }
    }
}
