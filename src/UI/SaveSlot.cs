/*
 * Represents one save entry: it stores a path, shows a label, and passes that path to the load or
 * delete callback when one of those actions is selected.
 */
using System;
using TMPro;
using UnityEngine;

namespace SelviNia.UI
{
    public class SaveSlot : MonoBehaviour
    {
        public string path = "";
        [SerializeField]
        private TextMeshProUGUI textLabel = null;

        public Action<string> onLoad;
        public Action<string> onDelete;

        /// <summary>
        /// Callbacks are added with +=, so calling Initialize again on the same slot keeps the
        /// earlier callbacks and both fire. A null label falls back to the path.
        /// </summary>
        public void Initialize(string path, string label = null, Action<string> onLoad = null, Action<string> onDelete = null, bool interactible = true)
        {
            this.onLoad += onLoad;
            this.onDelete += onDelete;
            this.path = path;

            SetLabel(label != null ? label : path);
        }

        public void SetLabel(string label)
        {
            textLabel.text = label;
        }

        public void SelectLoad()
        {
            onLoad?.Invoke(path);
        }

        public void SelectDelete()
        {
            onDelete?.Invoke(path);
        }
    }
}
