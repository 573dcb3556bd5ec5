/*
 * Counts how many times the main menu's multiplayer panel is opened, and can only be created while
 * the main menu scene is active. GetCurrentValue is edge-triggered: increasedCount lets each
 * opening add one step, and closing the panel re-arms it.
 */
using SelviNia.UI;
using SelviNia.Utilities;
using UnityEngine.SceneManagement;

namespace SelviNia.Objectives
{
    public class OpenMultiplayerScreenCounter : ObjectiveCounter
    {
        MainMenu mainMenu;

        bool increasedCount;

        public override bool CanCreate()
        {
            string currentScene = SceneManager.GetActiveScene().name;
            string mainScreenName = SceneLoader.GetSceneName(SceneLoader.Scene.MainMenu);

            if (currentScene == mainScreenName)
                return true;

            return false;
        }

        public override ObjectiveCounter Initialize()
        {
            mainMenu = UnityEngine.Object.FindObjectOfType<MainMenu>();
            return base.Initialize();
        }

        protected override int GetCurrentValue()
        {
            // If no MainMenu was found during Initialize, progress stays unchanged.
            if (mainMenu == null)
                return Progress;

            if(Progress > LastValue)
            {
                LastValue = Progress;
            }

            // Example: with Progress 4 and the panel just opened, this returns 5; later calls
            // return Progress until the panel is closed and opened again.
            if(mainMenu.GetMultiplayerPanel().isActive && !increasedCount)
            {
                increasedCount = true;
                return Progress + 1;
            }
            else if(!mainMenu.GetMultiplayerPanel().isActive && increasedCount)
            {
                increasedCount = false;
            }

            return Progress;
        }
    }
}
