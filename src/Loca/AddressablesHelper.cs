using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace SelviNia.AddressableUtilities
{
    /// <summary>
    /// Synchronous loads of addressable assets, for data needed before the first scene.
    /// </summary>
    public static class AddressablesHelper
    {
        /// <summary>
        /// Loads the text asset and waits for it: the text goes to handleComplete, or an empty
        /// text to handleException when the asset cannot be loaded.
        /// </summary>
        public static void SyncLoadingTextAsset(string key, Action<string> handleComplete, Action<string> handleException)
        {
            TextAsset textAsset = null;
            try
            {
                AsyncOperationHandle<TextAsset> handle = Addressables.LoadAssetAsync<TextAsset>(key);
                textAsset = handle.WaitForCompletion();
            }
            catch (Exception e)
            {
                Debug.LogError("Could not load " + key + ": " + e.Message);
            }

            if (textAsset == null)
            {
                Debug.LogError("Text asset not found: " + key);
                handleException?.Invoke(string.Empty);
                return;
            }
            handleComplete?.Invoke(textAsset.text);
        }
    }
}
