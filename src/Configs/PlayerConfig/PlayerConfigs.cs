/*
 * Holds the player profile configuration: levels, titles, banner categories with their elements,
 * and the clips and volumes of the experience screens. ObjectiveUnlockID wraps an objective ID and
 * converts implicitly to a string, which is how PlayerTitleConfig stores it as a plain UnlockID.
 * The lookups on PlayerConfigs return the first matching entry or null, and the list getters
 * return new lists. Each audio getter hands back the clip and sets its volume through an out
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SelviNia.Configs
{
    // The ID of the objective that unlocks something; reads as that ID.
    [Serializable]
    public class ObjectiveUnlockID
    {
        public string objectiveID;

        public ObjectiveUnlockID()
        {
        }

        public ObjectiveUnlockID(string objectiveID)
        {
            this.objectiveID = objectiveID;
        }

        /// <summary>
        /// A null wrapper converts to a null string instead of throwing.
        /// </summary>
        public static implicit operator string(ObjectiveUnlockID unlockID)
        {
            return unlockID?.objectiveID;
        }

        public override string ToString()
        {
            // Returns null when no ID was set.
            return objectiveID;
        }
    }
}

namespace SelviNia.Configs.PlayerConfig
{
    /// <summary>
    /// The explicit values matter because Unity serializes enums as their integer values;
    /// renumbering them would remap stored data.
    /// </summary>
    [Serializable]
    public enum PlayerBannerCategoryType
    {
        Background = 0,
        Pattern = 1,
        Emblem = 2
    }

    // An element of the player banner; hidden elements are only listed once unlocked.
    [Serializable]
    public class PlayerBannerConfig
    {
        public string ID;
        public string LocaID;
        public Sprite Image;
        public bool IsHidden;
        public string UnlockID;
    }

    [Serializable]
    public class PlayerBannerCategory
    {
        public PlayerBannerCategoryType CategoryType;
        public List<Color> Colors = new List<Color>();
        public List<PlayerBannerConfig> PlayerBannerConfigs = new List<PlayerBannerConfig>();
    }

    // A player level: reached with Experience XP in total, its reward unlocked by UnlockID.
    [Serializable]
    public class PlayerLevelConfig
    {
        public int Level;
        public int Experience;
        public string UnlockID;
    }

    [Serializable]
    public class PlayerTitleConfig
    {
        public string Name;
        public string ID;
        public string LocaID;
        public string UnlockID;

        public PlayerTitleConfig()
        {
        }

        /// <summary>
        /// The ObjectiveUnlockID argument is stored through the implicit string conversion, so a
        /// null unlock gives a null UnlockID.
        /// </summary>
        public PlayerTitleConfig(string name, string id, string locaID, ObjectiveUnlockID unlock)
        {
            Name = name;
            ID = id;
            LocaID = locaID;
            UnlockID = unlock;
        }
    }

    // The player profile configuration: levels, titles, banner elements and the sounds of the
    // experience screens.
    [Serializable]
    public class PlayerConfigs
    {
        /// <summary>
        /// GetAllLevels sorts by Level, so this list does not have to be kept in order.
        /// </summary>
        public List<PlayerLevelConfig> levels = new List<PlayerLevelConfig>();
        public List<PlayerTitleConfig> titles = new List<PlayerTitleConfig>();
        public List<PlayerBannerCategory> bannerCategories = new List<PlayerBannerCategory>();
        public string DefaultTitleID;
        public string ExperienceLocaID;

        public AudioClip ScoreCountClip;
        public float ScoreCountVolume = 1f;
        public AudioClip PlayerProgressExpCountClip;
        public float PlayerProgressExpCountVolume = 1f;
        public AudioClip PlayerLevelUpClip;
        public float PlayerLevelUpVolume = 1f;
        public AudioClip ExpCountEndedClip;
        public float ExpCountEndedVolume = 1f;

        public List<PlayerLevelConfig> GetAllLevels()
        {
            // Returns a new sorted list on every call; OrderBy is stable, so levels with the same
            // number keep their config order.
            return levels.OrderBy(x => x.Level).ToList();
        }

        public List<PlayerTitleConfig> GetAllTitles()
        {
            // A shallow copy: the list is new but the title objects are shared with the config.
            return new List<PlayerTitleConfig>(titles);
        }

        public PlayerTitleConfig GetTitle(string id)
        {
            // Returns the first title with a matching ID, or null; later titles with the same ID
            // are never returned.
            return titles.FirstOrDefault(x => x.ID == id);
        }

        public PlayerBannerCategory GetPlayerBannerCategory(PlayerBannerCategoryType type)
        {
            // Returns null when no category of that type is configured.
            return bannerCategories.FirstOrDefault(x => x.CategoryType == type);
        }

        public PlayerBannerConfig GetPlayerBannerConfig(string id, PlayerBannerCategoryType type)
        {
            PlayerBannerCategory category = GetPlayerBannerCategory(type);
            // Null both when the category is missing and when no element in it has the ID.
            return category?.PlayerBannerConfigs.FirstOrDefault(x => x.ID == id);
        }

        public AudioClip GetScoreCountClip(out float volume)
        {
            // The volume is set even when the clip is null, so callers must check the clip itself.
            volume = ScoreCountVolume;
            return ScoreCountClip;
        }

        public AudioClip GetPlayerProgressExpCountClip(out float volume)
        {
            volume = PlayerProgressExpCountVolume;
            return PlayerProgressExpCountClip;
        }

        public AudioClip GetPlayerLevelUpClip(out float volume)
        {
            volume = PlayerLevelUpVolume;
            return PlayerLevelUpClip;
        }

        public AudioClip GetExpCountEndedClip(out float volume)
        {
            volume = ExpCountEndedVolume;
            return ExpCountEndedClip;
        }
    }
}
