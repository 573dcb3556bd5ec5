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
                // int.Parse throws on non-numeric text, for example "abc" or text with extra
                // spaces.
                if (string.IsNullOrEmpty(inputField.text) || int.Parse(inputField.text) < limit)
                {
                    inputField.text = limit.ToString();
                }
            }
        }
    }
}
