/*
 * IPv4 conversions used by the network scan: a dotted mask to its prefix length, and an address
 * held as a number (first octet in the high byte) back to dotted text.
 */
using System.Net;

namespace SelsaTro.QUAVOTO.MLib
{
    public static class IpHelpers
    {
        internal static uint ToUInt(string ip)
        {
            byte[] octetos = IPAddress.Parse(ip).GetAddressBytes();
            return ((uint)octetos[0] << 24) | ((uint)octetos[1] << 16) | ((uint)octetos[2] << 8) | octetos[3];
        }

        public static string ToIpString(uint ip)
        {
            return $"{ip >> 24}.{(ip >> 16) & 255}.{(ip >> 8) & 255}.{ip & 255}";
        }

        public static int MaskToCidr(string mascara)
        {
            // Counts the set bits, so "255.255.255.0" gives 24.
            uint valor = ToUInt(mascara);
            int cidr = 0;
            for (; valor != 0; valor <<= 1)
                cidr += (int)(valor >> 31);
            return cidr;
        }
    }
}
