/*
 * The Windows routing table (GetIpForwardTable in iphlpapi.dll) read into managed rows. Only the
 * destination, mask and next hop that NetworkBrowser.EnumeraRotas reads are named; a row is the
 * 56 bytes of MIB_IPFORWARDROW.
 */
using System;
using System.Runtime.InteropServices;

namespace SelsaTro.QUAVOTO.MLib
{
    internal static class NativeMethods
    {
        [StructLayout(LayoutKind.Explicit, Size = 56)]
        public struct MIB_IPFORWARDROW
        {
            [FieldOffset(0)] public uint dwForwardDest;
            [FieldOffset(4)] public uint dwForwardMask;
            [FieldOffset(12)] public uint dwForwardNextHop;
        }

        public struct IPForwardTable
        {
            public MIB_IPFORWARDROW[] Table;
        }

        [DllImport("iphlpapi.dll")]
        public static extern int GetIpForwardTable(IntPtr pIpForwardTable, ref int pdwSize, bool bOrder);

        public static IPForwardTable ReadIPForwardTable(IntPtr buffer)
        {
            // The table starts with its row count, and the rows follow it.
            int linhas = Marshal.ReadInt32(buffer);
            int tamanho = Marshal.SizeOf(typeof(MIB_IPFORWARDROW));
            var tabela = new IPForwardTable { Table = new MIB_IPFORWARDROW[linhas] };
            for (int i = 0; i < linhas; i++)
                tabela.Table[i] = (MIB_IPFORWARDROW)Marshal.PtrToStructure(IntPtr.Add(buffer, 4 + i * tamanho), typeof(MIB_IPFORWARDROW));
            return tabela;
        }
    }
}
