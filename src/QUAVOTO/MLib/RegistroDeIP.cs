/*
 * Holds one IPv4 address with its subnet mask, as built by IPPreferencial.
 */
using System.Net;

namespace SelsaTro.QUAVOTO.MLib
{
    public class RegistroDeIP
    {
        public IPAddress ip;
        public IPAddress mascara;
    }
}
