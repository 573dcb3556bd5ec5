// Stand-in for Mirror (networking library): NetworkIdentity and NetworkBehaviour for one process, without a weaver. Not the real library.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        public uint netId { get; internal set; }
        public bool isServer { get; internal set; }
        public bool isClient { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        public bool isClientOnly => isClient && !isServer;
        public NetworkConnectionToClient connectionToClient { get; internal set; }
        public NetworkConnection connectionToServer { get; internal set; }
        internal bool destroyCalled;

        private void Invoke(Action<NetworkBehaviour> callback)
        {
            foreach (NetworkBehaviour behaviour in GetComponents<NetworkBehaviour>())
            {
                try
                {
                    callback(behaviour);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal void InvokeStartServer() => Invoke(b => b.OnStartServer());
        internal void InvokeStopServer() => Invoke(b => b.OnStopServer());
        internal void InvokeStartClient() => Invoke(b => b.OnStartClient());
        internal void InvokeStopClient() => Invoke(b => b.OnStopClient());
        internal void InvokeStartLocalPlayer() => Invoke(b => b.OnStartLocalPlayer());

        // Destroyed by the engine (Object.Destroy, scene unload) while still spawned: the server lets it go.
        private void OnDestroy()
        {
            if (!destroyCalled && netId != 0)
            {
                NetworkServer.DestroyObject(this, false);
            }
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        private NetworkIdentity identity;
        private ulong syncVarHookGuard;

        public NetworkIdentity netIdentity
        {
            get
            {
                if (identity == null)
                {
                    identity = GetComponent<NetworkIdentity>();
                }
                return identity;
            }
        }

        public bool isServer => netIdentity != null && netIdentity.isServer;
        public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
        public bool isClientOnly => netIdentity != null && netIdentity.isClientOnly;
        public NetworkConnectionToClient connectionToClient => netIdentity != null ? netIdentity.connectionToClient : null;
        public NetworkConnection connectionToServer => netIdentity != null ? netIdentity.connectionToServer : null;

        public ulong syncVarDirtyBits { get; protected set; }

        public void SetSyncVarDirtyBit(ulong dirtyBit)
        {
            syncVarDirtyBits |= dirtyBit;
        }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartLocalPlayer() { }

        // SyncVar setter as the weaver calls it. All clients share this process's objects, so a change reaches
        // them at once: the hook runs when a client is active, never re-entered for the same variable.
        protected void GeneratedSyncVarSetter<T>(T value, ref T field, ulong dirtyBit, Action<T, T> OnChanged)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            T oldValue = field;
            field = value;
            SetSyncVarDirtyBit(dirtyBit);
            // The hook runs here whenever a client is active, so a client-only process gets it
            // straight from the setter; Mirror runs the hook from this setter only in host mode,
            // and other clients get it when the changed value reaches them over the network.
            if (OnChanged != null && NetworkClient.active && (syncVarHookGuard & dirtyBit) == 0)
            {
                syncVarHookGuard |= dirtyBit;
                try
                {
                    OnChanged(oldValue, value);
                }
                finally
                {
                    syncVarHookGuard &= ~dirtyBit;
                }
            }
        }
    }
}
