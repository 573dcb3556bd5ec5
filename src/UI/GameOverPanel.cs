/*
 * Shows the end-of-game screen in either its won or its lost layout. It fills that layout with the
 * result text chosen for the game-over state, plus the score and the map score. The text for each
 * state comes from the serialized gameOverLocas table.
 */
using SelviNia.Gameplay;
using SelviNia.Loca;
using TMPro;
using UnityEngine;

namespace SelviNia.UI
{
    public class GameOverPanel : Panel
    {
        [System.Serializable]
        public struct GameOverTextLoca
        {
            public GameOverState gameOverState;
            public string infoLocaId;
        }

        [Header("Won")]
        [SerializeField] private RectTransform contentWon;
        [SerializeField] private TMPLocalization infoLocaTextWon;
        [SerializeField] private TextMeshProUGUI scoreWon;
        [SerializeField] private TextMeshProUGUI scoreMapWon;

        [Header("Lost")]
        [SerializeField] private RectTransform contentLost;
        [SerializeField] private TMPLocalization infoLocaTextLost;
        [SerializeField] private TextMeshProUGUI scoreLost;
        [SerializeField] private TextMeshProUGUI scoreMapLost;

        [Header("Localization")]
        [SerializeField] private GameOverTextLoca[] gameOverLocas;

        /// <summary>
        /// Does nothing if the panel has no CanvasGroup.
        /// </summary>
        public void SetInteractable(bool interactible)
        {
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup != null)
            {
                canvasGroup.interactable = interactible;
            }
        }

        public void SetContent(GameOverState gameOverState, int points, int mapPoints)
        {
            // Only SPWon and MPWon count as won. Every other state shows the lost layout.
            bool isWon = gameOverState == GameOverState.SPWon || gameOverState == GameOverState.MPWon;
            contentWon.gameObject.SetActive(isWon);
            contentLost.gameObject.SetActive(!isWon);
            // Looks up the first table entry for this state. If no entry matches, the default
            // struct is used and its infoLocaId is null.
            GameOverTextLoca textLoca = System.Linq.Enumerable.FirstOrDefault(gameOverLocas, x => x.gameOverState == gameOverState);
            // Both layouts receive the same text and scores, so whichever layout is active shows
            // the right values.
            infoLocaTextWon.SetLoca(textLoca.infoLocaId);
            infoLocaTextLost.SetLoca(textLoca.infoLocaId);
            scoreWon.text = points.ToString();
            scoreLost.text = points.ToString();
            scoreMapWon.text = mapPoints.ToString();
            scoreMapLost.text = mapPoints.ToString();
        }

        public void Hide()
        {
            ActivateContent(false, null, true);
        }
    }
}
