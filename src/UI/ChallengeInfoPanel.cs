/*
 * Fills the challenge name and description and shows the panel, or hides it when there is no
 * challenge or the loaded game is a periodic challenge.
 */
using MyBox;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.UI;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;

namespace SelviNia.UI
{
    public class ChallengeInfoPanel : Panel
    {
        [SerializeField]private TMPLocalization challengeNameLocaText;
        [SerializeField] protected TMPLocalization challengeDescriptionLoca;

        public void SetChallengeInfo( Challenge challenge)
        {
            if (challenge != null && !GameData.loadedData.IsPeriodicChallenge)
            {
                challengeNameLocaText.SetLoca(challenge.Loca);
                challengeDescriptionLoca.SetLoca(challenge.DescriptionLoca);
                // The layout is rebuilt after the texts change so the panel is sized to the new
                // strings before it is shown.
                RebuildLayout();

                SetContentActive(true);
            }
            else
            {
                SetContentActive(false);
            }
        }
    }
}
