/*
 * Renders one entry of a level reward strip. Initialize writes the level number and the first
 * reward of the given objective, then sets the look from the current level. Unlock later switches
 * the entry once the player's level reaches it. The two state objects are always toggled opposite
 * each other, and the unlocked flag keeps a repeat call from raising onUnlock again.
 */
using SelviNia.Objectives;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SelviNia.PlayerProfile
{
    /// <summary>
    /// One level on the reward strip: the level number, the reward of its unlock objective (if
    /// any), and a locked or unlocked look.
    /// </summary>
    public class UiPlayerProfileLevel : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI levelField;
        [SerializeField] private TextMeshProUGUI rewardField;
        [SerializeField] private Image rewardImage;
        [SerializeField] private GameObject lockedState;
        [SerializeField] private GameObject unlockedState;
        [SerializeField] private UnityEvent onUnlock = null;

        private int level;
        private bool unlocked;

        public void Initialize(DisplayedObjective unlockObjective, int level, int currentLevel)
        {
            this.level = level;

            if (levelField != null)
            {
                levelField.text = level.ToString();
            }

            // A null objective counts as having no rewards. Only the first reward is shown, and
            // any others are ignored.
            ObjectiveReward[] rewards = unlockObjective == null ? new ObjectiveReward[0] : unlockObjective.GetObjectiveRewards;
            if (rewards.Length > 0)
            {
                if (rewardField != null)
                {
                    rewardField.text = rewards[0].GetRewardDisplayString;
                }
                if (rewardImage != null)
                {
                    rewardImage.sprite = rewards[0].Sprite;
                }
            }

            // For example, entry 5 starts unlocked at current level 5 and locked at 4. Initialize
            // never raises onUnlock.
            SetUnlocked(level <= currentLevel);
        }

        /// <summary>
        /// Unlocks this entry once the given level reaches it; animate raises onUnlock.
        /// </summary>
        public void Unlock(int level, bool animate)
        {
            // For entry 5, Unlock(4) returns early and Unlock(6) unlocks it. A second Unlock(6)
            // returns because the entry is already unlocked.
            if (unlocked || this.level > level)
            {
                return;
            }

            SetUnlocked(true);
            if (animate)
            {
                onUnlock?.Invoke();
            }
        }

        private void SetUnlocked(bool state)
        {
            unlocked = state;
            if (lockedState != null)
            {
                lockedState.SetActive(!state);
            }
            if (unlockedState != null)
            {
                unlockedState.SetActive(state);
            }
        }
    }
}
