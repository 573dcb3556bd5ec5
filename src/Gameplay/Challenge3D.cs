/*
 * Shows one challenge as a selectable tile: locked or unlocked content, one medal for the achieved
 * ranking, and a highlight that follows its toggle. Initialize stores the challenge and the
 * selection callback and sets the ranking. Turning the toggle on passes the challenge to that
 * callback.
 */
using System;
using SelviNia.Configs;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.Gameplay
{
    public class Challenge3D : MonoBehaviour
    {
        [SerializeField] private GameObject lockedContainer;
        [SerializeField] private GameObject unlockedContainer;
        [SerializeField] private GameObject[] rankingMedals;

        [SerializeField] private GameObject highlight;
        [SerializeField] private Toggle toggle;

        public Toggle Toggle => toggle;
        
        private Challenge challenge;
        protected bool isUnlocked = false;

        private Action<Challenge> onPresetSelected;

        public void Initialize(Challenge challenge, ChallengeEntryData challengeData, Action<Challenge> onPresetSelected)
        {
            // Each call adds another listener, so calling Initialize twice fires the callback
            // twice per change.
            toggle.onValueChanged.AddListener(OnToggleValueChange);
            
            this.challenge = challenge;
            this.onPresetSelected = onPresetSelected;
            
            // Without data, or with no ranking above None, the tile falls back to None and a score
            // of 0.
            if (challengeData != null && challengeData.ranking > MapRanking.None)
            {
                SetRanking(challengeData.ranking);
                SetHighscore(challengeData.highscore);
            }
            else
            {
                SetRanking(MapRanking.None);
                SetHighscore(0);
            }
        }
        
        public void SetUnlocked(bool unlocked = true)
        {
            lockedContainer.SetActive(!unlocked);
            unlockedContainer.SetActive(unlocked);
            // A locked tile cannot be toggled, so it cannot be selected.
            toggle.interactable = unlocked;
            isUnlocked = unlocked;
        }

        public void SetRanking(MapRanking mapRanking)
        {
            for (int i = 0; i < rankingMedals.Length; i++)
            {
                // Only the medal whose index equals the ranking's number is active; for a ranking
                // numbered 2 just rankingMedals[2] shows, and a number outside the array shows
                // none.
                rankingMedals[i].SetActive(i == (int) mapRanking);
            }
        }

        public void SetHighscore(int highscore)
        {
            
        }
        
        protected void OnToggleValueChange(bool toggled)
        {
            if (toggled)
            {
                onPresetSelected?.Invoke(challenge);
            }
            
            // The highlight follows the toggle both on and off, while the callback fires only on
            // selection.
            highlight.SetActive(toggled);
        }
    }
}
