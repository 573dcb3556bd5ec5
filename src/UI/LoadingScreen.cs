using System;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.UI
{
    /// <summary>
    /// The loading screen. It is created once per run and kept across scenes; it is shown while a
    /// scene loads and hidden (<see cref="DestroyScreen"/>) when the scene is ready.
    /// </summary>
    public class LoadingScreen : MonoBehaviour
    {
        public enum ProgressDescriptionType
        {
            LoadScene,
            GenerateMap,
            PlantTrees,
            PlaceSeaStar,
            DealCards
        }

        public static Action onComplete;

        private static LoadingScreen instance;

        private SceneLoader.Scene scene;
        private bool active;
        private ProgressDescriptionType progress;

        public static bool Exists => instance != null;

        public static bool IsActive()
        {
            return Exists && instance.active;
        }

        public static void Create(SceneLoader.Scene scene, string name)
        {
            if (Exists) return;

            GameObject screen = new GameObject("Loading Screen " + name);
            DontDestroyOnLoad(screen);
            instance = screen.AddComponent<LoadingScreen>();
            instance.scene = scene;
            Show();
        }

        public static void Show()
        {
            if (!Exists) return;

            instance.active = true;
            UpdateProgress(ProgressDescriptionType.LoadScene);
        }

        public static void UpdateProgress(ProgressDescriptionType progress)
        {
            if (!IsActive()) return;

            instance.progress = progress;
            Debug.LogFormat("LOADING SCREEN: {0}", progress);
        }

        /// <summary>
        /// Hides the screen and tells the listeners that loading is complete.
        /// </summary>
        public static void DestroyScreen()
        {
            if (!IsActive()) return;

            instance.active = false;
            onComplete?.Invoke();
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
