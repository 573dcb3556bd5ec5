
/*
 * Shows, hides or toggles the tutorial content through the panel's content activation.
 */
namespace SelviNia.UI
{
    public class TutorialPanel : Panel
    {
        public void ShowTutorial(bool show = true)
        {
            ActivateContent(show, null, true);
        }

        public void TriggerTutorial()
        {
            ActivateContent(!isActive, null, true);
        }
    }
}
