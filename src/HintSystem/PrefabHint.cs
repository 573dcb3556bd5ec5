/*
 * Hint that spawns its own prefab UI under the game menu when triggered, fills in its localized
 * texts, and destroys that instance when the hint completes.
 */
using SelviNia.Gameplay;
using UnityEngine;
#pragma warning disable
namespace SelviNia.HintSystem
{
    public class PrefabHint : Hint
    {
        [SerializeField] private string titleLocaID = string.Empty;
        [SerializeField] private string textLocaID = string.Empty;
        [SerializeField] private GameObject hintPrefab;
        private PrefabHintHelper hint;

        /// <summary>
        /// Subscribes its trigger and complete actions before announcing that initialization is
        /// complete.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            
            this.onTrigger += TriggerAction;
            this.onComplete += CompleteAction;
            
            onInitializationComplete?.Invoke();
        }

        private void TriggerAction()
        {
            // Needs a running game, since the instance is parented to the current game's menu.
            hint = Instantiate(hintPrefab, Game.currentGame.gameMenu.transform).GetComponent<PrefabHintHelper>();
            hint.SetText(titleLocaID, textLocaID);
        }

        private void CompleteAction()
        {
            if (hint != null)
            {
                Destroy(hint.gameObject);
            }
        }
    }
}
#pragma warning restore
