using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.Configs
{
    // A tier of a map: reached when the player level reaches playerLevel.
    [Serializable]
    public struct MapTier
    {
        public TierType tierType;
        public int playerLevel;
    }

    // What the keep gives at keepLevel: its model variant, the player level it needs, extra
    // points and how many decks / extras are offered.
    [Serializable]
    public struct KeepUpgradeStep
    {
        public int keepLevel;
        public int playerLevel;
        public BuildingVariant keepVariant;
        public int additionalPoints;
        public int selectableDecks;
        public int selectableExtras;

        public KeepUpgradeStep(BuildingVariant keepVariant, int keepLevel, int playerLevel, int additionalPoints, int selectableDecks, int selectableExtras = 0)
        {
            this.keepVariant = keepVariant;
            this.keepLevel = keepLevel;
            this.playerLevel = playerLevel;
            this.additionalPoints = additionalPoints;
            this.selectableDecks = selectableDecks;
            this.selectableExtras = selectableExtras;
        }
    }

    // A medal of a map: reached at points, worth reward XP.
    [Serializable]
    public struct MapRankingPoints
    {
        public MapRanking mapRanking;
        public int points;
        public int reward;
    }

    [Serializable]
    public class Tier
    {
        public TierType TierType;
        public string TierLoca;
        public Sprite Icon;
        public Sprite IconSmall;
        public Color BackgroundColor = Color.white;
        public Color ProgressBarColor1 = Color.white;
        public Color ProgressBarColor2 = Color.white;
        // XP for reaching the tier (scaled by the map's MapTierRewardMultiplier).
        public int Reward;
    }

    [Serializable]
    public class Tiers
    {
        public List<Tier> tiers = new List<Tier>();
        public string NoTierLoca;
        public string KeepUpgradeLoca;
        public Sprite KeepUpgradeIcon;
        public AudioClip TierReachedClip;
        public float TierReachedVolume = 1f;

        public Tier GetTierByType(TierType type)
        {
            for (int i = 0; i < tiers.Count; i++)
                if (tiers[i].TierType == type)
                    return tiers[i];
            return null;
        }

        public AudioClip GetTierReachedClip(out float volume)
        {
            volume = TierReachedVolume;
            return TierReachedClip;
        }
    }

    // XP granted at game over per game statistic.
    [Serializable]
    public class RewardXP
    {
        public GameStatType gameStatType;
        public int xp;
    }

    [Serializable]
    public class RewardXPs
    {
        public List<RewardXP> rewards = new List<RewardXP>();

        public RewardXP GetRewardByType(GameStatType type)
        {
            for (int i = 0; i < rewards.Count; i++)
                if (rewards[i].gameStatType == type)
                    return rewards[i];
            return null;
        }

        public RewardXP[] GetAllRewards()
        {
            return rewards.ToArray();
        }
    }
}
