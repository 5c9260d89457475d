using System;

namespace Netrunner.Protocol
{
    /// <summary>
    /// Server sends this message to inform client of server version info.
    /// </summary>
    public class ConnectionInfoMessage
    {
        /// <summary>
        /// Arbitrary ID assigned by Server to tell clients apart.
        /// </summary>
        public int ClientId;
        /// <summary>
        /// Denotes what version of the Server the Client is connected to.
        /// Clients should check this against their own known version to warn users that they are incompatible with the server
        /// </summary>
        public Version ServerVersion;
    }
}
