// Stand-in for TextMeshPro: text components, input field, dropdown, link lookup. They keep their values and raise their events; nothing is drawn. Not the real package.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0x0,
        Bold = 0x1,
        Italic = 0x2,
        Underline = 0x4,
        LowerCase = 0x8,
        UpperCase = 0x10,
        SmallCaps = 0x20,
        Strikethrough = 0x40,
        Superscript = 0x80,
        Subscript = 0x100,
        Highlight = 0x200
    }

    // A <link="id">text</link> of a text: where its id and its text are.
    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string linkId;
        internal string linkText;

        public string GetLinkID() => linkId ?? string.Empty;
        public string GetLinkText() => linkText ?? string.Empty;
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];

        public TMP_TextInfo(TMP_Text textComponent)
        {
            this.textComponent = textComponent;
        }
    }

    // The text and its style. textInfo is worked out from the text: the count of visible
    // characters (rich-text tags left out) and the links.
    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex s_Tag = new Regex("<[^<>]*>", RegexOptions.Compiled);
        private static readonly Regex s_Link = new Regex("<link=\"?([^\">]*)\"?>(.*?)</link>", RegexOptions.Compiled | RegexOptions.Singleline);

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        private TMP_TextInfo m_TextInfo;

        public virtual string text
        {
            get => m_text;
            set
            {
                m_text = value ?? string.Empty;
                m_TextInfo = null;
            }
        }

        public FontStyles fontStyle
        {
            get => m_fontStyle;
            set => m_fontStyle = value;
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                // Rebuilt from the markup on the first read after each text change, with no
                // layout; in TextMeshPro, textInfo is filled when the mesh is generated, for
                // example by ForceMeshUpdate.
                if (m_TextInfo == null)
                    m_TextInfo = BuildTextInfo();
                return m_TextInfo;
            }
        }

        public void SetText(string sourceText) => text = sourceText;

        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;

        // "{0}", "{1:2}" (two decimals) ... are replaced by the arguments.
        public void SetText(string sourceText, float arg0, float arg1 = 0f, float arg2 = 0f)
        {
            var args = new[] { arg0, arg1, arg2 };
            text = Regex.Replace(sourceText ?? string.Empty, @"\{(\d)(?::(\d))?\}", m =>
            {
                var index = m.Groups[1].Value[0] - '0';
                if (index > 2)
                    return m.Value;
                var decimals = m.Groups[2].Success ? m.Groups[2].Value[0] - '0' : 0;
                return args[index].ToString("F" + decimals, CultureInfo.InvariantCulture);
            });
        }

        private TMP_TextInfo BuildTextInfo()
        {
            var info = new TMP_TextInfo(this);
            var links = new List<TMP_LinkInfo>();
            var visible = 0;
            var position = 0;
            var source = m_text ?? string.Empty;
            foreach (Match tag in s_Tag.Matches(source))
            {
                visible += tag.Index - position;
                position = tag.Index + tag.Length;
            }
            visible += source.Length - position;
            foreach (Match link in s_Link.Matches(source))
            {
                var before = s_Tag.Replace(source.Substring(0, link.Groups[2].Index), string.Empty).Length;
                var shown = s_Tag.Replace(link.Groups[2].Value, string.Empty);
                links.Add(new TMP_LinkInfo
                {
                    textComponent = this,
                    hashCode = link.Groups[1].Value.GetHashCode(),
                    linkIdFirstCharacterIndex = link.Groups[1].Index,
                    linkIdLength = link.Groups[1].Length,
                    linkTextfirstCharacterIndex = before,
                    linkTextLength = shown.Length,
                    linkId = link.Groups[1].Value,
                    linkText = shown
                });
            }
            info.characterCount = visible;
            info.linkCount = links.Count;
            info.linkInfo = links.ToArray();
            return info;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public static class TMP_TextUtilities
    {
        // The text stands in one line across its rectangle, each visible character an equal share
        // of its width; the point (on the text's plane, camera or not) picks the character under it
        // and the link that holds it. -1 outside the rectangle or where no link is.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (text == null)
                return -1;
            var rect = text.rectTransform.rect;
            // The position is taken as a world point on the text's plane and the camera is
            // ignored, whereas TextMeshPro treats it as a screen position and uses the camera to
            // project it; the character comes from an even split of the width, not from glyph
            // geometry.
            var local = text.rectTransform.InverseTransformPoint(position);
            var info = text.textInfo;
            if (!rect.Contains(local) || info.characterCount == 0)
                return -1;
            var character = (int)((local.x - rect.x) / rect.width * info.characterCount);
            for (var i = 0; i < info.linkCount; i++)
            {
                var link = info.linkInfo[i];
                if (character >= link.linkTextfirstCharacterIndex && character < link.linkTextfirstCharacterIndex + link.linkTextLength)
                    return i;
            }
            return -1;
        }
    }

    // Typing is setting text: a change raises onValueChanged (characterLimit cuts it). The field is
    // focused by ActivateInputField and ends editing (onEndEdit) when deactivated or deselected.
    public class TMP_InputField : Selectable, ISubmitHandler
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        private int m_CaretPosition;
        private bool m_HasFocus;

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public int characterLimit
        {
            get => m_CharacterLimit;
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                SetText(m_Text, true);
            }
        }

        public int caretPosition
        {
            get => m_CaretPosition;
            set => m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length);
        }

        public bool isFocused => m_HasFocus;

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }

        private void SetText(string value, bool sendCallback)
        {
            var input = value ?? string.Empty;
            if (m_CharacterLimit > 0 && input.Length > m_CharacterLimit)
                input = input.Substring(0, m_CharacterLimit);
            if (input == m_Text)
                return;
            m_Text = input;
            if (m_CaretPosition > m_Text.Length)
                m_CaretPosition = m_Text.Length;
            if (sendCallback)
                m_OnValueChanged.Invoke(m_Text);
        }

        /// <summary>
        /// Focus and caret move at once here; TextMeshPro's input field only schedules the
        /// activation for its next update.
        /// </summary>
        public void ActivateInputField()
        {
            if (!isActiveAndEnabled || !IsInteractable())
                return;
            m_HasFocus = true;
            m_CaretPosition = m_Text.Length;
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_HasFocus)
                return;
            m_HasFocus = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        // Enter: submit the text and end editing.
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
                return;
            m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
        }

        protected override void OnDisable()
        {
            m_HasFocus = false;
            base.OnDisable();
        }
    }

    // The chosen option (value) stays within the options; a change raises onValueChanged and
    // shows the option's text in captionText.
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }

            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public TMP_Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }

        public List<OptionData> options
        {
            get => m_Options;
            set
            {
                m_Options = value;
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public int value
        {
            get => m_Value;
            set => SetValue(value, true);
        }

        public void SetValueWithoutNotify(int input)
        {
            SetValue(input, false);
        }

        private void SetValue(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0)
                return;
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
                m_OnValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            var data = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : null;
            if (m_CaptionText != null)
                m_CaptionText.text = data?.text ?? string.Empty;
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (var option in options)
                m_Options.Add(new OptionData(option));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }
}
