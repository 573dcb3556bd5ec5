using TMPro;
using UnityEngine;

namespace SelviNia.UI
{
    /// <summary>
    /// Raises the field to at least limit. For example, with limit 30, an entry of 12 becomes 30
    /// and 45 stays 45.
    /// </summary>
    public class InputFieldLimiter : MonoBehaviour
    {
        [SerializeField] int limit = 30;
        [SerializeField] TMP_InputField inputField;

        public void SetValue()
        {
            if (inputField != null)
            {
                // Text that is not a valid int, for example "abc", "-" or a number too large,
                // is replaced with limit.
                if (string.IsNullOrEmpty(inputField.text) || !int.TryParse(inputField.text, out int value) || value < limit)
                {
                    inputField.text = limit.ToString();
                }
            }
        }
    }
}
