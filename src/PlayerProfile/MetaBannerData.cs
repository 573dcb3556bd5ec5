using System;
using System.Collections.Generic;
using SelviNia.Configs.PlayerConfig;
using UnityEngine;

namespace SelviNia.PlayerProfile
{
    /// <summary>
    /// A player's banner: one chosen element per category, plus the ids of banner elements
    /// unlocked but not yet seen. Sent to other players (elements only).
    /// </summary>
    [Serializable]
    public class MetaBannerData
    {
        [SerializeField] private List<MetaBannerElementData> elements = new List<MetaBannerElementData>();
        [SerializeField] private List<string> newlyUnlockedBannerIDs = new List<string>();

        public MetaBannerData()
        {
        }

        public MetaBannerData(List<MetaBannerElementData> elements, List<string> newlyUnlockedBannerIDs)
        {
            this.elements = elements ?? new List<MetaBannerElementData>();
            this.newlyUnlockedBannerIDs = newlyUnlockedBannerIDs ?? new List<string>();
        }

        /// <summary>
        /// A deep copy, so later changes to either side stay apart. A null source gives an empty
        /// banner.
        /// </summary>
        public MetaBannerData(MetaBannerData other)
        {
            if (other == null)
            {
                return;
            }

            for (int i = 0; i < other.GetMetaBannerElementDatas().Count; i++)
            {
                elements.Add(new MetaBannerElementData(other.elements[i]));
            }
            newlyUnlockedBannerIDs.AddRange(other.GetNewlyUnlockedBannerIDs());
        }

        public List<MetaBannerElementData> GetMetaBannerElementDatas()
        {
            if (elements == null)
            {
                elements = new List<MetaBannerElementData>();
            }
            return elements;
        }

        public List<string> GetNewlyUnlockedBannerIDs()
        {
            if (newlyUnlockedBannerIDs == null)
            {
                newlyUnlockedBannerIDs = new List<string>();
            }
            return newlyUnlockedBannerIDs;
        }

        /// <summary>
        /// Null when the category has no chosen element.
        /// </summary>
        public MetaBannerElementData GetElement(PlayerBannerCategoryType type)
        {
            List<MetaBannerElementData> list = GetMetaBannerElementDatas();
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Type == type)
                {
                    return list[i];
                }
            }
            return null;
        }

        public MetaBannerElementData GetOrAddElement(PlayerBannerCategoryType type)
        {
            MetaBannerElementData element = GetElement(type);
            if (element == null)
            {
                element = new MetaBannerElementData(type, string.Empty, Color.white);
                GetMetaBannerElementDatas().Add(element);
            }
            return element;
        }

        public override string ToString()
        {
            return string.Join(", ", GetMetaBannerElementDatas());
        }
    }
}
