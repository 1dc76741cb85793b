using System.Net;

namespace Assets.Race_Hub_Scripts.Services.Helpers
{
    /// <summary>
    /// Network values shared by the UDP receive and forward set-up.
    /// </summary>
    public static class Network
    {
        /// <summary>
        /// Ports a sim may be received on or forwarded to: the registered and dynamic ports, bounds
        /// included.
        /// </summary>
        public static readonly (int Min, int Max) simPortRange = (1024, 65535);

        /// <summary>
        /// This machine, as a forward target.
        /// </summary>
        public const string localIP_Str = "127.0.0.1";

        /// <summary>
        /// The address written in ip, or null when it is not an IP address.
        /// </summary>
        public static IPAddress GetValid_IP(string ip)
        {
            return IPAddress.TryParse(ip?.Trim() ?? "", out IPAddress address) ? address : null;
        }
    }
}
