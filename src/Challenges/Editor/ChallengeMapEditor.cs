/*
 * Holds the challenge being edited and records whether it has unsaved edits. Initialize takes the
 * grid's map editor and starts from an empty ChallengeData. The count and points setters write
 * into that data and set the changes flag, and generating sets it too. A successful load or save
 * clears the flag, and both report their outcome through optional callbacks.
 */
using System;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Map;
using SelviNia.Map.Editor;
using UnityEngine;

namespace SelviNia.Challenges.Editor
{
    public class ChallengeMapEditor : MonoBehaviour
    {
        #region VARS
        
        private static ChallengeMapEditor _challengeMapEditor;
        
        [SerializeField] private ChallengeData challengeData;

        private HexGrid hexGrid;
        private HexMapEditor hexMapEditor;

        /// <summary>
        /// Set by every setter and by GenerateNewChallenge, and cleared only after a successful
        /// load or save; the UI reads it to offer saving before another challenge replaces this
        /// one.
        /// </summary>
        private bool hasChanges = false;
        
        public bool HasChanges => hasChanges;

        #endregion
        
        #region INIT

        /// <summary>
        /// Replaces any serialized challengeData with an empty one, so edits made after this start
        /// from a blank challenge.
        /// </summary>
        public void Initialize(HexGrid hexGrid)
        {
            _challengeMapEditor = this;
            this.hexGrid = hexGrid;
            hexMapEditor = this.hexGrid.hexMapEditor;
            challengeData = new ChallengeData();
        }

        #endregion
        
        #region UI Methods

        public void SetBuilding(BuildingType building, int count)
        {
            challengeData.SetDeckBuilding(new BuildingStack(building, count));
            hasChanges = true;
        }
        
        public void SetExtra(ExtraCardType extra, int count)
        {
            challengeData.SetExtraStack(new CardStack(extra, count));
            hasChanges = true;
        }
        
        public void SetMapPoints(MapRanking ranking, int points)
        {
            challengeData.SetMapPointsObjectiveValue(ranking, points);
            hasChanges = true;
        }
        
        public void SetObjective()
        {
            
        }
        
        #endregion
        
        #region Generate

        public void GenerateNewChallenge(ChallengeData challengeData, Action onGenerated = null)
        {
            // The given data becomes the edited challenge and counts as unsaved, even though it
            // has never been written to a file.
            this.challengeData = challengeData;
            hasChanges = true;
            onGenerated?.Invoke();
        }

        #endregion
        
        #region Save & Load

        public void LoadChallenge(string fileName, Action<bool, ChallengeData> onloaded = null)
        {
            // A fresh object performs the load. On failure it stays in place as the edited
            // challenge, the changes flag is left as it was, and the callback gets false with null
            // data.
            challengeData = new ChallengeData();
            challengeData.Load(fileName,
                challengeData =>
                {
                    this.challengeData = challengeData;
                    hasChanges = false;
                    onloaded?.Invoke(true, challengeData);
                },
                () => onloaded?.Invoke(false, null));
        }

        public void SaveChallenge(string fileName, Action<bool> onSaved = null)
        {
            challengeData.Save(fileName, success =>
            {
                if (success)
                {
                    // The callback runs before the flag is cleared, so reading HasChanges inside
                    // it still returns true.
                    onSaved?.Invoke(true);
                    hasChanges = false;
                }
                else
                {
                    onSaved?.Invoke(false);
                }
            }, false);
        }
        
        #endregion
    }
}
