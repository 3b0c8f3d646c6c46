/*
 * Describes one planned action on a package at a station. The constructor sets the identifying
 * fields, the action and target version are set afterwards, and the read-only properties and
 * ToString derive display values from them.
 */
using SelsaTro.QUAVOTO.MLib;
using System;

namespace SelsaTro.QUAVOTO.Modelos {
    public class TarefaQUAVOTO {
        public string Estacao { get; set; }
        public string Pacote { get; set; }
        public string Versao { get; set; }
        public string Localizacao { get; set; }
        public string Subdiretorio { get; set; }
        public AcaoQUAVOTO Acao { get; set; }
        public string NovaVersao { get; set; }

        /// <summary>
        /// Pendente is true for every action except NENHUMA; PacoteInstalado treats a null Versao
        /// as not installed.
        /// </summary>
        public bool Pendente { get { return Acao != AcaoQUAVOTO.NENHUMA; } }
        public bool PacoteInstalado { get { return Versao != null; } }
        public string DescricaoVersao { get { return Versao == null ? "Não instalado" : "Versão Instalada: " + Versao; } }

        public TarefaQUAVOTO(string estacao, string localizacao, string subdiretorio, string pacote, string versao) {
            Estacao = estacao;
            Localizacao = localizacao;
            Subdiretorio = subdiretorio;
            Pacote = pacote;
            Versao = versao;
        }

        public override string ToString() {
            // A null or empty subdirectory leaves the location alone; otherwise the two are joined
            // with a backslash, so C:\App and bin give C:\App\bin.
            string localizacao = Subdiretorio == null || Subdiretorio == "" ? Localizacao : Localizacao + @"\" + Subdiretorio;
            // Kept for NENHUMA and for any action without a case below.
            string frase = "Não configurada";
            switch (Acao) {
                case AcaoQUAVOTO.INSTALAR:
                    frase = "Instalar '" + Utils.NomeAmigavel(Pacote) + "' versão " + NovaVersao + " em '" + localizacao + "'";
                    break;
                case AcaoQUAVOTO.ALTERAR:
                    frase = "Atualizar/Alterar '" + Utils.NomeAmigavel(Pacote) + "' de " + Versao + " para a versão " + NovaVersao + " em '" + localizacao + "'";
                    break;
                case AcaoQUAVOTO.DESINSTALAR:
                    frase = "Desinstalar '" + Utils.NomeAmigavel(Pacote) + "' em '" + localizacao + "'";
                    break;
                default:
                    break;
            }
            // The single quotes used in the phrases come out as double quotes, along with any
            // single quote inside the package name or location.
            return frase.Replace("'", "\"");
        }

    }
}
