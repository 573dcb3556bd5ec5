using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.Configs
{
    /// <summary>
    /// One glossary entry: its title loca id (also its key) and its text loca id.
    /// </summary>
    [Serializable]
    public struct GlossaryHint
    {
        public string hintTitleLoca;
        public string hintTextLoca;
    }

    /// <summary>
    /// The glossary's hint list (asset GlossaryHints in Resources).
    /// </summary>
    [CreateAssetMenu(fileName = "GlossaryHints", menuName = "SelviNia/Configs/GlossaryHints")]
    public class GlossaryHints : ScriptableObject
    {
        [SerializeField] private List<GlossaryHint> glossaryHints = new List<GlossaryHint>();

        public List<GlossaryHint> GetGlossaryHints()
        {
            return glossaryHints;
        }

        /// <summary>
        /// The first hint with that title, or null.
        /// </summary>
        public GlossaryHint? GetGlossaryHintByTitleLoca(string hintTitleLoca)
        {
            for (int i = 0; i < glossaryHints.Count; i++)
            {
                if (glossaryHints[i].hintTitleLoca == hintTitleLoca)
                {
                    return glossaryHints[i];
                }
            }
            return null;
        }
    }
}
