/*
 * Component on a prefab hint's spawned UI: it sets the two localized texts, and its OnContinue
 * advances the global hint queue just as the tooltip's continue button does.
 */
using SelviNia.Loca;
using UnityEngine;
#pragma warning disable
namespace SelviNia.HintSystem
{
    public class PrefabHintHelper : MonoBehaviour
    {
        [SerializeField] private TMPLocalization titleLocalization;
        [SerializeField] private TMPLocalization textLocalization;

        public void SetText(string titleID, string textID)
        {
            titleLocalization.SetLoca(titleID);
            textLocalization.SetLoca(textID);
        }
        public void OnContinue()
        {
            GlobalHintManager.OnContinue();
        }
    }
}
#pragma warning restore
