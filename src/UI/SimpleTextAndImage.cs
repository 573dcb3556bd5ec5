/*
 * Shows a localized text and an image, and keeps the listed layout transforms in step with the
 * content by rebuilding them once on Start and again after each text change.
 */
using System.Collections;
using System.Collections.Generic;
using SelviNia.Loca;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class SimpleTextAndImage : MonoBehaviour
    {
        [SerializeField]
        private TMPLocalization locatext = null;
        [SerializeField]
        private Image image = null;

        [Header("Layout")]
        [SerializeField, Tooltip("Will be rebuild in this exact order!")]
        protected List<RectTransform> forcedRebuildTransforms = new List<RectTransform>();

        void Start()
        {
            RebuildLayout();
        }

        /// <summary>
        /// The rebuild waits until the end of the frame so that it runs after the new text is
        /// applied. A coroutine can't start on an inactive object, so an inactive one skips the
        /// rebuild.
        /// </summary>
        public void SetLoca(string locaId)
        {
            if (locatext != null)
            {
                locatext.SetLoca(locaId);
                if (gameObject.activeInHierarchy)
                    StartCoroutine(RebuildLayoutAtEndOfFrameCoroutine());
            }
        }

        public void SetImage(Sprite sprite)
        {
            if (image != null)
                image.sprite = sprite;
        }

        private IEnumerator RebuildLayoutAtEndOfFrameCoroutine()
        {
            yield return new WaitForEndOfFrame();
            RebuildLayout();
        }

        /// <summary>
        /// The transforms are rebuilt in list order.
        /// </summary>
        protected void RebuildLayout()
        {
            Helper.ForceRebuildLayouts(forcedRebuildTransforms);
        }
    }
}
