/*
 * Holds one challenge entry's inspector data: an icon, two localisation keys, a menu position and
 * two text assets whose JSON is parsed into ChallengeData and MapData whenever those properties
 * are read.
 */
using System;
using UnityEngine;
using Mirror;
using DG.Tweening;
using SelviNia.UI;
using SelviNia.Configs;

namespace SelviNia.Gameplay {
    [System.Serializable]
    public class Challenge
    {
        [SerializeField] private Sprite challengeIcon;
        [SerializeField] private string loca = "";
        [SerializeField] private string descriptionLoca = "";
        [SerializeField] private Vector2 menuPosition = Vector2.zero;

        [HeaderAttribute("Data")]
        [SerializeField] public TextAsset challengeFile;
        [SerializeField] public TextAsset mapFile;

        public Sprite ChallengeIcon => challengeIcon;
        public string Loca => loca;
        public string DescriptionLoca => descriptionLoca;
        public Vector2 MenuPosition => menuPosition;
        /// <summary>
        /// Each read parses challengeFile again through LoadChallengeData, so every access yields a
        /// new object, or null when no asset is assigned.
        /// </summary>
        public ChallengeData ChallengeData => LoadChallengeData();
        public MapData MapData => LoadMapData();

        #region Load json files
        /// <summary>
        /// A missing asset gives null rather than an exception; MapData below follows the same rule
        /// for mapFile.
        /// </summary>
        private ChallengeData LoadChallengeData()
        {
            if (challengeFile != null)
            {
                return JsonUtility.FromJson<ChallengeData>(challengeFile.text);
            }            
            return null;
        }

        private MapData LoadMapData()
        {
            if (mapFile != null)
            {
                return JsonUtility.FromJson<MapData>(mapFile.text);
            }            
            return null;
        }
        #endregion
    }
}
