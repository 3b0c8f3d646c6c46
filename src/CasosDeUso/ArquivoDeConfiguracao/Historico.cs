/*
 * Describes deployment history entries and restores an entry's recorded state into a configuration
 * object loaded through PowerShell. VersaoSistemaInstalada pairs a system's recorded version with
 * its current one. HistoricoInstalacao groups repeated deployments, builds Portuguese display
 * texts, decides through PodeRestaurar whether a restore has anything to write, and writes it in
 * Restaurar. HistoricosPorOrigem holds the Windows and Linux lists side by side.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelsaTro.CasosDeUso.ArquivoDeConfiguracao
{
    /// <summary>
    /// Versão de um sistema identificado durante uma implantação. Caminho é o valor
    /// exato gravado no arquivo de configurações, usado para
    /// restaurar a versão correspondente.
    /// </summary>
    public class VersaoSistemaInstalada
    {
        public string Chave { get; set; }
        public string Nome { get; set; }
        public string Caminho { get; set; }
        public string Versao { get; set; }
        public string VersaoAtual { get; set; }
        /// <summary>
        /// The comparison ignores case, so "1.2.A" and "1.2.a" are not different, and two null
        /// versions count as equal.
        /// </summary>
        public bool DiferenteDaAtual => !string.Equals(Versao, VersaoAtual, StringComparison.OrdinalIgnoreCase);
    }

    public class HistoricoInstalacao
    {
        public const string ORIGEM_WINDOWS = "windows";
        public const string ORIGEM_LINUX = "linux";

        /// <summary>Origem da implantação: ORIGEM_WINDOWS ou ORIGEM_LINUX.</summary>
        public string ChaveOrigem { get; set; }

        /// <summary>Data da última vez em que este item ocorreu.</summary>
        public DateTime Data { get; set; }

        /// <summary>Data da primeira vez em que o item aparece; mostrada como "desde" quando o item se repete.</summary>
        public DateTime PrimeiraData { get; set; }

        public string Tipo { get; set; }

        /// <summary>Quantidade de implantações agrupadas neste item.</summary>
        public int Quantidade { get; set; } = 1;

        public bool Anterior { get; set; }
        public string Referencia { get; set; }
        public string ReferenciaExibicao
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Referencia))
                {
                    return Referencia;
                }
                return "(sem referência registrada)";
            }
        }
        public bool EhVersaoAtual { get; set; }
        public IList<VersaoSistemaInstalada> Sistemas { get; set; } = new List<VersaoSistemaInstalada>();
        public string DescricaoQuantidade
        {
            get
            {
                if (Quantidade == 1)
                {
                    return "1 implantação";
                }
                // Any count other than 1, including 0, takes the plural text with PrimeiraData
                // formatted as dd/MM/yyyy. For example, Quantidade 3 gives "3 implantações desde"
                // followed by that date.
                return string.Format("{0} implantações desde {1:dd/MM/yyyy}", Quantidade, PrimeiraData);
            }
        }
        public string DescricaoSistemas
        {
            get
            {
                if (Sistemas.Count == 1)
                {
                    return "1 sistema";
                }
                // An empty list gives "0 sistemas".
                return string.Format("{0} sistemas", Sistemas.Count);
            }
        }

        public bool PodeRestaurar
        {
            get
            {
                // Any origin other than ORIGEM_LINUX, including null, follows the Windows rule and
                // needs a non-blank Referencia. Linux needs at least one system with both Caminho
                // and Versao filled.
                if (ChaveOrigem == ORIGEM_LINUX)
                {
                    return Sistemas.Any(sistema => !string.IsNullOrWhiteSpace(sistema.Caminho) && !string.IsNullOrWhiteSpace(sistema.Versao));
                }
                return !string.IsNullOrWhiteSpace(Referencia);
            }
        }

        /// <summary>
        /// Escreve nas configurações apenas as informações deste histórico.
        /// Itens Windows restauram dadosRelease.referencia; itens Linux restauram
        /// a versão de cada sistema usando o Caminho como chave.
        /// Devolve os caminhos que não estão mapeados nas configurações.
        /// </summary>
        public IList<string> Restaurar(System.Management.Automation.PSObject configuracoes)
        {
            // Uses the same origin split as PodeRestaurar. dadosRelease must be present as a
            // PSObject, and Referencia is written as is, even when blank.
            if (ChaveOrigem != ORIGEM_LINUX)
            {
                var dadosRelease = configuracoes.Properties["dadosRelease"].Value as System.Management.Automation.PSObject;
                dadosRelease.Properties["referencia"].Value = Referencia;
                return new List<string>();
            }

            var naoMapeados = new List<string>();
            // Duplicate Caminho values collapse to the last entry in Sistemas: entries A=1.0 then
            // A=2.0 restore only 2.0, and only once.
            var sistemas = from sistema in Sistemas
                           group sistema by sistema.Caminho into grupo
                           select grupo.Last();
            foreach (var sistema in sistemas)
            {
                // Each path is written independently, so one unmapped path does not stop the rest
                // from being restored.
                if (!HistoricoInstalacoes.DefinirValor(configuracoes, sistema.Caminho, sistema.Versao))
                {
                    naoMapeados.Add(sistema.Caminho);
                }
            }
            return naoMapeados;
        }
    }

    public class HistoricosPorOrigem
    {
        public IList<HistoricoInstalacao> Windows { get; set; }
        public IList<HistoricoInstalacao> Linux { get; set; }
    }
}
