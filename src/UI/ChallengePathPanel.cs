/*
 * Shows a challenge map and a details pane for the challenge the player picks. Initialize stores
 * the start and selection callbacks, collects every DOTweenAnimation under the panel including
 * inactive ones, finds the scene's ChallengesMap if none is set, and has it create its challenges
 * from the saved highscores with SelectChallenge as the pick handler. Selecting a challenge fills
 * the details from the challenge and its highscore entry. Showing, hiding and reversing the
 * animations also shows or hides the map.
 */
using System;
using DG.Tweening;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class ChallengePathPanel : TabPanel
    {
        [SerializeField] private string highscoreLocaId = "ui_map_highscore";
        [SerializeField] private Transform mapDetailsPanel = null;
        [SerializeField] private TMPLocalization mapLoca = null;
        [SerializeField] private TMPLocalization mapDescription = null;
        [SerializeField] private Image mapIcon = null;
        [SerializeField] private TMPLocalization highscoreLoca = null;
        [SerializeField] [Tooltip("make sure to serialize them in the correct order 1->3")]
        private Transform[] mapRankingTransforms = null;
        [SerializeField] private ToggleGroup toggleGroup = null;
        [SerializeField] private int XOffeset2D = 200;
        [SerializeField] private int YOffset2D = 250;
        private DOTweenAnimation[] animations;
        private ChallengesMap challengesMap;

        private Action onStartSelected;
        private Action<Challenge> onChallengeSelected;

        public void Initialize(Action onStartSelected, Action<Challenge> onChallengeSelected)
        {
            this.onStartSelected = onStartSelected;
            this.onChallengeSelected = onChallengeSelected;

            // Inactive children are included, so PlayBackwardsAllDotweens can also reverse
            // animations on hidden parts.
            animations = GetComponentsInChildren<DOTweenAnimation>(true);

            if (challengesMap == null)
            {
                challengesMap = FindObjectOfType<ChallengesMap>();
            }
            
            CreateChallenges();
        }

        private void CreateChallenges()
        {
            HighscoreData highscoreData = GameManager.highscores;
            challengesMap.CreateChallenges(highscoreData, SelectChallenge);
        }

        private void SelectChallenge(Challenge challenge)
        {
            // Callers are notified first, then the details are filled in.
            onChallengeSelected?.Invoke(challenge);

            ChallengeEntryData highscoreData =
                GameManager.highscores.GetHighscoreDataChallenge(challenge.ChallengeData.challengeId);
            mapLoca.SetLoca(challenge.Loca);
            mapDescription.SetLoca(challenge.DescriptionLoca);
            mapIcon.sprite = challenge.ChallengeIcon;

            // A missing highscore entry counts as 0, which hides the label; otherwise the text is
            // the loca id, a space and the score, e.g. "ui_map_highscore 1200".
            int highscore = highscoreData != null ? highscoreData.highscore : 0;
            highscoreLoca.gameObject.SetActive(highscore > 0);
            if (highscore > 0)
            {
                highscoreLoca.SetLoca($"{highscoreLocaId} {highscore}");
            }

            MapRanking ranking = highscoreData != null ? highscoreData.ranking : MapRanking.None;
            // Shows the first (int)ranking markers and hides the rest, e.g. a ranking with value 2
            // and three markers shows indices 0 and 1 and hides 2.
            for (int i = 0; i < mapRankingTransforms.Length; i++)
            {
                mapRankingTransforms[i].gameObject.SetActive(i < (int) ranking);
            }

            // The details pane becomes visible only once a challenge has been selected.
            mapDetailsPanel.gameObject.SetActive(true);
        }

        public void SelectStart()
        {
            onStartSelected?.Invoke();
        }

        public void SelectCancel()
        {
            SetContentActive(false);
        }

        public void SetContentActive(bool activate = true)
        {
            base.ActivateContent(activate);

            // The map is shown or hidden along with the panel content; a missing map is skipped.
            if (challengesMap != null)
            {
                challengesMap.SetActive(activate);
            }
        }

        public void PlayBackwardsAllDotweens()
        {
            // animations is filled in Initialize, so this needs Initialize to have run.
            foreach (DOTweenAnimation animation in animations)
            {
                animation.DOPlayBackwards();
            }

            if (challengesMap != null)
            {
                challengesMap.SetActive(false);
            }
        }
    }
}
