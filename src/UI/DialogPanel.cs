/*
 * Shows a dialog in one of three forms (yes/no, ok, or text input) and reports the pressed button
 * and the input field's text to a callback supplied by the caller. Callers go through the static
 * Instance and one of the Show methods. ShowDialog sets which buttons are visible, prepares the
 * input field, resets the button labels to their defaults, fills in the heading and body, stores
 * the callback and then activates the panel content. The listeners wired in Start send every click
 * through OnClick, which can hide the panel before invoking the stored callback and the serialized
 * onButtonSelect event.
 */
using System;
using MyBox;
using SelviNia.Loca;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class DialogPanel : Panel
    {
        [SerializeField] private bool hideOnButtonSelect = true;
        [SerializeField] private TMPLocalization heading;
        [SerializeField] private TMPLocalization text;
        [SerializeField] private TMPLocalization negative;
        [SerializeField] private TMPLocalization positive;
        [SerializeField] private TMPLocalization okay;
        [SerializeField] private string yesLoca = "ui_yes";
        [SerializeField] private string noLoca = "ui_no";
        [SerializeField] private string okLoca = "ui_okay";
        [SerializeField] private Transform inputContainer;
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private Button negativeButton;
        [SerializeField] private Button positiveButton;
        [SerializeField] private Button okButton;
        [SerializeField] private UnityEvent onButtonSelect;
        /// <summary>
        /// Only OnValidate reads this, to preview button visibility in the editor; the type
        /// parameter of ShowDialog never changes it.
        /// </summary>
        [SerializeField] private DialogType type;

        /// <summary>
        /// Every ShowDialog call replaces this. A click does not clear it, so it stays set until
        /// the next ShowDialog.
        /// </summary>
        Action<DialogOption, string> callback;
        
        static DialogPanel instance;
        
        /// <summary>
        /// Searches the scene when Awake hasn't run yet or the last instance was destroyed, and
        /// returns null if the scene has no DialogPanel.
        /// </summary>
        public static DialogPanel Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<DialogPanel>();
                }

                return instance;
            }
        }

        public void Awake()
        {
            instance = this;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            instance = null;
        }

        private void OnValidate()
        {
            UpdateButtonVisibility(type);
        }

        public override void Start()
        {
            base.Start();
            negativeButton.onClick.AddListener(() => OnClick(DialogOption.Negative));
            positiveButton.onClick.AddListener(() => OnClick(DialogOption.Positive));
            okButton.onClick.AddListener(()       => OnClick(DialogOption.Ok));
        }
        
        /// <summary>
        /// The labels are overridden after ShowDialog because ShowDialog resets both buttons to the
        /// default yes/no keys.
        /// </summary>
        public void ShowYesNoDialog(string headingLoca, string textLoca, string overrideNegativeLoca, string overridePositiveLoca, Action<DialogOption, string> callback = null, bool show = true)
        {
            ShowDialog(DialogType.YesNo, headingLoca, textLoca, callback, show);
            negative.SetLoca(overrideNegativeLoca);
            positive.SetLoca(overridePositiveLoca);
        }
        public void ShowInputDialog(string headingLoca, string textLoca, string overrideNegativeLoca, string overridePositiveLoca, Action<DialogOption, string> callback = null, bool show = true, string inputText = "")
        {
            ShowDialog(DialogType.Input, headingLoca, textLoca, callback, show, inputText);
            negative.SetLoca(overrideNegativeLoca);
            positive.SetLoca(overridePositiveLoca);
        }

        public void ShowOkDialog(string headingLoca, string textLoca, string overrideOkLoca, Action<DialogOption, string> callback = null, bool show = true)
        {
            ShowDialog(DialogType.Ok, headingLoca, textLoca, callback, show, "");
            okay.SetLoca(overrideOkLoca);
        }
        
        public void ShowDialog(DialogType type, string headingLoca, string textLoca, Action<DialogOption, string> callback = null, bool show = true, string inputText = "")
        {
            UpdateButtonVisibility(type);
            UpdateInputField(type, inputText);
            
            negative.SetLoca(noLoca);
            positive.SetLoca(yesLoca);
            okay.SetLoca(okLoca);
            
            heading.SetLoca(headingLoca);
            text.SetLoca(textLoca);

            this.callback = callback;
            
            ShowDialog(show);
        }

        void UpdateButtonVisibility(DialogType type)
        {
            negativeButton.gameObject.SetActive(type == DialogType.YesNo || type == DialogType.Input);
            positiveButton.gameObject.SetActive(type == DialogType.YesNo || type == DialogType.Input);
            okButton.gameObject.SetActive(type == DialogType.Ok);
        }
        
        void UpdateInputField(DialogType type, string text = "")
        {
            inputField.text = text;
            // Removing the validator added by an earlier Input dialog keeps listeners from piling
            // up across calls.
            inputField.onValueChanged.RemoveAllListeners();
            
            inputContainer.gameObject.SetActive(type == DialogType.Input);
            // Example: an Input dialog opened with inputText "" starts with the positive button
            // disabled until the user types; every other type leaves the button enabled.
            positiveButton.interactable = type != DialogType.Input || !string.IsNullOrEmpty(text);

            if (type == DialogType.Input)
            {
                inputField.onValueChanged.AddListener(ValidateInputButton);
            }
        }

        void ValidateInputButton(string value)
        {
            positiveButton.interactable = !string.IsNullOrEmpty(value);
        }

        public void ShowDialog(bool show = true)
        {
            ActivateContent(show);
        }

        void OnClick(DialogOption option)
        {
            // The panel is hidden before the callback runs, so a callback that opens a new dialog
            // isn't hidden straight away.
            if (hideOnButtonSelect)
            {
                ActivateContent(false);
            }
            
            // For dialogs without input, UpdateInputField emptied the field, so the callback
            // receives an empty string.
            callback?.Invoke(option, inputField.text);
            onButtonSelect?.Invoke();
        }
    }
}
