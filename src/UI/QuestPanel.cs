using SelviNia.Objectives;
using UnityEngine;

namespace SelviNia.UI
{
    /// <summary>
    /// In-game list of the running quests. Quest objectives create their entries through the
    /// static CreateQuest; the panel stays hidden until the first entry exists.
    /// </summary>
    public class QuestPanel : Panel
    {
        [SerializeField] private GameObject questPrefab;
        [SerializeField] private Transform questContainer;

        private static QuestPanel instance;

        private static QuestPanel Instance
        {
            get
            {
                if (instance == null)
                    instance = FindObjectOfType<QuestPanel>(true);
                return instance;
            }
        }

        private void Awake()
        {
            instance = this;
            ActivateContent(false, tryUseHook: false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (instance == this)
                instance = null;
        }

        /// <summary>
        /// Returns null when no quest panel is loaded; the objective then has no entry.
        /// </summary>
        public static IUiObjective CreateQuest()
        {
            QuestPanel panel = Instance;
            if (panel == null || panel.questPrefab == null)
                return null;

            GameObject go = Instantiate(panel.questPrefab, panel.questContainer);
            go.SetActive(true);
            if (!panel.isActive)
                panel.ActivateContent(true, tryUseHook: false);
            panel.RebuildLayout();
            return go.GetComponent<IUiObjective>();
        }
    }
}
