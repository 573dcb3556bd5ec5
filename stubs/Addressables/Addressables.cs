// Stand-in for the Addressables package: scene and asset loads handed on to the engine stand-in's SceneManager and Resources. Not the real package.
using System;
using System.Collections;
using System.IO;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None = 0, Succeeded = 1, Failed = 2 }

    // The shared state behind a handle: done flag, result and the completion callbacks.
    internal sealed class AddressableOperation
    {
        public object result;
        public AsyncOperationStatus status;
        public bool done;
        public event Action<AddressableOperation> completed;

        public void Finish(object r, AsyncOperationStatus s)
        {
            if (done) return;
            result = r;
            status = s;
            done = true;
            if (completed != null)
                foreach (Action<AddressableOperation> h in completed.GetInvocationList())
                {
                    try { h(this); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            completed = null;
        }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal AddressableOperation m_Op;

        internal AsyncOperationHandle(AddressableOperation op) { m_Op = op; }

        public bool IsDone => m_Op != null && m_Op.done;
        public bool IsValid() => m_Op != null;
        public AsyncOperationStatus Status => m_Op?.status ?? AsyncOperationStatus.None;
        public TObject Result => m_Op != null && m_Op.result is TObject t ? t : default(TObject);

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                AsyncOperationHandle<TObject> self = this;
                if (m_Op.done) value(self);
                else m_Op.completed += _ => value(self);
            }
            // Removing a handler does nothing in this stub, so a subscribed callback still runs on
            // completion, unlike the Addressables package, where removing it from Completed stops
            // it from being called.
            remove { }
        }

        // Outside a frame, runs frames until the operation is done (a scene load takes a few).
        public TObject WaitForCompletion()
        {
            AddressableOperation op = m_Op;
            if (op != null && !op.done && !EngineLoop.IsRunningFrame) EngineLoop.RunUntil(() => op.done);
            return Result;
        }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        internal Scene m_Scene;

        public Scene Scene => m_Scene;
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        // A scene's key is its registered name, or a path ending in it (".unity" allowed).
        static string SceneName(object key)
        {
            string s = key?.ToString() ?? "";
            if (s.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)) s = Path.GetFileNameWithoutExtension(s);
            if (!SceneManager.IsRegistered(s) && s.Contains("/")) s = s.Substring(s.LastIndexOf('/') + 1);
            return s;
        }

        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key) => LoadSceneAsync(key, LoadSceneMode.Single);

        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode)
        {
            AddressableOperation op = new AddressableOperation();
            string name = SceneName(key);
            if (!SceneManager.IsRegistered(name))
            {
                Debug.LogException(new InvalidKeyException(key));
                op.Finish(default(SceneInstance), AsyncOperationStatus.Failed);
                return new AsyncOperationHandle<SceneInstance>(op);
            }
            AsyncOperation load = SceneManager.LoadSceneAsync(name, loadMode);
            load.completed += _ => op.Finish(new SceneInstance { m_Scene = SceneManager.GetSceneByName(name) }, AsyncOperationStatus.Succeeded);
            return new AsyncOperationHandle<SceneInstance>(op);
        }

        // Assets come from Resources: by the key as a path without extension, else by its file name; done at once.
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            AddressableOperation op = new AddressableOperation();
            string path = Path.ChangeExtension(key?.ToString() ?? "", null);
            Type type = typeof(Object).IsAssignableFrom(typeof(TObject)) ? typeof(TObject) : typeof(Object);
            Object asset = Resources.Load(path, type) ?? Resources.Load(Path.GetFileName(path), type);
            if (asset is TObject t) op.Finish(t, AsyncOperationStatus.Succeeded);
            else
            {
                Debug.LogException(new InvalidKeyException(key));
                op.Finish(default(TObject), AsyncOperationStatus.Failed);
            }
            return new AsyncOperationHandle<TObject>(op);
        }
    }

    public class InvalidKeyException : Exception
    {
        public object Key { get; }
        public InvalidKeyException(object key) : base("InvalidKeyException: no asset or scene for Key=" + key) { Key = key; }
    }
}
