/*
 * Panel that starts a blank challenge. Opening it runs the open callback and disables keyboard
 * actions until it closes, and choosing generate closes it and passes a fresh ChallengeData to the
 * generate callback.
 */
using System;
using SelviNia.Gameplay;
using SelviNia.UI;

namespace SelviNia.Challenges
{
    public class GenerateChallengePanel : Panel
    {
        public Action<ChallengeData, Action> onGenerate;
        
        private Action onOpen;

        private DialogPanel dialogPanel;
        
        public void ActivateContent(bool activate)
        {
            base.ActivateContent(activate);
            if (activate)
            {
                onOpen?.Invoke();
            }

            // Keyboard actions stay disabled exactly while the panel is open through this method,
            // and closing it through this method re-enables them.
            Settings.CurrentSettings.keyboardActionsDisabled = activate;
        }

        public void Initialize(DialogPanel dialogPanel, Action<ChallengeData, Action> onGenerate = null, Action onOpen = null)
        {
            this.dialogPanel = dialogPanel;
            this.onGenerate = onGenerate;
            this.onOpen = onOpen;
        }

        public void SelectGenerate()
        {
            ActivateContent(false);
            // No completion callback is passed, so the receiver gets null for it.
            onGenerate?.Invoke(new ChallengeData(), null);
        }
    }
}
