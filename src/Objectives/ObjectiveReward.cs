/*
 * Base for rewards attached to objectives. Initialize subscribes OnComplete to the objective's
 * completion, and subclasses override the protected getters to supply display text, amount,
 * sprites, tooltip and visibility. By default the getters return empty, null or false.
 */
using MyBox;
using UnityEngine;

namespace SelviNia.Objectives
{
    public abstract class ObjectiveReward : MonoBehaviour
    {
        #region Members

        string tooltipID = string.Empty;
        public string GetRewardDisplayString => GetRewardDisplay();
        /// <summary>
        /// Computed on first read and cached; an empty result is recomputed on each read, and the
        /// setter overrides the cached value.
        /// </summary>
        public string GetTooltipID { get { if(string.IsNullOrEmpty(tooltipID)) { tooltipID = GetTooltipLocaID(); } return tooltipID; } set => tooltipID = value; }
        public string TextLocaID => GetTextLocaID();
        public string Amount => GetAmount();
        public Sprite Sprite => GetSprite();
        public Sprite SpriteVariant => GetSpriteVariant(); 
        public bool IsPositive { get; protected set; }
        public bool IsHidden => GetIsHidden();

        #endregion

        public virtual void Initialize(BaseObjective baseObjective)
        {
            // Each call adds another subscription, so OnComplete runs once per Initialize call
            // when the objective completes.
            baseObjective.onComplete += OnComplete;
        }

        protected virtual void OnComplete()
        {
        }

        protected virtual string GetTooltipLocaID()
        {
            return string.Empty;
        }

        protected virtual string GetTextLocaID()
        {
            return string.Empty;
        }

        protected virtual string GetAmount()
        {
            return string.Empty;
        }

        protected virtual Sprite GetSprite()
        {
            return null;
        }
        protected virtual string GetRewardDisplay()
        {
            return string.Empty;
        }

        protected virtual bool GetIsHidden()
        {
            return false;
        }

        protected virtual Sprite GetSpriteVariant()
        {
            return null;
        }
    }
}
