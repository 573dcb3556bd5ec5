using System;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace SelviNia.Utilities
{
    /// <summary>
    /// Loads the game's scenes by their enum value; the scene of a value is named like the value.
    /// </summary>
    public static class SceneLoader
    {
        public enum Scene
        {
            Bootstrap,
            MainMenu,
            GameplayScene,
            MapEditor,
            ChallengeMapEditor
        }

        public static string GetSceneName(Scene scene)
        {
            return scene.ToString();
        }

        public static Scene GetSceneByName(string sceneName)
        {
            return (Scene)Enum.Parse(typeof(Scene), sceneName);
        }

        public static bool IsSceneLoaded(Scene scene)
        {
            return SceneManager.GetSceneByName(GetSceneName(scene)).isLoaded;
        }

        /// <summary>
        /// Loads the scene in place of the current one; the callback runs once it is loaded.
        /// </summary>
        public static AsyncOperationHandle<SceneInstance> LoadAddressableSceneStatic(Scene scene, Action callback = null)
        {
            AsyncOperationHandle<SceneInstance> handle = Addressables.LoadSceneAsync(GetSceneName(scene), LoadSceneMode.Single);
            if (callback != null)
            {
                handle.Completed += (loaded) => callback();
            }
            return handle;
        }

        /// <summary>
        /// Loads the scene through the scene manager, additively or in place of the current one.
        /// </summary>
        public static void LoadScene(Scene scene, bool additive, bool async)
        {
            LoadSceneMode mode = additive ? LoadSceneMode.Additive : LoadSceneMode.Single;
            if (async)
            {
                SceneManager.LoadSceneAsync(GetSceneName(scene), mode);
            }
            else
            {
                SceneManager.LoadScene(GetSceneName(scene), mode);
            }
        }
    }
}
