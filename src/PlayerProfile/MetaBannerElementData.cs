/*
 * Stores one banner category's chosen element as a serialisable record of category, config id and
 * colour. MetaBannerData keeps a list of these, finds them by Type and deep-copies them through
 * the copy constructor.
 */
using System;
using SelviNia.Configs.PlayerConfig;
using UnityEngine;

namespace SelviNia.PlayerProfile
{
    /// <summary>
    /// The chosen element of one banner category: its config id and colour.
    /// </summary>
    [Serializable]
    public class MetaBannerElementData
    {
        /// <summary>
        /// Type has no setter, so an element stays in the category it was made for.
        /// </summary>
        [SerializeField] private PlayerBannerCategoryType type;
        [SerializeField] private string id = string.Empty;
        [SerializeField] private Color color = Color.white;

        public PlayerBannerCategoryType Type => type;
        public string ID { get => id; set => id = value; }
        public Color Color { get => color; set => color = value; }

        public MetaBannerElementData()
        {
        }

        public MetaBannerElementData(PlayerBannerCategoryType type, string id, Color color)
        {
            this.type = type;
            this.id = id;
            this.color = color;
        }

        /// <summary>
        /// Reads other's fields before the body runs, so a null source throws.
        /// </summary>
        public MetaBannerElementData(MetaBannerElementData other) : this(other.type, other.id, other.color)
        {
        }

        public override string ToString()
        {
            return type + ":" + id + ":" + color;
        }
    }
}
