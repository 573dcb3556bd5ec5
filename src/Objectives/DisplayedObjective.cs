/*
 * Base for objectives that show a title, description and progress in the game UI. Initialize runs
 * the base setup and then, if DisplayObjective is set, asks the objective panel (or the quest
 * panel for quests) for an element that matches the objective type. It then pushes one counter
 * update and binds the element to this objective. Title and description are fetched from the
 * localization database in the current language and passed through InsertText, which fills
 * placeholders according to each text's ReplacementType.
 */
using MyBox;
using SelviNia.Configs.Objectives;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.UI;
using UnityEngine;
using UnityEngine.Serialization;

namespace SelviNia.Objectives
{
    public abstract class DisplayedObjective : BaseObjective
    {
        #region Members

        [SerializeField] protected string titleID = string.Empty;
        /// <summary>
        /// Used only when titleReplacement is Loca; its localized text replaces the custom
        /// placeholder in the title.
        /// </summary>
        [SerializeField, ConditionalField(nameof(titleReplacement), inverse: false, ReplacementType.Loca)] private string dynamicTitleLocaID = string.Empty;
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field name loading into this one.
        /// </summary>
        [SerializeField, FormerlySerializedAs("locaID")] protected string descriptionID = string.Empty;
        [SerializeField, ConditionalField(nameof(descriptionReplacement), inverse: false, ReplacementType.Loca)] private string dynamicDesciptionLocaID = string.Empty;
        [SerializeField] protected ObjectiveIconType objectiveIconType;
        [SerializeField] ReplacementType titleReplacement;
        [SerializeField] ReplacementType descriptionReplacement;

        /// <summary>
        /// Stays null when the objective is not displayed or no element exists for its type, so
        /// callers of GetUiObjective must handle null.
        /// </summary>
        protected IUiObjective uiObjective;

        public IUiObjective GetUiObjective => uiObjective;
        public bool IsHidden { get; set; }
        public string GetTitle => CreateTitle();
        public string GetTitleID => titleID;
        public string GetDesciption => CreateDescription();
        public string GetDescriptionID => descriptionID;
        /// <summary>
        /// Looks up the ObjectiveCounter on the same GameObject on each access. Meta objectives
        /// show saved progress instead of the live counter value.
        /// </summary>
        public string GetProgressDisplay => GetComponent<ObjectiveCounter>().GetMetaDisplayString;
        public Sprite GetIcon { get; protected set; }
        public ObjectiveIconType GetIconType { get; protected set; }
        /// <summary>
        /// Defaults to false, so no UI element is made unless it is set before Initialize runs.
        /// </summary>
        protected bool DisplayObjective { get; set; }

        #endregion

        public override void Initialize()
        {
            base.Initialize();
            CreateUiElement();
        }

        protected virtual void CreateUiElement()
        {
            if (!DisplayObjective)
            {
                return;
            }

            uiObjective = CreateElementByType(Type);
            

            if(uiObjective == null)
            {
                return;
            }

            // ReachedCounter folds any change since the counter's starting value into Progress
            // before binding, so the element first shows current progress.
            if(objectiveCounter != null)
            {
                objectiveCounter.ReachedCounter();
            }

            uiObjective.Initialize(this);
        }

        /// <summary>
        /// Returns null for types with no case here, such as Achievement or GlobalStat, and for
        /// hidden quests that are not completed yet. CreateUiElement then skips binding.
        /// </summary>
        protected IUiObjective CreateElementByType(ObjectiveType objectiveType)
        {
            IUiObjective createdObject = null;
            switch (objectiveType)
            {
                case ObjectiveType.MapGoal:
                case ObjectiveType.Descriptive:
                case ObjectiveType.Unlock:
                    createdObject = Game.currentGame.gameMenu.GetObjectivePanel().CreateObjective();
                    break;

                case ObjectiveType.MapRequirement:
                    createdObject = Game.currentGame.gameMenu.GetObjectivePanel().CreateRequirement();
                    break;

                case ObjectiveType.Highscore:
                    createdObject = Game.currentGame.gameMenu.GetObjectivePanel().CreateHighscore();
                    break;

                case ObjectiveType.Quest:
                    // A hidden quest gets a panel entry only once it is completed.
                    if (!IsHidden || IsCompleted)
                    {
                        createdObject = QuestPanel.CreateQuest();
                    }
                    break;
            }

            return createdObject;
        }

        public enum ReplacementType
        {
            None,               // No text will be used
            RequiredAmount,     // Will insert the counted amount
            Loca,               // Will replace that text
            /// <summary>
            /// Fills dynamic tags, using the values from an IDynamicLocaTags component on this
            /// object when one is present.
            /// </summary>
            Auto
        }

        public virtual string CreateDescription()
        {
            string description = LocaDB.Get(descriptionID, Settings.CurrentSettings.currentLanguage);
            description = InsertText(description, dynamicDesciptionLocaID, descriptionReplacement);
            return description;
        }

        public virtual string CreateTitle()
        {
            string title = LocaDB.Get(titleID, Settings.CurrentSettings.currentLanguage);
            title = InsertText(title, dynamicTitleLocaID, titleReplacement);
            return title;
        }

        /// <summary>
        /// Example: with RequiredAmount and a counter whose RequiredAmount is 5, the custom
        /// placeholder becomes "5" and ReplaceDynamicTags then runs without extra tags.
        /// RequiredAmount needs objectiveCounter to be set.
        /// </summary>
        string InsertText(string text, string replaceLocaID, ReplacementType type)
        {
            if (type == ReplacementType.None)
            {
                return text;
            }
            else if (type == ReplacementType.Auto)
            {
                // ObjectiveCounter implements IDynamicLocaTags, so a counter on this object
                // supplies its required amount as a dynamic value tag.
                IDynamicLocaTags dynamicLocaTags = GetComponent<IDynamicLocaTags>();
                if (dynamicLocaTags != null)
                {
                    text = LocaTags.ReplaceDynamicTags(text, dynamicLocaTags.GetLocaTags());
                }
                else
                {
                    text = LocaTags.ReplaceDynamicTags(text);
                }
            }
            else
            {
                string replaceText = string.Empty;
                if (type == ReplacementType.RequiredAmount)
                {
                    replaceText = objectiveCounter.RequiredAmount.ToString();
                }
                else if (type == ReplacementType.Loca)
                {
                    replaceText = LocaDB.Get(replaceLocaID, Settings.CurrentSettings.currentLanguage);
                }
                text = LocaTags.ReplaceWithCustomText(text, replaceText);
                text = LocaTags.ReplaceDynamicTags(text);
            }

            return text;
        }
    }
}
