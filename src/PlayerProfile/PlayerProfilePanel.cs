/*
 * Drives the player profile tab: name, level and experience bars, a row of per-level reward
 * entries, selectable titles and a customizable banner. Everything is built once after GameManager
 * raises onInitializationComplete, reading and writing through the MetaPlayerData from
 * MetaProgression. Each activation compares the last shown experience with the current one; if it
 * grew, a coroutine first counts up the level bar with level-up sounds, then counts up the
 * max-level bar and unlocks reward entries, while the new value is saved at once. Deactivation
 * stops coroutines and snaps everything to its final state. Banner choices are saved and pushed to
 * three PlayerBanner views.
 */
using MyBox;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using SelviNia.Audio;
using SelviNia.Configs;
using SelviNia.Configs.PlayerConfig;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Objectives;
using SelviNia.UI;
using SelviNia.Utilities;
using Selvinia.Steamworks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SelviNia.PlayerProfile
{
    public class PlayerProfilePanel : TabPanel
    {
        [SerializeField]
        private string defaultPlayerName = "Player";

        [Header("Name")]
        [SerializeField]
        private TMPro.TextMeshProUGUI nameField;

        [Header("Progress")]
        [SerializeField]
        private TMPro.TextMeshProUGUI levelField;
        [SerializeField]
        private Slider levelProgressbar;
        [SerializeField]
        private Slider maxLevelProgressbar;
        /// <summary>
        /// When true, the max-level bar moves in whole-level steps only, ignoring progress within
        /// the current level.
        /// </summary>
        [SerializeField]
        private bool maxLevelStepWise = false;
        [SerializeField]
        private float progressAnimationTime = 5f;
        [SerializeField]
        private TMPro.TextMeshProUGUI progressCurrentNumberField;
        [SerializeField]
        private TMPro.TextMeshProUGUI progressTargetNumberField;

        [SerializeField]
        private UnityEvent onLevelUp = null;
        [SerializeField]
        private UnityEvent onRewardLevelUp = null;
        [SerializeField]
        private UnityEvent onLevelProgressStart = null;
        [SerializeField]
        private UnityEvent onLevelProgressEnd = null;
        [SerializeField]
        private UnityEvent onRewardProgressStart = null;
        [SerializeField]
        private UnityEvent onRewardProgressEnd = null;

        [Header("Title")]
        [SerializeField]
        private TMPLocalization titleLocaField;
        [SerializeField]
        private GameObject titlesPanel;
        [SerializeField]
        private Transform titlesContainer;
        [SerializeField]
        private GameObject titlePrefab;

        [SerializeField]
        private string emptyTitleID = string.Empty;
        [SerializeField]
        private string noTitleLocaID = string.Empty;

        [Header("Player Level Rewards")]
        [SerializeField]
        private Transform playerLevelContainer;
        [SerializeField]
        private GameObject playerLevelPrefab;
        [SerializeField]
        private ScrollRect playerLevelScrollRect;
        [SerializeField]
        private RectTransform playerLevelZeroElement;
        [SerializeField]
        private HorizontalLayoutGroup playerLevelLayoutGroup;
        /// <summary>
        /// Duration of the second, reward phase of the animation; rewardProgressDelay is the pause
        /// between the two phases.
        /// </summary>
        [SerializeField]
        private float rewardProgressAnimationTime = 5f;
        [SerializeField]
        private float rewardProgressDelay = 1f;

        [Header("Banner")]
        [SerializeField]
        private GameObject bannerContent;
        [SerializeField]
        private RectTransform bannerElementsContainer;
        [SerializeField]
        private GameObject bannerPrefab;

        [SerializeField]
        private Transform bannerColorContainer;
        [SerializeField]
        private GameObject bannerColorPrefab;

        [SerializeField]
        private BannerSetting[] bannerSettings;

        [SerializeField]
        private PlayerBanner playerBanner;
        [SerializeField]
        private PlayerBanner playerBannerSmall;
        [SerializeField]
        private PlayerBanner playerBannerPreview;

        [SerializeField]
        private TMPro.TextMeshProUGUI bannerNameField;
        [SerializeField]
        private TMPLocalization bannerTitleLocaField;

        /// <summary>
        /// When true, each activation scrolls the reward row toward the level the player last saw.
        /// </summary>
        [SerializeField]
        private bool playerLevelFocus = true;

        public Color SelectedBannerColor { get; set; }

        public System.Action onTitleDeselect;

        /// <summary>
        /// Assigned once in Initialize; most methods below assume it is set.
        /// </summary>
        private MetaPlayerData PlayerData { get; set; }
        /// <summary>
        /// Blocks a second animation from starting, and tells SetAllProgress whether an interrupted
        /// animation must be finished.
        /// </summary>
        private bool IsUpdatingProgress { get; set; } = false;
        /// <summary>
        /// Looping count sound owned by the running animation; released at its end or by
        /// SetAllProgress.
        /// </summary>
        private AudioSource expCountSource;
        /// <summary>
        /// One entry per configured level, in config order; the animation and UpdateRewardFocus
        /// index it by level minus one.
        /// </summary>
        private List<UiPlayerProfileLevel> playerLevelRewards = new List<UiPlayerProfileLevel>();
        /// <summary>
        /// Swatches for the active banner category, destroyed and recreated by CreateBannerColors.
        /// </summary>
        private List<GameObject> bannerColors = new List<GameObject>();

        public override void Start()
        {
            base.Start();
            // Initialize unsubscribes itself on its first call, so the build runs once.
            GameManager.onInitializationComplete += Initialize;
        }

        private void OnDisable()
        {
            // Closing the title list and banner editor on disable makes them start closed the next
            // time the panel is shown.
            if (titlesPanel != null && titlesContainer.gameObject.activeSelf)
            {
                titlesPanel.SetActive(false);
            }

            if (bannerContent != null)
            {
                bannerContent.SetActive(false);
            }
        }

        private void Initialize(GameManager gameManager)
        {
            GameManager.onInitializationComplete -= Initialize;

            // PlayerData must be loaded before the Initialize steps below, which all read it.
            PlayerData = MetaProgression.GetPlayerProfileData();
            nameField.text = GetSteamName();
            bannerNameField.text = nameField.text;

            InitializeTitle();
            InitializeProgress();
            InitializePlayerLevels();
            InitializeBanner();
        }

        private void InitializePlayerLevels()
        {
            List<PlayerLevelConfig> playerLevels = PlayerData.GetAllLevels();
            // Entries are set up against the level of the last shown experience, not the current
            // one, so newly earned levels stay locked until the animation unlocks them.
            int level = PlayerData.GetLevel(PlayerData.GetTheLastShownExperience(ThemeType.Default));
            for (int i = 0; i < playerLevels.Count; i++)
            {
                UiPlayerProfileLevel instance = Instantiate(playerLevelPrefab, playerLevelContainer).GetComponent<UiPlayerProfileLevel>();
                instance.Initialize(GetObjective(playerLevels[i].UnlockID), playerLevels[i].Level, level);
                playerLevelRewards.Add(instance);
            }
        }

        private void InitializeProgress()
        {
            // Bars start from the last shown experience so the animation can count up from where
            // the player last saw them.
            int experience = PlayerData.GetTheLastShownExperience(ThemeType.Default);
            SetLevelField(PlayerData.GetLevel(experience));
            
            if (levelProgressbar != null)
            {
                levelProgressbar.interactable = false;
                levelProgressbar.minValue = 0f;
                levelProgressbar.maxValue = 1f;
                levelProgressbar.value = PlayerData.Progress(experience);
            }
            if (maxLevelProgressbar != null)
            {
                maxLevelProgressbar.interactable = false;
                maxLevelProgressbar.minValue = 0f;
                maxLevelProgressbar.maxValue = 1f;
                maxLevelProgressbar.value = GetMaxLevelProgress(experience);
            }
        }

        private void SetLevelField(int level)
        {
            levelField.text = level.ToString();
        }

        private float GetMaxLevelProgress(float experience)
        {
            int maxLevel = PlayerData.GetMaxLevel();
            // Example: maxLevel 20, level 5 gives 0.25; if ProgressPrecise yields 0.5 and
            // step-wise is off, 0.5 / 20 = 0.025 is added, giving 0.275.
            float levelBasedProgress = (float)PlayerData.GetLevel((int)experience) / (float)maxLevel;
            float progress = maxLevelStepWise ? 0 : PlayerData.ProgressPrecise(experience) / maxLevel;

            return levelBasedProgress + progress;
        }

        private void UpdateProgress()
        {
            int lastShownExp = PlayerData.GetTheLastShownExperience(ThemeType.Default);
            int currentExp = PlayerData.GetThemeExperience(ThemeType.Default);
            // The text shows the last shown value first; the animation then counts it up.
            PlayerData.SetProgressText(lastShownExp, progressCurrentNumberField, progressTargetNumberField);
            if (playerLevelFocus)
            {
                // Runs on GameManager's coroutine host, so StopAllCoroutines on this panel does
                // not cancel the scroll.
                GameManager._gameManager.StartCoroutine(DelayedSetPosition(lastShownExp));
            }

            // Starts only when new experience exists and no animation is playing; the target is
            // saved at once, so later activations never replay it and an interruption can jump
            // straight to it.
            if (lastShownExp < currentExp && !IsUpdatingProgress)
            {
                StartCoroutine(UpdateProgress(lastShownExp, currentExp));
                PlayerData.SetThemeLastShownExperience(currentExp, ThemeType.Default);
            }
        }

        private IEnumerator DelayedSetPosition(int lastShownExp)
        {
            // Waits a frame and then to the end of the next one, so the rect widths read in
            // UpdateRewardFocus reflect the current layout.
            yield return null;
            yield return new WaitForEndOfFrame();
            UpdateRewardFocus(lastShownExp);
        }

        private void UpdateRewardFocus(int experience)
        {
            // Scrolls fully to the right first, then moves the content only if the target element
            // lies outside the allowed range.
            playerLevelScrollRect.horizontalNormalizedPosition = 1f;
            float width = playerLevelScrollRect.GetComponent<RectTransform>().rect.width;
            RectTransform content = playerLevelScrollRect.content;
            float contentWidth = content.rect.width;
            // Half of the amount by which the content is wider than the viewport.
            float halfWidth = (contentWidth - width) / 2;
            RectTransform element = playerLevelZeroElement;
            int level = PlayerData.GetLevel(experience);
            int maxLevel = PlayerData.GetMaxLevel();
            float positionOffset = 0;
            // Level 0 targets the zero element; any higher level targets the reward entry at index
            // level minus one.
            if (level > 0)
            {
                element = playerLevelRewards[PlayerData.GetLevel(experience) - 1].GetComponent<RectTransform>();
                // Only for levels strictly between 2 and maxLevel minus 2, an offset of two
                // element widths plus two spacings is added; for example width 100 and spacing 10
                // add 220.
                if (level > 2 && level < maxLevel - 2)
                {
                    positionOffset += ((element.rect.width * 2) + (playerLevelLayoutGroup.spacing * 2));
                }
            }

            float minPosition = halfWidth - element.offsetMin.x;
            float maxPosition = -(halfWidth + (element.offsetMax.x - contentWidth));
            // The content is moved only when its current x is below minPosition or above
            // maxPosition; otherwise it stays where it is.
            if (minPosition > content.anchoredPosition.x)
            {
                content.anchoredPosition = new Vector2(minPosition + positionOffset, content.anchoredPosition.y);
            }
            else if (maxPosition < content.anchoredPosition.x)
            {
                content.anchoredPosition = new Vector2(maxPosition + positionOffset, content.anchoredPosition.y);
            }
        }

        private float GetRewardElementPosition(RectTransform rectTransform)
        {
            return rectTransform.anchoredPosition.x;
        }

        /// <summary>
        /// Both phases lerp across the same experience span over a fixed time, however large the
        /// gap is.
        /// </summary>
        private IEnumerator UpdateProgress(float lastValue, float targetValue)
        {
            IsUpdatingProgress = true;
            float currentTime = 0f;
            float targetTime = progressAnimationTime;
            float currentValue = lastValue;
            int shownLevel = PlayerData.GetLevel((int)lastValue);

            onLevelProgressStart?.Invoke();
            // The looping count sound plays through both phases and is paused only during the
            // delay between them.
            expCountSource = AudioSystem.Spawn2DSource(Configurations._configs.playerConfig.GetPlayerProgressExpCountClip(out float pitch), pitch, AudioChannel.Music, false);
            expCountSource.loop = true;
            expCountSource.Play();

            while (currentValue < targetValue)
            {
                currentTime += Time.deltaTime;
                // Mathf.Lerp clamps its t to 1, so the value reaches targetValue once the elapsed
                // time reaches the duration and the loop ends; with a duration of 5, after 2.5
                // seconds it is halfway.
                currentValue = Mathf.Lerp(lastValue, targetValue, currentTime / targetTime);

                levelProgressbar.value = PlayerData.ProgressPrecise(currentValue);
                PlayerData.SetProgressText((int)currentValue, progressCurrentNumberField, progressTargetNumberField);
                int level = PlayerData.GetLevel((int)currentValue);
                // Fires once per frame in which the level rises, so jumping several levels in one
                // frame plays one sound and one event.
                if (level > shownLevel)
                {
                    AudioSystem.Spawn2DSourceOneShot(Configurations._configs.playerConfig.GetPlayerLevelUpClip(out float levelUpPitch), levelUpPitch, AudioChannel.Music, true);
                    SetLevelField(level);
                    shownLevel = level;
                    onLevelUp?.Invoke();
                }

                yield return null;
            }

            AudioSystem.Spawn2DSourceOneShot(Configurations._configs.playerConfig.GetExpCountEndedClip(out float endCountPitch), endCountPitch, AudioChannel.Music, true);
            onLevelProgressEnd?.Invoke();

            onRewardProgressStart?.Invoke();
            expCountSource.Pause();
            yield return new WaitForSeconds(rewardProgressDelay);
            expCountSource.UnPause();

            // The second phase restarts from lastValue and replays the same span on the max-level
            // bar.
            currentValue = lastValue;
            currentTime = 0f;
            targetTime = rewardProgressAnimationTime;
            shownLevel = PlayerData.GetLevel((int)lastValue);
            while (currentValue < targetValue)
            {
                currentTime += Time.deltaTime;
                currentValue = Mathf.Lerp(lastValue, targetValue, currentTime / targetTime);

                maxLevelProgressbar.value = GetMaxLevelProgress(currentValue);
                int level = PlayerData.GetLevel((int)currentValue);
                if (level > shownLevel)
                {
                    UpdateRewardFocus((int)currentValue);
                    // Levels without a matching reward entry unlock nothing.
                    if (level - 1 < playerLevelRewards.Count)
                    {
                        shownLevel = level;
                        playerLevelRewards[level - 1].Unlock(level, true);
                        onRewardLevelUp?.Invoke();
                    }
                }

                yield return null;
            }

            AudioSystem.Spawn2DSourceOneShot(Configurations._configs.playerConfig.GetExpCountEndedClip(out float rewardEndCountPitch), rewardEndCountPitch, AudioChannel.Music, true);
            AudioSystem.DespawnSource(expCountSource);
            expCountSource = null;
            onRewardProgressEnd?.Invoke();
            // Cleared last, so a new animation can start only after the sound is released and the
            // end events have fired.
            IsUpdatingProgress = false;
        }

        private void InitializeTitle()
        {
            titleLocaField.SetLoca(PlayerData.GetCurrentTitle().LocaID);

            if (titlesContainer != null)
            {
                string currentTitleID = PlayerData.GetCurrentTitle().ID;
                List<PlayerTitleConfig> titles = PlayerData.GetAllTitles();
                for (int i = 0; i < titles.Count; i++)
                {
                    PlayerTitleConfig titleConfig = titles[i];
                    // The entry with emptyTitleID is shown through a new config using
                    // noTitleLocaID, keeping the same ID so selection still matches it.
                    if (titles[i].ID == emptyTitleID)
                    {
                        titleConfig = new PlayerTitleConfig("No Title", titles[i].ID, noTitleLocaID, new ObjectiveUnlockID());
                    }

                    GameObject item = Instantiate(titlePrefab, titlesContainer);
                    // The last argument marks the currently equipped title as selected.
                    item.GetComponent<UiPlayerTitleElement>().Initialize(this, titleConfig, titleConfig.ID == currentTitleID);
                }
            }
        }

        public void ToggleTitleContainer()
        {
            // Do not open ProfilePanel if it won't be display
            if (!content.gameObject.activeSelf)
            {
                return;
            }

            titlesPanel.SetActive(!titlesPanel.activeSelf);
        }

        /// <summary>
        /// Saves the title, updates both title labels, then raises onTitleDeselect for its
        /// listeners.
        /// </summary>
        public void SetTitle(string titleID, string locaID)
        {
            PlayerData.SetTitle(titleID);
            titleLocaField.SetLoca(locaID);
            bannerTitleLocaField.SetLoca(locaID);
            onTitleDeselect?.Invoke();
        }

        private void InitializeBanner()
        {
            if (bannerContent != null)
            {
                bannerTitleLocaField.SetLoca(PlayerData.GetCurrentTitle().LocaID);

                // Elements are created before the three banners initialize because
                // CreateBannerElements may first save default choices into PlayerData.
                for (int i = 0; i < bannerSettings.Length; i++)
                {
                    BannerSetting setting = bannerSettings[i];
                    CreateBannerElements(setting);
                }

                playerBanner.Initialize();
                playerBannerPreview.Initialize();
                playerBannerSmall.Initialize();
            }
        }

        private void OnBannerTabClick()
        {
            // Both rebuilds wait until the end of the frame, so container visibility and layout
            // reflect changes made during this frame.
            StartCoroutine(DelayedColorRebuild());
            RebuildBannerContainerDelayed();
        }

        private void CreateBannerColors()
        {
            // Old swatches are destroyed first; if no category is active, the container stays
            // empty and SelectedBannerColor is left as it was.
            for (int i = 0; i < bannerColors.Count; i++)
            {
                Destroy(bannerColors[i]);
            }
            bannerColors.Clear();

            BannerSetting setting = GetActiveBannerSetting();
            if (setting != null)
            {
                List<Color> colors = setting.PlayerBannerCategory.Colors;
                for (int i = 0; i < colors.Count; i++)
                {
                    GameObject instance = Instantiate(bannerColorPrefab, bannerColorContainer);
                    instance.GetComponent<UiBannerColorElement>().Initialize(this, colors[i], setting.Type);
                    bannerColors.Add(instance);
                }

                SelectedBannerColor = PlayerData.GetCurrentBannerElementColor(setting.Type);
            }
        }

        private void CreateBannerElements(BannerSetting setting)
        {
            setting.PlayerBannerCategory = PlayerData.GetPlayerBannerCategory(setting.Type);
            setting.Button.onClick.AddListener(OnBannerTabClick);
           
            string currentElementID = PlayerData.GetCurrentBannerElementID(setting.Type);
            SelectedBannerColor = PlayerData.GetCurrentBannerElementColor(setting.Type);
            // With no saved element, the first config and first colour of the category are chosen
            // and saved, so the category needs at least one of each.
            if (string.IsNullOrEmpty(currentElementID))
            {
                currentElementID = setting.PlayerBannerCategory.PlayerBannerConfigs[0].ID;
                SelectedBannerColor = setting.PlayerBannerCategory.Colors[0];
                PlayerData.SetPlayerBannerElement(currentElementID, setting.PlayerBannerCategory.Colors[0], setting.Type);
                PlayerData.SetBannerElementColor(SelectedBannerColor, setting.Type);
            }

            for (int i = 0; i < setting.PlayerBannerCategory.PlayerBannerConfigs.Count; i++)
            {
                PlayerBannerConfig config = setting.PlayerBannerCategory.PlayerBannerConfigs[i];
                // Hidden configs are listed only once their unlock objective is completed; other
                // configs are always listed.
                if (config.IsHidden && !MetaProgression.IsObjectiveCompleted(config.UnlockID))
                {
                    continue;
                }

                GameObject item = Instantiate(bannerPrefab, setting.Container);
                item.GetComponent<UiPlayerBannerElement>().Initialize(this, setting.Type, config, config.ID == currentElementID);
            }
        }

        /// <summary>
        /// Each group is rebuilt before the outer container so the outer layout uses the updated
        /// group sizes.
        /// </summary>
        public void RebuildBannerContainer()
        {
            for (int i = 0; i < bannerSettings.Length; i++)
            {
                bannerSettings[i].RebuildLayout();
            }

            Helper.ForceRebuildLayout(bannerElementsContainer);
        }

        public void RebuildBannerContainerDelayed()
        {
            StartCoroutine(DelayedRebuild());
        }

        private IEnumerator DelayedRebuild()
        {
            yield return new WaitForEndOfFrame();
            RebuildBannerContainer();
        }

        private IEnumerator DelayedColorRebuild()
        {
            yield return new WaitForEndOfFrame();
            CreateBannerColors();
        }

        private BannerSetting GetBannerSettingByType(PlayerBannerCategoryType type)
        {
            for (int i = 0; i < bannerSettings.Length; i++)
            {
                if (bannerSettings[i].Type == type)
                {
                    return bannerSettings[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The first setting whose container is active wins, so the order of bannerSettings decides
        /// when several are active.
        /// </summary>
        private BannerSetting GetActiveBannerSetting()
        {
            for (int i = 0; i < bannerSettings.Length; i++)
            {
                if (bannerSettings[i].IsActive)
                {
                    return bannerSettings[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Expects a setting to exist for the given type.
        /// </summary>
        public void AddOnDeselect(PlayerBannerCategoryType type, System.Action action)
        {
            var setting = GetBannerSettingByType(type);
            setting.OnDeselect += action;
        }

        public void RemoveOnDeselect(PlayerBannerCategoryType type, System.Action action)
        {
            var setting = GetBannerSettingByType(type);
            setting.OnDeselect -= action;
        }

        public void SetBannerElement(string id, PlayerBannerCategoryType type)
        {
            // Unlike the overload below, no colour is saved; both notify the category's deselect
            // listeners before refreshing the banners.
            PlayerData.SetPlayerBannerElement(id, type);
            BannerSetting setting = GetBannerSettingByType(type);
            setting.OnDeselect?.Invoke();
            ApplyBanners();
        }

        public void SetBannerElement(string id, Color color, PlayerBannerCategoryType type)
        {
            PlayerData.SetPlayerBannerElement(id, color, type);
            BannerSetting setting = GetBannerSettingByType(type);
            setting.OnDeselect?.Invoke();
            ApplyBanners();
        }

        public void SetBannerElementColor(Color color, PlayerBannerCategoryType type)
        {
            SelectedBannerColor = color;
            PlayerData.SetBannerElementColor(color, type);
            ApplyBanners();
        }

        private void ApplyBanners()
        {
            playerBanner?.ApplyBannerData();
            playerBannerPreview?.ApplyBannerData();
            playerBannerSmall?.ApplyBannerData();
        }

        public override void ActivateContent(bool activate = true, System.Action callback = null, bool tryUseHook = true)
        {
            base.ActivateContent(activate, callback, tryUseHook);

            if (activate)
            {
                // Every activation checks again for new experience.
                UpdateProgress();
            }
            else
            {
                // Stopping coroutines halts a running animation mid-way; SetAllProgress then
                // brings the display to its final state.
                StopAllCoroutines();
                SetAllProgress(); // this prevents skipping the progress when toggling multiple times
            }
        }

        private void SetAllProgress()
        {
            if (IsUpdatingProgress)
            {
                // The last shown experience was already advanced when the animation started, so
                // this jumps to the final values.
                int currentExp = PlayerData.GetTheLastShownExperience(ThemeType.Default);
                PlayerData.SetProgressText(currentExp, progressCurrentNumberField, progressTargetNumberField);
                maxLevelProgressbar.value = GetMaxLevelProgress(currentExp);
                levelProgressbar.value = PlayerData.Progress(currentExp);
               
                int level = PlayerData.GetLevel(currentExp);
                SetLevelField(level);
                int lowestShownLevel = level;
                
                for (int i = 0; i < playerLevelRewards.Count; i++)
                {
                    // Every reward entry receives the final level, with the second argument false,
                    // unlike the animated unlock.
                    playerLevelRewards[i].Unlock(lowestShownLevel, false);
                }

                if (expCountSource != null)
                    AudioSystem.DespawnSource(expCountSource);
                
                expCountSource = null;
                onLevelProgressEnd?.Invoke();
                onRewardProgressEnd?.Invoke();
                IsUpdatingProgress = false;
            }
        }

        public void Toggle()
        {
            SetContentActive(!isActive);
        }

        public DisplayedObjective GetObjective(string id)
        {
            // Levels with no unlock ID get no objective.
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            return Configurations._configs.objectives.GetSettingByID(id).GetPrefab.GetComponent<DisplayedObjective>();
        }

        private string GetSteamName()
        {
            if (Selvinia.Steamworks.SteamManager.Initialized && Selvinia.Steamworks.SteamManager.IsSteamProject)
            {
                string name = SteamFriends.GetPersonaName();
                // Empty names and the literal "[unknown]" fall back to defaultPlayerName, as does
                // any case where Steam is not initialized or not in use.
                if (!string.IsNullOrEmpty(name) && !name.Equals("[unknown]"))
                {
                    return name;
                }
            }
            return defaultPlayerName;
        }

        [System.Serializable]
        private class BannerSetting
        {
            [SerializeField]
            private string name = string.Empty;
            [SerializeField]
            private PlayerBannerCategoryType type;
            [SerializeField]
            private RectTransform collapsibleGroup;
            [SerializeField]
            private RectTransform container;
            [SerializeField]
            private ExtendedButton button;
            [SerializeField]
            private List<RectTransform> rebuildElements;

            public string Name { get => name; set => name = value; }
            public PlayerBannerCategoryType Type => type;
            public RectTransform Container => container;
            public RectTransform CollapsibleGroup => collapsibleGroup;
            public ExtendedButton Button => button;
            public PlayerBannerCategory PlayerBannerCategory { get; set; }
            public System.Action OnDeselect { get; set; }

            /// <summary>
            /// Counts as active when the container object itself is active, regardless of its
            /// parents.
            /// </summary>
            public bool IsActive
            {
                get
                {
                    if (container.gameObject.activeSelf)
                    {
                        return true;
                    }
                    return false;
                }
            }

            public void RebuildLayout()
            {
                Helper.ForceRebuildLayout(collapsibleGroup);
            }
        }
    }
}
