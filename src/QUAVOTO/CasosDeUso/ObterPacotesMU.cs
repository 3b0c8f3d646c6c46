/*
 * Builds the package catalog. ObterPacotes downloads a YAML list and deserializes it into
 * PacotesMU, then Obter decodes each package's Base64 download path and scrapes the directory
 * listing there for version numbers. When the current authentication's user flag is true, Obter
 * also adds a second listing of executable builds. Obter returns the catalog only when its version
 * differs from the one held in Registros.pacotesMU, so null means either no change or a failed
 * download. Failures in ObterPacotes and _VersoesD are logged and become null or an empty list,
 * while _VersoesNoFTP lets its exceptions propagate.
 */
using SelsaTro.CasosDeUso;
using SelsaTro.QUAVOTO.Modelos;
using SelsaTro.QUAVOTO.MLib;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Cache;
using System.Text.RegularExpressions;
using YamlDotNet.Serialization;

namespace SelsaTro.QUAVOTO.CasosDeUso {
    public static class ObterPacotesMU {

        /// <summary>
        /// Returns null instead of throwing when the download or the YAML parsing fails, after
        /// logging the full stack trace.
        /// </summary>
        private static PacotesMU ObterPacotes() {

            try {
                string yml;

                using (WebClient wc = new WebClient()) {
                    yml = wc.DownloadString("https://download.galraro.com.br/quavoto/pacotes_mu.yaml");
                }

                var deserializer = new DeserializerBuilder().Build();
                var pacotesMU = deserializer.Deserialize<PacotesMU>(yml);

                return pacotesMU;
            } catch (Exception e1) {
                GravarLog.LogToFile("Não foi possível obter a lista de pacotes em https://download.galraro.com.br/quavoto/pacotes_mu.yaml. " + ObterStackTraceCompleta.Obter(e1));
            }

            return null;
        }






        /// <summary>
        /// Collects .zip links from the HTML listing, takes the first run of digits in each file
        /// name and keeps it only when it has exactly five digits: pacote_12345.zip gives 12345 and
        /// is kept, while pacote_2_1.zip gives 2 and is dropped.
        /// </summary>
        public static List<string> _VersoesNoFTP(String urn) {
            List<string> versoes = new List<string>();
            using (WebClient wc = new WebClient()) {

                String url = "https://download.galraro.com.br/" + urn;

                // Bypassing the cache makes each call read the current listing.
                wc.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);

                string HTMLContent = wc.DownloadString(url);

                string regexHref = $@"href=""([^\""]*\.zip)""";
                MatchCollection versions = Regex.Matches(HTMLContent, regexHref, RegexOptions.IgnoreCase);

                int count = 0;

                foreach (Match ver in versions) {
                    string v = Regex.Match(ver.Groups[1].ToString(), @"\d+").Value;

                    if (v.Length == 5) {
                        versoes.Add(v);
                    }

                    // count advances for every matched link, kept or not, so the limit bounds the
                    // links examined rather than the versions returned.
                    count++;

                    if (count == Registros.LIMITE_DE_VERSOES_DO_FTP) {
                        break;
                    }
                }


            }
            return versoes;
        }


        /// <summary>
        /// Scans a second listing for .exe links and keeps the first substring shaped as five
        /// digits, r, three digits, d; build_12345r001d.exe gives 12345r001d. Results are sorted in
        /// descending text order, and any failure yields an empty list.
        /// </summary>
        public static List<string> _VersoesD(String urn) {
            List<string> versoes = new List<string>();

            string novaURN = urn.Replace("%DA", "Ú");

            try {
                using (WebClient wc = new WebClient()) {

                    String url = "http://10.10.10.47/" + novaURN;

                    wc.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);

                    string HTMLContent = wc.DownloadString(url);

                    string regexHref = $@"href=""([^\""]*\.exe)""";
                    MatchCollection versions = Regex.Matches(HTMLContent, regexHref, RegexOptions.IgnoreCase);

                    int count = 0;

                    foreach (Match ver in versions) {
                        string v = Regex.Match(ver.Groups[1].ToString(), @"\d{5}r\d{3}d").Value;

                        if (v.Length > 0) {
                            versoes.Add(v);
                        }

                        count++;
                    }

                }

                versoes.Sort();
                versoes.Reverse();

                return versoes;
            } catch (Exception e) {
                GravarLog.LogToFile("erro ao obter versoes D no ftp");
                GravarLog.LogToFile(ObterStackTraceCompleta.Obter(e));

                return new List<string>();
            }
        }

        public static string ObterVersao() {
            // Null when the catalog could not be downloaded.
            return ObterPacotes()?.versao;
        }

        public static PacotesMU Obter() {
            PacotesMU pacotes = ObterPacotes();

            if (pacotes != null) {
                // When the fetched version equals the stored one, no listings are scraped and null
                // is returned; a missing stored catalog counts as different unless the fetched
                // version is also null.
                if (pacotes.versao != Registros.pacotesMU?.versao) {
                    foreach (var pac in pacotes.pacotes) {

                        String urn = Utils.Base64Decode(pac.download.urn);

                        var vF = _VersoesNoFTP(urn);

                        // The zip versions replace whatever versoes_no_ftp held, and the
                        // executable builds are then appended after them in the same list.
                        pac.versoes_no_ftp = vF;

                        if (Registros.autenticacaoAtual?.usuarioGalraro == true) {
                            var vS = _VersoesD(urn);

                            pac.versoes_no_ftp.AddRange(vS);
                        }
                    }
                    return pacotes;
                }
            }

            return null;
        }
    }
}
