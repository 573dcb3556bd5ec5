/*
 * Runs the single-player new-game tab: a preset list feeds the chosen map into a details area with
 * name, icon, highscore or tier, leaderboard rank, keep level, target score, deck unlock icons and
 * unlock conditions. Initialize must come first, because it stores the start and preset callbacks,
 * hooks the seed and sandbox inputs to their save callbacks, builds the presets and caches the
 * tab's DOTween animations. Each preset choice runs OnPresetSelected. That method forwards the map
 * to both preset callbacks and then sets the start button from the map's unlock ID, before
 * SetUnlockDescription reads that button state. Scenario maps show a ranked highscore, while free
 * maps show a tier and a Steam leaderboard rank.
 */
using System;
using DG.Tweening;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Leaderboards;
using SelviNia.Loca;
using SelviNia.Objectives;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace SelviNia.UI //MENU NS
{
    public class NewGamePanel : TabPanel
    {
        [SerializeField] private MapPresetPanel presetPanel;
        [SerializeField] private Transform mapDetailsPanel;

        [SerializeField] private Button startButton;
        [SerializeField] private TMPLocalization mapLoca;
        [SerializeField] private TMPLocalization mapDescription;
        [SerializeField] private Image mapIcon;
        
        [SerializeField] private TMPLocalization highscoreLoca;
        [SerializeField] private string highscoreLocaId = "ui_map_highscore";
        [SerializeField] private GameObject highscoreContainer;
        [SerializeField] private GameObject rankingAndTierContainer;
        /// <summary>
        /// SetHighscoreData shows as many of these as the ranking's integer value, counting from
        /// the first entry.
        /// </summary>
        [SerializeField, Tooltip("make sure to serialize them in the correct order 1->3")] private Transform[] mapRankingTransforms;
        [SerializeField] protected GameObject tierContainer;
        [SerializeField][FormerlySerializedAs("tierIcon")] private Image tierImage;
        [SerializeField] protected Image tierBackground;
        [SerializeField] private UiLeaderboardEntry leaderboardRank; 

        [SerializeField] private TextMeshProUGUI keepLevelText;
        [SerializeField] private GameObject targetScoreContainer;
        [SerializeField] private TextMeshProUGUI targetScoreText;
        [SerializeField, Tooltip("make sure to serialize them in the correct order")] private UnlockableDeckIcon[] unlockableDeckIcons;
        
        [SerializeField] private RectTransform conditionsContainer;
        [SerializeField] private UnlockObjectiveEntry conditionPrefab;

        [SerializeField] private TMP_InputField customSeedInput;
        [SerializeField] private Toggle saveSandboxModeToggle;

        [SerializeField] private MapPresetPanel.PresetDisplayMode presetDisplayMode;

        /// <summary>
        /// Called right after the private onPresetSelected on every preset choice.
        /// </summary>
        public Action<Configs.Map> onPresetSelectedExternal;
        private Action onStartSelected;
        private Action<Configs.Map> onPresetSelected;
        /// <summary>
        /// Cached in Initialize, inactive children included, and played backwards by
        /// PlayBackwardsAllDotweens.
        /// </summary>
        private DOTweenAnimation[] animations;

        public void Initialize(Action onStartSelected, Action<TMP_InputField> onSaveSeed, Action<bool> onSaveSandboxModeToggled, Action<Configs.Map> onMapPresetSelected)
        {
            this.onStartSelected = onStartSelected;
            this.onPresetSelected = onMapPresetSelected;
            customSeedInput.onEndEdit.AddListener(text => onSaveSeed?.Invoke(customSeedInput));
            saveSandboxModeToggle.onValueChanged.AddListener(toggled => onSaveSandboxModeToggled?.Invoke(toggled));
            presetPanel.CreatePresets(OnPresetSelected, presetDisplayMode, true);
            animations = GetComponentsInChildren<DOTweenAnimation>(true);
        }

        private void OnPresetSelected(Configs.Map mapConfig)
        {
            HighscoreData highscores = GameManager.highscores;
            onPresetSelected?.Invoke(mapConfig);
            onPresetSelectedExternal?.Invoke(mapConfig);
            // This must be set before SetUnlockDescription, which hides the conditions whenever
            // the button is interactable.
            startButton.interactable = IsUnlocked(mapConfig.UnlockID) ;
            mapLoca.SetLoca(mapConfig.Loca);
            mapDescription.SetLoca(mapConfig.DescriptionLoca);
            mapIcon.sprite = mapConfig.MapIcon;
            //Traditional terra
            if (mapConfig.IsScenarioTerra)
            {
                // A map that is neither scenario nor free leaves the highscore area as it was.
                HighscoreEntryData highscoreData = highscores.GetHighscoreDataForMap(mapConfig.MapSize, mapConfig.MapShape);
                SetHighscoreData(mapConfig, highscoreData);
            }
            else if (mapConfig.IsFreeTerra)
            {
                TierHighscoreEntryData tierHighscoreData = highscores.GetTierHighscoreDataForMap(mapConfig.MapSize, mapConfig.MapShape);
                SetHighscoreData(mapConfig, tierHighscoreData);
            }
            SetPresetData(mapConfig);
            SetUnlockDescription(mapConfig.UnlockID);
            mapDetailsPanel.gameObject.SetActive(true);
            // The layout rebuild is only requested while the panel is active in the hierarchy.
            if (gameObject.activeInHierarchy)
            {
                RebuildLayoutAtEndOfFrame();
            }
        }

        private bool IsUnlocked(string metaUniqueID) 
        {
            // An empty unlock ID means the map needs no unlock.
            if (string.IsNullOrEmpty(metaUniqueID)) 
            {
                return true;
            }
            return MetaProgression.IsObjectiveCompleted(metaUniqueID);
        }
        private void SetHighscoreData(Configs.Map mapConfig, HighscoreEntryData highscoreData)
        {
            // Missing data counts as 0, which hides both the score text and the ranking and tier
            // area.
            int highscore = highscoreData != null ? highscoreData.highscore : 0;
            highscoreLoca.gameObject.SetActive(highscore > 0);

            if (highscore > 0)
            {
                // The score travels inside the string passed to SetLoca, after the ID and a space,
                // as in "ui_map_highscore 1200".
                highscoreLoca.SetLoca(highscoreLocaId + " " + highscore);
            }

            MapRanking ranking = highscoreData != null ? highscoreData.ranking : MapRanking.None;
            for(int i=0;i < mapRankingTransforms.Length; i++)
            {
                // With a ranking whose value is 2, the first two transforms are shown and the
                // third is hidden.
                mapRankingTransforms[i].gameObject.SetActive(i < (int)ranking);
            }
            highscoreContainer.SetActive(true);
            // Scenario maps show no tier, and the nameless SetLeaderboardRank call hides the
            // leaderboard entry.
            tierContainer.gameObject.SetActive(false);
            rankingAndTierContainer.SetActive(highscore > 0);
            SetLeaderboardRank();
        }

        private void SetHighscoreData(Configs.Map mapConfig, TierHighscoreEntryData tierHighscoreData)
        {
            // The rank is requested whenever the map has a leaderboard name, even with no local
            // highscore.
            SetLeaderboardRank(mapConfig.LeaderboardName);
            int highscore = tierHighscoreData != null ? tierHighscoreData.highscore : 0;
            highscoreLoca.gameObject.SetActive(highscore > 0);

            if (highscore > 0)
            {
                highscoreLoca.SetLoca(highscoreLocaId + " " + highscore);
            }

            TierType tierType = tierHighscoreData != null ? tierHighscoreData.tier : TierType.None;
            // The sprite and color are only replaced when a tier is found; with TierType.None the
            // tier container is hidden below.
            if (tierType != TierType.None) 
            {
                Tier tier = Configurations._configs.tiers.GetTierByType(tierType);
                if(tier != null)
                {
                    if (tierImage != null) 
                    {
                        tierImage.sprite = tier.Icon;
                    }
                    if(tierBackground != null) 
                    {
                        tierBackground.color = tier.BackgroundColor;
                    }
                }
            }
            // Unlike the scenario branch, the highscore container is hidden when there is no
            // score.
            highscoreContainer.SetActive(highscore > 0);
            rankingAndTierContainer.SetActive(highscore > 0);
            tierContainer.gameObject.SetActive(tierType != TierType.None);
            for (int i = 0; i < mapRankingTransforms.Length; i++)
            {
                mapRankingTransforms[i].gameObject.SetActive(false);
            }
        }
        public void SetLeaderboardRank(string leaderboardName = null) 
        {
            if (!string.IsNullOrEmpty(leaderboardName))
            {
                leaderboardRank.gameObject.SetActive(true);
                // Shows rank 0 until the queued Steam request answers.
                leaderboardRank.Initialize(0);
                SteamLeaderboard.AddRequest(()=> SteamLeaderboard.GetPlayerRank(leaderboardName, rank => 
                {
                    // The answer can arrive after this panel's objects are destroyed; Unity's null
                    // check on the destroyed component skips the update.
                    if (leaderboardRank != null) 
                    { 
                        leaderboardRank.Initialize(rank);
                    }
                }));
            }
            else
            {
                leaderboardRank.gameObject.SetActive(false);
            }

        }

        private void SetPresetData(Configs.Map mapConfig)
        {
            int keepLevel = mapConfig.GetHighestKeepUpgradeStep().keepLevel;
            // Gold medal points serve as the target score, shown only for scenario maps.
            int targetScore = mapConfig.GoldMedalPoints;

            keepLevelText.text = keepLevel.ToString();
            if (mapConfig.IsScenarioTerra)
            {
                targetScoreText.text = targetScore.ToString();
                targetScoreContainer.SetActive(true);
            } 
            else 
            {
                targetScoreContainer.SetActive(false);
            }
            // Icons are filled in GetAllDecks order, skipping Basic and scenario decks, so the
            // array must be ordered the same way and hold at least that many entries; surplus
            // icons keep their old data.
            int unlockableDeckIndex = 0;
            foreach (Deck deck in Configurations._configs.decks.GetAllDecks())
            {
                if (deck.DeckType == DeckType.Basic || deck.DeckType == DeckType.SCENARIO)
                {
                    continue;
                }
                unlockableDeckIcons[unlockableDeckIndex].SetData(deck, mapConfig);
                unlockableDeckIndex++;
            }
        }
        private void SetUnlockDescription(string unlockID)
        {
            foreach (Transform child in conditionsContainer)
            {
                // Destroy is deferred to the end of the frame, so the old entries are still
                // children while this method runs.
                Destroy(child.gameObject);
            }
            GameEventSetting setting = Configurations._configs.objectives.GetSettingByID(unlockID);
            // Conditions are hidden when the map is playable, needs no unlock, or has no matching
            // setting.
            if (startButton.interactable || string.IsNullOrEmpty(unlockID) || setting == null)
            {
                conditionsContainer.gameObject.SetActive(false);
                return;
            }

            GameObject prefab = setting.GetPrefab;
            bool hasWon = false;
            // A counter objective gets one entry per child objective; any other prefab gets a
            // single entry from its DisplayedObjective.
            if (prefab.GetComponent<CompletedObjectivesCounter>())
            {
                var childrenObjectives = prefab.GetComponent<CompletedObjectivesCounter>().GetChildrenObjectives();
                foreach (DisplayedObjective childrenObjective in childrenObjectives)
                {
                    UnlockObjectiveEntry entry = Instantiate(conditionPrefab, conditionsContainer);
                    entry.SetObjective(childrenObjective);
                }
                hasWon = childrenObjectives.Count > 0;
            }
            else
            {
                DisplayedObjective info = prefab.GetComponent<DisplayedObjective>();
                UnlockObjectiveEntry entry = Instantiate(conditionPrefab, conditionsContainer);
                // hasWon is true when SetObjective returns non-empty text.
                hasWon = !string.IsNullOrEmpty(entry.SetObjective(info));
            }
            // The container is shown only when at least one condition was produced.
            conditionsContainer.gameObject.SetActive(hasWon);
            if (hasWon)
            {
                conditionsContainer.ForceUpdateRectTransforms();
            }
        }

        public void PlayBackwardsAllDotweens() 
        {
            foreach (DOTweenAnimation item in animations)
            {
                item.DOPlayBackwards();
            }
        }
        public void SelectCreateRandomSeed()
        {     
            string text = Helper.GenerateRandomSeed();        
            customSeedInput.text = text;
            // Setting the text does not raise onEndEdit, so the seed is saved the same way here.
            customSeedInput.onEndEdit.Invoke(text);
        }

        public void SelectStart()
        {
            onStartSelected?.Invoke();
        }

        public void SelectCancel()
        {
            ActivateContent(false, null, true);
        }
    }
}
