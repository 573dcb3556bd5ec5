/*
 * Scores highscore medals across all terra and challenge entries by adding each entry's ranking
 * cast to int, so a ranking with a higher value adds more. Initialize must run first, since it
 * fetches the highscore data that GetCurrentValue reads.
 */
using SelviNia.Gameplay;

namespace SelviNia.Objectives
{
    public class GlobalHighscoreMedalCounter : ObjectiveCounter
    {
        #region VARIABLES
        private HighscoreData highscore;
        #endregion
        #region CALCULATION
        public override bool CanCreate()
        {
            if(Game.currentGame == null)
            {
                return false;
            }
            return base.CanCreate();
        }

        public override ObjectiveCounter Initialize()
        {
            highscore = GameManager.highscores;
            return base.Initialize();
        }

        protected override int GetCurrentValue()
        {
            return GetTerraCount() + GetChallengeCount();
        }

        /// <summary>
        /// Example: three challenge entries whose rankings cast to 0, 1 and 3 give 4.
        /// </summary>
        private int GetChallengeCount()
        {
            int count = 0;
            for (int i = 0; i < highscore.challengeDatas.Count; i++)
            {
                count += (int)highscore.challengeDatas[i].ranking;
            }

            return count;
        }

        private int GetTerraCount()
        {
            int count = 0;
            for (int i = 0; i < highscore.highscoreDatas.Count; i++)
            {
                count += (int)highscore.highscoreDatas[i].ranking;
            }

            return count;
        }
        #endregion
    }
}
