/*
 * Persistent hint state: whether tutorial hints are enabled, plus a list of recorded hint IDs. The
 * whole object is written as JSON through JsonUtility into CurrentSettings after each Add, Clear
 * and SetHintState, and is read back lazily by Initialize on first use. The private initialized
 * flag has no SerializeField, so it is never saved and every new instance loads again.
 */
using System;
using System.Collections.Generic;
using SelviNia.Settings;
using UnityEngine;
#pragma warning disable
namespace SelviNia.HintSystem
{
    [Serializable]
    public class HintData
    {
        private bool initialized;
        [SerializeField] private bool showTutorialHints = true;
        [SerializeField] private List<HintInstance> hintInstances = new List<HintInstance>();
        
        [Serializable]
        public class HintInstance
        {
            /// <summary>
            /// Matched by exact string comparison; Add does not check for duplicates, and lookups
            /// return the first match.
            /// </summary>
            public string id = string.Empty;
            public bool state;

            public HintInstance(string id, bool state)
            {
                this.id = id;
                this.state = state;
            }
        }
        
        /// <summary>
        /// Call only after Initialize has loaded stored data, as GlobalHintManager.OnInitialize
        /// does, since the save writes this object's whole list.
        /// </summary>
        public void Add(HintInstance hintInstance)
        {
            hintInstances.Add(hintInstance);
            Save();
        }

        public HintInstance GetHintInstanceByID(string id)
        {
            Initialize();

            for (int i = 0; i < hintInstances.Count; i++)
            {
                if (hintInstances[i].id == id)
                {
                    return hintInstances[i];
                }
            }

            return null;
        }

        public bool HasHintInstance(string id)
        {
            Initialize();

            for (int i = 0; i < hintInstances.Count; i++)
            {
                if (hintInstances[i].id == id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike Add and Clear, this does not save, so the removal is persisted only by a later
        /// save.
        /// </summary>
        public void Remove(HintInstance hintInstance)
        {
            hintInstances.Remove(hintInstance);
        }

        /// <summary>
        /// Only the Tutorial flag exists; other types change nothing but still cause a save.
        /// </summary>
        public void SetHintState(HintType hintType, bool state)
        {
            if(hintType == HintType.Tutorial)
            {
                showTutorialHints = state;
            }
            
            Save();
        }
        
        /// <summary>
        /// Any type other than Tutorial reports false, so GlobalHintManager never creates hints of
        /// those types.
        /// </summary>
        public bool GetHintState(HintType hintType)
        {
            if(hintType == HintType.Tutorial)
            {
                return showTutorialHints;
            }
            
            return false;
        }
        
        public void Clear()
        {
            hintInstances.Clear();
            Save();
        }

        /// <summary>
        /// Loads at most once per instance; with no stored key the defaults stay, tutorial hints on
        /// and no records.
        /// </summary>
        public void Initialize()
        {
            if (!initialized)
            {
                if (CurrentSettings.HasKey(CurrentSettings.playerPrefString_hints))
                {
                    HintData loadedData =
                        JsonUtility.FromJson<HintData>(CurrentSettings.ReadHintData());

                    CopyData(loadedData);
                }

                initialized = true;
            }
        }

        /// <summary>
        /// Takes over the loaded list itself rather than copying its entries.
        /// </summary>
        private void CopyData(HintData loadedData)
        {
            showTutorialHints = loadedData.showTutorialHints;
            hintInstances = loadedData.hintInstances;
        }
        
        public void Save()
        {
            string json = JsonUtility.ToJson(this);
            Settings.CurrentSettings.SetCurrentHintData(json);
        }
    }
}
#pragma warning restore
