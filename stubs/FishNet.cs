// Stand-in for the FishNet networking library, not FishNet itself: one host that is server and
// client at once, with no transport.
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Managing.Server;
using UnityEngine;

namespace FishNet
{
    public static class InstanceFinder
    {
        public static ServerManager ServerManager { get; } = new ServerManager();
    }
}

namespace FishNet.Managing.Server
{
    public class ServerManager
    {
        /// Each NetworkBehaviour on the object becomes server-initialized and starts on the
        /// server, then on the client.
        public void Spawn(GameObject go, NetworkConnection owner = null)
        {
            FishNet.Object.NetworkBehaviour[] all = go.transform.GetComponentsInChildren<FishNet.Object.NetworkBehaviour>(true);
            foreach (FishNet.Object.NetworkBehaviour nb in all)
            {
                nb.IsServerInitialized = true;
                nb.OnStartServer();
            }
            foreach (FishNet.Object.NetworkBehaviour nb in all) nb.OnStartClient();
        }
    }
}

namespace FishNet.Connection
{
    public class NetworkConnection { }
}

namespace FishNet.Object
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsServerInitialized { get; internal set; }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
    }
}

namespace FishNet.Object.Synchronizing
{
    public delegate void SyncVarChanged<T>(T prev, T next, bool asServer);

    public class SyncVar<T>
    {
        T _value;

        public event SyncVarChanged<T> OnChange;

        public SyncVar(T value) => _value = value;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(value, _value)) return;
                T prev = _value;
                _value = value;
                OnChange?.Invoke(prev, value, true);
            }
        }
    }
}
