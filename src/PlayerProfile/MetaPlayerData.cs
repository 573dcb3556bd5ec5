/*
 * Holds the player's profile progress as serialised lists and turns raw experience into levels,
 * progress fractions and text by scanning the player config's level list on every call. Experience
 * is kept per theme in entries that GetTheme creates on first access, so even reading a theme adds
 * an entry to the saved list. The overall level is looked up from the sum of all themes. Titles
 * are filtered from the config by rewards and completed objectives. Banner edits go through
 * MetaBannerData.GetOrAddElement, so a category gains an element the first time it is set.
 */
using System;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Configs.PlayerConfig;
using SelviNia.Gameplay;
using TMPro;
using UnityEngine;

namespace SelviNia.PlayerProfile
{
    /// <summary>
    /// The player's profile in the meta save: experience per theme (and what the profile last
    /// showed), the chosen title, unlocked titles and the banner. Levels, titles and banner
    /// elements come from the player config; level L is reached at its total Experience.
    /// </summary>
    [Serializable]
    public class MetaPlayerData
    {
        /// <summary>
        /// One entry per theme. GetTheme returns the first match and only adds an entry when none
        /// exists, so duplicates don't arise through this class.
        /// </summary>
        [Serializable]
        private class ThemeExperience
        {
            public ThemeType theme;
            public int experience;
            public int lastShownExperience;
        }

        [SerializeField] private List<ThemeExperience> themeExperiences = new List<ThemeExperience>();
        [SerializeField] private string titleID = string.Empty;
        [SerializeField] private List<string> unlockedTitleIDs = new List<string>();
        [SerializeField] private MetaBannerData bannerData = new MetaBannerData();

        /// <summary>
        /// Read afresh on each call rather than cached, so every lookup uses whatever config object
        /// is current.
        /// </summary>
        private static PlayerConfigs Config => Configurations._configs.playerConfig;

        public MetaBannerData BannerData
        {
            get
            {
                // Replaces a null field on demand, so callers of BannerData never receive null.
                if (bannerData == null)
                {
                    bannerData = new MetaBannerData();
                }
                return bannerData;
            }
        }

        #region Experience and levels

        /// <summary>
        /// Sums all themes first. For example, 60 experience in one theme and 50 in another look up
        /// level at 110.
        /// </summary>
        public int OverallLevel => GetLevel(GetOverallExperience());

        private int GetOverallExperience()
        {
            int sum = 0;
            for (int i = 0; i < themeExperiences.Count; i++)
            {
                sum += themeExperiences[i].experience;
            }
            return sum;
        }

        private ThemeExperience GetTheme(ThemeType theme)
        {
            for (int i = 0; i < themeExperiences.Count; i++)
            {
                if (themeExperiences[i].theme == theme)
                {
                    return themeExperiences[i];
                }
            }

            // A missing theme starts with zero experience and zero last-shown experience. This
            // entry is saved with the rest.
            ThemeExperience entry = new ThemeExperience { theme = theme };
            themeExperiences.Add(entry);
            return entry;
        }

        public void AddThemeExperience(int experience, ThemeType theme)
        {
            // No bounds check: negative values lower the total, and very large sums can overflow
            // int.
            GetTheme(theme).experience += experience;
        }

        public int GetThemeExperience(ThemeType theme)
        {
            return GetTheme(theme).experience;
        }

        public int GetTheLastShownExperience(ThemeType theme)
        {
            return GetTheme(theme).lastShownExperience;
        }

        public void SetThemeLastShownExperience(int experience, ThemeType theme)
        {
            GetTheme(theme).lastShownExperience = experience;
        }

        public string GetExperienceLocaID()
        {
            return Config.ExperienceLocaID;
        }

        public List<PlayerLevelConfig> GetAllLevels()
        {
            return Config.GetAllLevels();
        }

        public int GetMaxLevel()
        {
            List<PlayerLevelConfig> levels = GetAllLevels();
            // Takes the last entry's Level, so it is the maximum only if the config lists levels
            // in ascending order. An empty config gives 0.
            return levels.Count == 0 ? 0 : levels[levels.Count - 1].Level;
        }

        public int GetMaxLevelTotalExperience()
        {
            List<PlayerLevelConfig> levels = GetAllLevels();
            return levels.Count == 0 ? 0 : levels[levels.Count - 1].Experience;
        }

        /// <summary>
        /// The highest level whose total experience is reached; 0 below the first level.
        /// </summary>
        public int GetLevel(int experience)
        {
            int level = 0;
            List<PlayerLevelConfig> levels = GetAllLevels();
            for (int i = 0; i < levels.Count; i++)
            {
                // Keeps the last matching entry in list order. For example, with levels 1 at 100
                // and 2 at 250, experience 120 gives 1 and 250 gives 2.
                if (experience >= levels[i].Experience)
                {
                    level = levels[i].Level;
                }
            }
            return level;
        }

        /// <summary>
        /// Total experience of a level; level 0 starts at 0.
        /// </summary>
        private int GetLevelExperience(int level)
        {
            List<PlayerLevelConfig> levels = GetAllLevels();
            for (int i = 0; i < levels.Count; i++)
            {
                // A level not in the config, including 0, falls through to 0.
                if (levels[i].Level == level)
                {
                    return levels[i].Experience;
                }
            }
            return 0;
        }

        /// <summary>
        /// The next level's total experience; the maximum once the last level is reached.
        /// </summary>
        private int GetNextLevelExperience(int level)
        {
            List<PlayerLevelConfig> levels = GetAllLevels();
            for (int i = 0; i < levels.Count; i++)
            {
                // The first entry with a higher Level is the next one when the list is ascending.
                // With levels 1 at 100 and 2 at 250, level 1 gives 250 and level 0 gives 100.
                if (levels[i].Level > level)
                {
                    return levels[i].Experience;
                }
            }
            return GetMaxLevelTotalExperience();
        }

        /// <summary>
        /// Fraction (0..1) of the way from the current level to the next; 1 at the last level.
        /// </summary>
        public float ProgressPrecise(float experience)
        {
            // The cast truncates, so 99.9 stays below a level that starts at 100.
            int level = GetLevel((int)experience);
            // With an empty config, the max level is 0 and any experience returns 1.
            if (level >= GetMaxLevel())
            {
                return 1f;
            }

            float from = GetLevelExperience(level);
            float to = GetNextLevelExperience(level);
            // The guard avoids dividing by zero or a negative span. For example, from 100 to 250
            // with 175 experience gives 75/150 = 0.5.
            return to <= from ? 1f : Mathf.Clamp01((experience - from) / (to - from));
        }

        public float Progress(int experience)
        {
            return ProgressPrecise(experience);
        }

        /// <summary>
        /// Shows the experience and the total needed for the next level (the maximum at the last
        /// level).
        /// </summary>
        public void SetProgressText(int experience, TextMeshProUGUI current, TextMeshProUGUI target)
        {
            // For example, with levels 1 at 100 and 2 at 250, experience 120 targets 250. Once the
            // last level is reached, the target is the maximum total.
            int targetExperience = GetNextLevelExperience(GetLevel(experience));
            if (current != null)
            {
                current.text = experience.ToString();
            }
            if (target != null)
            {
                target.text = targetExperience.ToString();
            }
        }

        #endregion

        #region Titles

        /// <summary>
        /// The chosen title, else the config's default title, else an empty title.
        /// </summary>
        public PlayerTitleConfig GetCurrentTitle()
        {
            // SetTitle stores any id, so an unknown or empty id falls through to the default title
            // here.
            PlayerTitleConfig title = Config.GetTitle(titleID);
            if (title == null)
            {
                title = Config.GetTitle(Config.DefaultTitleID);
            }
            // A blank title lets callers skip null checks even when neither the chosen id nor the
            // default exists in the config.
            return title ?? new PlayerTitleConfig(string.Empty, string.Empty, string.Empty, new ObjectiveUnlockID());
        }

        /// <summary>
        /// Titles the player may choose: those without an unlock, those granted by a reward and
        /// those whose unlock objective is completed.
        /// </summary>
        public List<PlayerTitleConfig> GetAllTitles()
        {
            List<PlayerTitleConfig> titles = new List<PlayerTitleConfig>();
            foreach (PlayerTitleConfig title in Config.GetAllTitles())
            {
                // Any one of the three conditions is enough. Reward-granted ids are checked first,
                // before the objective lookup.
                if (string.IsNullOrEmpty(title.UnlockID) || unlockedTitleIDs.Contains(title.ID) || MetaProgression.IsObjectiveCompleted(title.UnlockID))
                {
                    titles.Add(title);
                }
            }
            return titles;
        }

        public void SetTitle(string id)
        {
            titleID = id;
        }

        public void AddNewlyUnlockedTitle(string id)
        {
            // The Contains check keeps repeated grants from adding the same id twice.
            if (!unlockedTitleIDs.Contains(id))
            {
                unlockedTitleIDs.Add(id);
            }
        }

        public string GetTitleLocaID(string id)
        {
            PlayerTitleConfig title = Config.GetTitle(id);
            // Unknown ids yield an empty string instead of null.
            return title == null ? string.Empty : title.LocaID;
        }

        #endregion

        #region Banner

        public PlayerBannerCategory GetPlayerBannerCategory(PlayerBannerCategoryType type)
        {
            return Config.GetPlayerBannerCategory(type);
        }

        public PlayerBannerConfig GetPlayerBannerConfig(string id, PlayerBannerCategoryType type)
        {
            return Config.GetPlayerBannerConfig(id, type);
        }

        public string GetCurrentBannerElementID(PlayerBannerCategoryType type)
        {
            MetaBannerElementData element = BannerData.GetElement(type);
            return element == null ? string.Empty : element.ID;
        }

        public Color GetCurrentBannerElementColor(PlayerBannerCategoryType type)
        {
            MetaBannerElementData element = BannerData.GetElement(type);
            // White matches the colour GetOrAddElement gives a new element.
            return element == null ? Color.white : element.Color;
        }

        public void SetPlayerBannerElement(string id, PlayerBannerCategoryType type)
        {
            // A category set here for the first time keeps the white colour from GetOrAddElement.
            BannerData.GetOrAddElement(type).ID = id;
        }

        public void SetPlayerBannerElement(string id, Color color, PlayerBannerCategoryType type)
        {
            MetaBannerElementData element = BannerData.GetOrAddElement(type);
            element.ID = id;
            element.Color = color;
        }

        public void SetBannerElementColor(Color color, PlayerBannerCategoryType type)
        {
            BannerData.GetOrAddElement(type).Color = color;
        }

        public void SetNewlyUnlockedBannerID(string id)
        {
            // Skips ids already in the list, so unlocking the same banner element twice records it
            // once.
            if (!BannerData.GetNewlyUnlockedBannerIDs().Contains(id))
            {
                BannerData.GetNewlyUnlockedBannerIDs().Add(id);
            }
        }

        #endregion
    }
}
