// Stand-in for Mirror transports (Transport, kcp2k.KcpTransport, FizzySteamworks): names and settings only, no sockets.
using UnityEngine;

namespace Mirror
{
    public abstract class Transport : MonoBehaviour
    {
        // The transport the network manager uses; nothing is sent through it in this one-process stand-in.
        public static Transport active;

        public virtual void ServerStop() { }
    }
}

namespace kcp2k
{
    public class KcpTransport : Mirror.Transport
    {
        public ushort Port = 7777;
    }
}

namespace Mirror.FizzySteam
{
    public class FizzySteamworks : Mirror.Transport
    {
    }
}
