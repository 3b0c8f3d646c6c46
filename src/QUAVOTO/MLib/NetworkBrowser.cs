/*
 * Finds workstations on the local network. EnumeraRotas reads the system routing table into
 * Rotas_, and DestinoValido filters candidate destinations by mask and address prefix.
 * ValidaEstacao accepts a host only after a ping succeeds and a TCP connection to port 9986 opens,
 * then builds an Estacao from the status it fetches. Timeout and retry counts live in static
 * fields that the string properties set from user text, and helpers find the local address used
 * for outbound traffic and the mask of a local address. All state is static and shared, so Init or
 * EnumeraRotas must run before route lookups return anything.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using SelsaTro.QUAVOTO.Modelos;
using SelsaTro.QUAVOTO.CasosDeUso;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace SelsaTro.QUAVOTO.MLib
{
	public sealed class NetworkBrowser
    {
		const int defaultTimeout = 100;
        const int retentativas = 1;
        /// <summary>
        /// Used by every ping and port probe; changed through timeoutStr and retentativasStr, which
        /// fall back to the constants above on bad text.
        /// </summary>
        public static int timeoutAtual = defaultTimeout;
        public static int retentativasAtual = retentativas;
        public static void Init()
        {
            if (EnderecosLocais_.Count == 0)
            {
                EnumeraRotas();
            }
        }

		public static string timeoutStr
		{
			get { return timeoutAtual.ToString(); }
			// Any text that is not an integer resets to defaultTimeout, e.g. "abc" gives 100; a
			// parsed value is stored as is, with no range check, so "0" or "-5" are kept too.
			set
			{
                int valor;
				if (Int32.TryParse(value, out valor))
				{
					NetworkBrowser.timeoutAtual = valor;
				}
				else
				{
					NetworkBrowser.timeoutAtual = NetworkBrowser.defaultTimeout;
				}
			}
		}

		public static string retentativasStr
		{
			get { return retentativasAtual.ToString(); }
			// A value of 0 or below means the retry loops never run, so ehAlcancavel and
			// ehServidorQUAVOTO both return false for every host.
			set
			{
                int valor;
				if (Int32.TryParse(value, out valor))
				{
					NetworkBrowser.retentativasAtual = valor;
				}
				else
				{
					NetworkBrowser.retentativasAtual = NetworkBrowser.retentativas;
				}
			}
		}

		private static bool portaQUAVOTOAberta(string ip)
		{
			System.Net.Sockets.Socket socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
			try
			{
				// Success is judged only by whether the connect call completes; any socket error
				// counts as no server.
				socket.Connect(ip, 9986);
				if (socket.Connected)
				{
					socket.Close();
					return true;
				}
			}
            catch (Exception)
            {
                socket.Close();
                return false;
            }
            return false;
		}

		public static IPStatus Send(string ip, int timeout = 5000)
        {
            try
            {
                string data = "TESTE PING TESTE PING";
                byte[] buffer = Encoding.ASCII.GetBytes(data);

                int maxHops;
                // The QUAVOTO_NETWORK_BROWSER_MAX_HOPS environment variable sets the hop limit,
                // and without it the limit is 2. A non-numeric value makes Int32.Parse throw, and
                // the catch turns that into IPStatus.Unknown.
                if (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("QUAVOTO_NETWORK_BROWSER_MAX_HOPS")))
                {
                    maxHops = Int32.Parse(Environment.GetEnvironmentVariable("QUAVOTO_NETWORK_BROWSER_MAX_HOPS"));
                }
                else
                {
                    maxHops = 2;
                }

                Ping pingSender = new Ping();
                // Sets the TTL to maxHops and forbids fragmenting the 21-byte ASCII payload.
                PingOptions options = new PingOptions(maxHops, true);

                using (pingSender)
                    return pingSender.Send(ip, timeout, buffer, options).Status;
            }
            catch (Exception)
            {
                // Any failure, including a malformed host string, is reported as Unknown rather
                // than thrown, so callers only compare against Success.
                return System.Net.NetworkInformation.IPStatus.Unknown;
            }
        }
        
        /// <summary>
        /// Indica se pela rede é possível acessar o IP informado nos parametros
        /// </summary>
        /// <param name="ip">IP que deseja testar se pode acessar</param>
        /// <returns></returns>
        public static bool ehAlcancavel(string ip)
        {
            bool alcancavel = false;

            int tentativa = 0;
            // Attempts stop at the first success, and any successful attempt decides
            // the result; with retentativasAtual at 1 this is a single ping waiting timeoutAtual
            // milliseconds.
            while (tentativa < retentativasAtual && !alcancavel)
            {
                alcancavel = Send(ip, timeoutAtual) == IPStatus.Success;
                tentativa++;
            }

            return alcancavel;
        }

        /// <summary>
        /// Indica se o IP informado nos parametros responde como servidor QUAVOTO
        /// </summary>
        /// <param name="ip">IP que deseja testar</param>
        /// <returns></returns>
        public static bool ehServidorQUAVOTO(string ip)
        {
            bool servidorQUAVOTO = false;

            int tentativa = 0;
            // Same pattern as ehAlcancavel: up to retentativasAtual probes run and the first
            // success decides.
            while (tentativa < retentativasAtual && !servidorQUAVOTO)
            {
                servidorQUAVOTO = portaQUAVOTOAberta(ip);
                tentativa++;
            }


            return servidorQUAVOTO;
        }
        
        public static Estacao ValidaEstacao(string ip)
        {
            // The && stops after a failed ping, so no TCP connection is tried on hosts that do not
            // answer; the status is fetched only for hosts that pass both checks.
            if (ehAlcancavel(ip) && ehServidorQUAVOTO(ip))
            {
                ObterStatusDaEstacaoCompleto controlador = new ObterStatusDaEstacaoCompleto(ip);
                StatusDaEstacaoCompleto status = controlador.Obter();

                Estacao estacao = new Estacao()
                {
                    enderecoIP = ip,
                    status = status
                };
                return estacao;
            }
            return null;
        }

        public static bool DestinoValido(IPAddress ip, IPAddress mascara)
        {
            // Matched against the start of the dotted text of the destination, so "192.0." covers
            // only addresses beginning 192.0, not every address starting with 192.
            string[] ipsInvalidos = new string[] { "0.", "100.64", "127.", "169.254", "192.0.", "198.18.", "198.51", "203.0.", "224.", "240." };
            string ipStr = ip.ToString();
            int mascaraCIDR = IpHelpers.MaskToCidr(mascara.ToString());
            bool invalido = true;
            if (ipStr.Length>0)
            {
                invalido = mascaraCIDR == 0 || mascaraCIDR == 32;
                if (!invalido)
                {
                    foreach (string ipInvalido in ipsInvalidos)
                    {
                        invalido = invalido || (ipStr.StartsWith(ipInvalido));
                    }
                }
            }
            return !invalido;
        }

        /// <summary>
        /// Exposed through EnderecosLocais; Init reads the routes again every time it finds this
        /// list empty.
        /// </summary>
        private readonly static List<RegistroDeIP> EnderecosLocais_ = new List<RegistroDeIP>();
		public static List<RegistroDeIP> EnderecosLocais
        {
            get
            {
                return EnderecosLocais_;
            }
        }

        private readonly static List<RegistroDeRota> Rotas_ = new List<RegistroDeRota>();
		public static List<RegistroDeRota> Rotas
        {
            get
            {
                return Rotas_;
            }
        }

        public static IPAddress GetSubnetMask(IPAddress address)
        {
            foreach (var item in EnderecosLocais_)
            {
                if (item.ip.Equals(address))
                {
                    return item.mascara;
                }
            }
            return new IPAddress(new byte[] { 255, 255, 255, 255 });
        }

        public static IPAddress ObtemMascara(IPAddress ip)
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (var addr in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (addr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && addr.Address.Equals(ip))
                    {
                        return addr.IPv4Mask;
                    }
                }
            }
            return IPAddress.Parse("255.255.255.255");
        }

        public static RegistroDeIP IPPreferencial()
        {
            // Connecting a datagram socket sends no packet, but it makes the system pick the local
            // address it would use toward that destination. LocalEndPoint then gives that address,
            // and ObtemMascara finds its adapter mask.
            System.Net.Sockets.Socket sockTeste = new System.Net.Sockets.Socket(System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.IP);
            try
            {
                sockTeste.Connect(new IPAddress(new byte[] { 10, 254, 254, 254 }), 1);
                IPEndPoint endPoint = sockTeste.LocalEndPoint as IPEndPoint;
                RegistroDeIP registro = new RegistroDeIP();
                registro.ip = endPoint.Address.MapToIPv4();
                registro.mascara = ObtemMascara(endPoint.Address.MapToIPv4());
                sockTeste.Close();
                return registro;
            }
            catch 
            {
                sockTeste.Close();
                // Any failure, such as having no route to the destination, yields this fixed
                // record instead of an exception.
                return new RegistroDeIP() { ip = IPAddress.Parse("169.254.1.1"), mascara = IPAddress.Parse("255.255.0.0") };
            }
        }

        public static void EnumeraRotas()
        {
            Rotas_.Clear();
            IntPtr buffer = IntPtr.Zero;
            int tamanhoEmBytes = 0;
            // The first call, with an empty buffer, sets tamanhoEmBytes; AllocHGlobal then takes
            // that value as the byte count for the buffer that the second call fills.
            NativeMethods.GetIpForwardTable(buffer, ref tamanhoEmBytes, true);
            buffer = Marshal.AllocHGlobal(tamanhoEmBytes);
            NativeMethods.GetIpForwardTable(buffer, ref tamanhoEmBytes, true);
            NativeMethods.IPForwardTable tb = NativeMethods.ReadIPForwardTable(buffer);
            // The unmanaged buffer is freed as soon as the table has been read, and only tb is
            // used afterwards.
            Marshal.FreeHGlobal(buffer);

            for (int i = 0; i < tb.Table.Length; i++)
            {
                RegistroDeRota regR = new RegistroDeRota();
                // Each route keeps its destination, mask and next hop as IPAddress values; the
                // list was cleared first, so it mirrors only the latest read.
                regR.destino = new IPAddress(tb.Table[i].dwForwardDest);
                regR.mascara = new IPAddress(tb.Table[i].dwForwardMask);
                regR.roteador = new IPAddress(tb.Table[i].dwForwardNextHop);
                Rotas_.Add(regR);
            }
        }

        public static bool RotaExiste(string destino)
        {
            RegistroDeRota resultado = Rotas_.Find(i => i.destino.ToString().Equals(destino));
            return resultado != null;
        }

        public static List<RegistroDeRota> ObterRota(string destino)
        {
            return Rotas_.FindAll(i => i.destino.ToString().Equals(destino));
        }
        public static List<RegistroDeRota> ObterRota(string destino, string mascara)
        {
            // Both destination and mask must match as text; several routes can share a
            // destination, hence the list.
            return Rotas_.FindAll(i => i.destino.ToString().Equals(destino) && i.mascara.ToString().Equals(mascara));
        }
    }
}
