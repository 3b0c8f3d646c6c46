/*
 * One routing-table entry filled by EnumeraRotas, with destinoComposto joining the destination and
 * the MaskToCidr value as "destination/value", plus a selecionado flag.
 */
using System;
using System.Net;

namespace SelsaTro.QUAVOTO.MLib
{
    public class RegistroDeRota
    { 
        public IPAddress destino { get; set; }
        public IPAddress mascara { get; set; }
        public IPAddress roteador { get; set; }
		public string destinoComposto
        {
            get
            {
                return String.Format("{0}/{1}", destino, IpHelpers.MaskToCidr(mascara.ToString()));
            }
        }
        public bool selecionado { get; set; }
    }
}
