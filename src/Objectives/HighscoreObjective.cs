/*
 * Displays a highscore line for the current map or challenge inside an objective UI element.
 * CanCreate picks the first active parameter, checking challenge, then terra, then multiplayer
 * terra, and asks it whether the objective applies. CreateDescription branches on the game mode
 * into challenge, terra or multiplayer text. Each branch also sets GetIconType, and for a tier
 * known to the config it sets the UI element's tier sprite and color. Initialize creates the UI
 * element that the tier branch writes to.
 */
using SelviNia.Audio;
using SelviNia.Configs;
using SelviNia.Configs.Objectives;
using SelviNia.GameEvents;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Settings;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class HighscoreObjective : DisplayedObjective, ICanCreateGameEvent
    {
        [SerializeField] private ChallengeMapCounterParameter challengeMapParameter;
        [SerializeField] private TerraCounterParamter terraCounterParamter;
        [SerializeField] private MpTerraCounterParamter mpTerraCounterParamter;

        public override void Initialize()
        {
            // Sets Type and builds the UI element directly, without calling base.Initialize.
            Type = ObjectiveType.Highscore;
            CreateUiElement();
        }

        protected override void CreateUiElement()
        {
            // The element comes from CreateElementByType for the Highscore type, and GetTerraInfo
            // casts it to UiHighscoreObjective.
            uiObjective = CreateElementByType(Type);
            uiObjective.Initialize(this);
        }

        public bool CanCreate()
        {
            if (Game.currentGame == null) { return false; }

            // Only the first active parameter is consulted; later parameters are ignored even if
            // they are also active.
            if (challengeMapParameter.Active)
            {
                return challengeMapParameter.CanCreate();
            }

            if (terraCounterParamter.Active)
            {
                // Free and multiplayer terra objectives also need some highscore data or map
                // info to show.
                return terraCounterParamter.CanCreate() && CanCreateHighscore();
            }

            if (mpTerraCounterParamter.Active)
            {
                return mpTerraCounterParamter.CanCreate() && CanCreateHighscore();
            }

            return false;
        }

        private bool CanCreateHighscore()
        {
            // Every text reads the current map info, so it is required; tier or plain highscore
            // data is optional.
            if (Game.currentGame.currentMapInfo == null)
            {
                return false;
            }
            return true;
        }

        #region Create Text

        private string GetTerraInfo()
        {
            // Tier data is looked up by the loaded map's size and shape. When it exists, the plain
            // highscore data below is not consulted.
            TierHighscoreEntryData tierHighscoreEntryData = GameManager.highscores.GetTierHighscoreDataForMap(GameData.loadedData.mapData.mapSize, GameData.loadedData.mapData.mapShape);

            if (tierHighscoreEntryData != null)
            {
                // Tier is saved highscore not selected map tier. A tier known to the config is shown
                // with its own icon (CustomTier); otherwise the trophy is used.
                ObjectiveIconType objectiveIconType = ObjectiveIconType.Trophy_4;
                string mapName = LocaDB.Get(Game.currentGame.currentMapInfo.Loca, CurrentSettings.currentLanguage);
                // A highscore of 0 or less shows no number, which leaves the map name followed by
                // a trailing space.
                string highscore = tierHighscoreEntryData.highscore > 0 ? tierHighscoreEntryData.highscore.ToString() : "";

                GetIconType = objectiveIconType;

                TierType tierType = tierHighscoreEntryData != null ? tierHighscoreEntryData.tier : TierType.None;

                // When the config has no tier for this type, the Trophy_4 icon set above stays in
                // place.
                Tier tier = Configurations._configs.tiers.GetTierByType(tierType);

                if (tier != null)
                {
                    (uiObjective as UiHighscoreObjective).tierSprite = tier.Icon;
                    (uiObjective as UiHighscoreObjective).tierBackgroundColor = tier.BackgroundColor;
                    GetIconType = ObjectiveIconType.CustomTier;
                }

                return GetPreText() + mapName + " " + highscore;
            }

            // Plain highscores use a trophy from their ranking, while tier data above uses its tier
            // icon, or Trophy_4 when the tier is unknown.
            HighscoreEntryData highscoreEntryData = GameManager.highscores.GetHighscoreDataForMap(GameData.loadedData.mapData.mapSize, GameData.loadedData.mapData.mapShape);

            if (highscoreEntryData != null)
            {
                ObjectiveIconType objectiveIconType = GetObjectiveIconType(highscoreEntryData.ranking);
                string mapName = LocaDB.Get(Game.currentGame.currentMapInfo.Loca, CurrentSettings.currentLanguage);
                string highscore = highscoreEntryData.highscore > 0 ? highscoreEntryData.highscore.ToString() : "";

                GetIconType = objectiveIconType;

                return GetPreText() + mapName + " " + highscore;
            }

            // With neither tier nor plain highscore data, the text is only the prefix and the map
            // name, with no icon.
            return GetOnlyTerraName();
        }

        private string GetMultiplayerTerra()
        {
            return GetOnlyTerraName();
        }

        private string GetOnlyTerraName() {
            // Needs currentMapInfo to be set; for terra objectives, CanCreateHighscore checks this
            // before creation.
            string mapName = LocaDB.Get(Game.currentGame.currentMapInfo.Loca, CurrentSettings.currentLanguage);
            GetIconType = ObjectiveIconType.None;

            return GetPreText() + mapName;
        }

        private string GetChallengeInfo()
        {
            string title = string.Empty;
            string titleScoreText = string.Empty;

            // Periodic challenges use the weekly title for the challenge number and the score
            // saved in meta progression. The ranking derived from that score picks the icon, and
            // no description prefix is added.
            if (GameData.loadedData.IsPeriodicChallenge)
            {
                title = LocaDB.Get(GameManager.GetPeriodicChallengesData().GetWeeklyTitleText(GameData.loadedData.PeriodicChallenge.Number), CurrentSettings.currentLanguage);
                int score = MetaProgression.GetData.PeriodicChallengeData.GetScore(GameData.loadedData.PeriodicChallenge.ID);
                titleScoreText = score > 0 ? score.ToString() : string.Empty;

                GetIconType = GetObjectiveIconType(GameData.loadedData.PeriodicChallenge.GetMapRanking(score));

                return title + " " + titleScoreText;
            }
            else
            {
                ChallengeData challengeData = GameData.loadedData.challengeData;

                // challenge is dereferenced below for its Loca, so the ID in challengeData must
                // resolve to a known challenge.
                Challenge challenge = GameManager.GetChallengeById(challengeData.challengeId);

                ChallengeEntryData entry = GameManager.highscores.GetHighscoreDataChallenge(challengeData.challengeId);

                // With no stored entry the score is 0 and the ranking None, so no number and no
                // icon are shown.
                MapRanking mapRanking = MapRanking.None;
                int score = 0;

                if (entry != null)
                {
                    score = entry.highscore;
                    mapRanking = entry.ranking;
                }

                ObjectiveIconType objectiveIconType = GetObjectiveIconType(mapRanking);

                string stringBuilder = GetPreText();

                title = LocaDB.Get(challenge.Loca, CurrentSettings.currentLanguage);
                titleScoreText = score > 0 ? score.ToString() : "";

                GetIconType = objectiveIconType;

                return stringBuilder + title + " " + titleScoreText;
            }
        }

        private string GetPreText()
        {
            // When a description ID is set, its localized text and a space come before the map or
            // challenge name.
            if (!string.IsNullOrEmpty(descriptionID))
            {
                return LocaDB.Get(descriptionID, CurrentSettings.currentLanguage) + " ";
            }

            return string.Empty;
        }


        #endregion

        /// <summary>
        /// Highscore objectives have no title; all of their text comes from CreateDescription.
        /// </summary>
        public override string CreateTitle() { return string.Empty; }

        public override string CreateDescription()
        {
            // Challenge mode is checked first; only Free mode falls through to the terra info.
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                return GetChallengeInfo();
            }

            switch (GameData.loadedData.GetCurrentGameMode())
            {
                case GameMode.Free:
                    return GetTerraInfo();
            }

            // Any mode that is neither Challenge, Free nor multiplayer gives an empty
            // description.
            if (GameData.loadedData.IsCurrentGameModeMultiplayer())
            {
                return GetMultiplayerTerra();
            }

            return string.Empty;
        }

        /// <summary>
        /// Unlisted rankings map to no icon, the same as None.
        /// </summary>
        private ObjectiveIconType GetObjectiveIconType(MapRanking mapRanking)
        {
            // Bronze, Silver and Gold map in order to Trophy_1, Trophy_2 and Trophy_3.
            switch (mapRanking)
            {
                case MapRanking.None:
                    return ObjectiveIconType.None;
                case MapRanking.Bronze:
                    return ObjectiveIconType.Trophy_1;
                case MapRanking.Silver:
                    return ObjectiveIconType.Trophy_2;
                case MapRanking.Gold:
                    return ObjectiveIconType.Trophy_3;
            }
            return ObjectiveIconType.None;
        }
    }
}
