// Stand-in for Mirror (networking library): connections. All connections live in this process; nothing goes over a wire.
namespace Mirror
{
    public abstract class NetworkConnection
    {
        public readonly int connectionId;
        internal bool isReady;
        internal NetworkIdentity identity;

        protected NetworkConnection(int connectionId)
        {
            this.connectionId = connectionId;
        }

        public abstract void Disconnect();

        public override string ToString() => $"connection({connectionId})";
    }

    // Server side of a client's connection. The host's own client has id 0; in-process clients get 1, 2, ...
    public class NetworkConnectionToClient : NetworkConnection
    {
        internal bool isLocalClient;

        public NetworkConnectionToClient(int networkConnectionId) : base(networkConnectionId)
        {
        }

        public override void Disconnect()
        {
            if (isLocalClient)
            {
                NetworkClient.Disconnect();
            }
            else
            {
                NetworkServer.OnClientDisconnected(this);
            }
        }
    }

    // Client side of the connection to the server (only the host's own client exists in this process).
    public class NetworkConnectionToServer : NetworkConnection
    {
        public NetworkConnectionToServer() : base(0)
        {
        }

        public override void Disconnect()
        {
            NetworkClient.Disconnect();
        }
    }
}
