/*
 * Registry of UIReferenceHelper anchors that hints use to place tooltips, looked up by UI element
 * type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.HintSystem
{
    public class HintPositionHelper : MonoBehaviour
    {
        [SerializeField] 
        private List<UIReferenceHelper> uiReferenceHelpers = new List<UIReferenceHelper>();

        /// <summary>
        /// Registering the same helper twice keeps a single entry.
        /// </summary>
        public void AddUiReferenceHelper(UIReferenceHelper uIReferenceHelper)
        {
            if (!uiReferenceHelpers.Contains(uIReferenceHelper))
            {
                uiReferenceHelpers.Add(uIReferenceHelper);
            }
        }

        /// <summary>
        /// The first match wins. An unknown type logs an error and retries once with DefaultCenter;
        /// if DefaultCenter is also missing, the error is logged a second time and null is
        /// returned.
        /// </summary>
        public UIReferenceHelper GetUIReferenceHelperByType(UIReferenceHelper.UiElementType type)
        {
            for (int i = 0; i < uiReferenceHelpers.Count; i++)
            {
                if (uiReferenceHelpers[i].GetUiElementType == type)
                {
                    return uiReferenceHelpers[i];
                }
            }

            Debug.LogError("UI Reference Helper does not exist - using default position as fallback");

            if (type == UIReferenceHelper.UiElementType.DefaultCenter)
            {
                return null;
            }

            return GetUIReferenceHelperByType(UIReferenceHelper.UiElementType.DefaultCenter);
        }
    }
}
