/*
 * One IPv4 subnet from an address and its mask: the network address and the hosts between it and
 * the broadcast address, as numbers that IpHelpers.ToIpString turns back into text.
 */
using System.Collections.Generic;

namespace SelsaTro.QUAVOTO.MLib
{
    public class IPSegment
    {
        private readonly uint mascara;

        public uint NetworkAddress { get; }

        /// <summary>
        /// The network and broadcast addresses are not hosts, so a /24 has 254.
        /// </summary>
        public uint NumberOfHosts => ~mascara > 1 ? ~mascara - 1 : 0;

        public IPSegment(string ip, string mascara)
        {
            this.mascara = IpHelpers.ToUInt(mascara);
            NetworkAddress = IpHelpers.ToUInt(ip) & this.mascara;
        }

        public IEnumerable<uint> Hosts()
        {
            for (uint i = 1; i <= NumberOfHosts; i++)
                yield return NetworkAddress + i;
        }
    }
}
