/*
 * Reuses the map load panel for challenges, pointing its directory and file suffix at the
 * challenge save location after the base start-up has run.
 */
using SelviNia.Gameplay;
using SelviNia.Map.Editor;

namespace SelviNia.Challenges
{
    public class LoadChallengePanel : LoadMapPanel
    {
        public override void Start()
        {
            base.Start();
            directoryPath = ChallengeData.projectDirectoryPath;
            saveAppendix = ChallengeData.saveAppendix;
        }
    }
}
