/*
 * Reads a deployment history out of a PowerShell configuration object and can write a chosen entry
 * back into it. HistoricoInstalacoes.Ler parses two sources: the structured deployment list and
 * the older "date::reference" strings. It drops old strings that duplicate a structured
 * deployment, then splits the result into Windows rows keyed by release reference and Linux rows
 * carrying per-system paths and versions. Windows rows are sorted newest first and consecutive
 * runs are merged. HistoricoInstalacao.Restaurar writes a row back through DefinirValor's
 * dotted-path lookup. GerenciarVersoes compares the "versao" of the template and current
 * configuration files and upgrades the current file through PowerShell scripts, decrypting and
 * re-encrypting it around the upgrade when needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SelsaTro.CasosDeUso.ArquivoDeConfiguracao;
using SelsaTro.Views;

namespace SelsaTro.CasosDeUso.ArquivoDeConfiguracao
{
    /// <summary>
    /// One displayed history row. ChaveOrigem selects how PodeRestaurar and Restaurar behave:
    /// Windows rows are identified by Referencia, Linux rows by their Sistemas list.
    /// </summary>
    public class HistoricoInstalacao
    {
        public const string ORIGEM_WINDOWS = "windows";
        public const string ORIGEM_LINUX = "linux";

        public string ChaveOrigem { get; set; }
        public DateTime Data { get; set; }
        /// <summary>
        /// Starts equal to Data. AgruparImplantacoesSeguidas moves it back as older entries are
        /// merged in, so a merged group ends up holding its oldest date.
        /// </summary>
        public DateTime PrimeiraData { get; set; }
        public string Tipo { get; set; }
        /// <summary>
        /// Stays 1 unless AgruparImplantacoesSeguidas merges later entries into this one.
        /// </summary>
        public int Quantidade { get; set; } = 1;
        /// <summary>
        /// Set to true only for entries parsed from the old string format.
        /// </summary>
        public bool Anterior { get; set; }
        public string Referencia { get; set; }
        public string ReferenciaExibicao
        {
            get { return string.IsNullOrWhiteSpace(Referencia) ? "(sem referência registrada)" : Referencia; }
        }
        public bool EhVersaoAtual { get; set; }
        public string DescricaoQuantidade
        {
            // For example, three merged runs produce "3 implantações desde" followed by
            // PrimeiraData in day/month/year form.
            get { return Quantidade == 1 ? "1 implantação" : Quantidade + " implantações desde " + PrimeiraData.ToString("dd/MM/yyyy"); }
        }
        public string DescricaoSistemas
        {
            get { return Sistemas.Count == 1 ? "1 sistema" : Sistemas.Count + " sistemas"; }
        }
        public IList<VersaoSistemaInstalada> Sistemas { get; set; } = new List<VersaoSistemaInstalada>();
        /// <summary>
        /// A Linux row needs at least one system with both a path and a version. Any other origin,
        /// including a null one, needs a non-blank reference.
        /// </summary>
        public bool PodeRestaurar
        {
            get
            {
                return ChaveOrigem == ORIGEM_LINUX
                    ? Sistemas.Any(sistema => !string.IsNullOrWhiteSpace(sistema.Caminho) && !string.IsNullOrWhiteSpace(sistema.Versao))
                    : !string.IsNullOrWhiteSpace(Referencia);
            }
        }

        /// <summary>Aplica esta entrada na configuração em memória. Retorna os caminhos cuja versão não foi encontrada.</summary>
        public IList<string> Restaurar(System.Management.Automation.PSObject configuracoes)
        {
            // Non-Linux rows write the reference straight into dadosRelease.referencia without
            // DefinirValor. A missing or non-object dadosRelease therefore raises an exception
            // instead of being reported in the returned list.
            if (ChaveOrigem != ORIGEM_LINUX)
            {
                (configuracoes.Properties["dadosRelease"].Value as System.Management.Automation.PSObject)
                    .Properties["referencia"].Value = Referencia;
                // An empty list means every value was applied.
                return new List<string>();
            }

            var naoEncontrados = new List<string>();
            // Grouping by path and keeping the last item means each path is written once, with the
            // last listed version winning. A missing path is therefore reported only once even if
            // it repeats.
            foreach (var sistema in Sistemas.GroupBy(sistema => sistema.Caminho).Select(grupo => grupo.Last()))
            {
                // DefinirValor never creates properties, so a path that no longer exists in the
                // current configuration is collected here instead of being added.
                if (!HistoricoInstalacoes.DefinirValor(configuracoes, sistema.Caminho, sistema.Versao))
                    naoEncontrados.Add(sistema.Caminho);
            }
            return naoEncontrados;
        }
    }

    /// <summary>
    /// Versao is the value recorded at deployment. VersaoAtual is filled by Ler from the live
    /// configuration at Caminho.
    /// </summary>
    public class VersaoSistemaInstalada
    {
        public string Chave { get; set; }
        public string Nome { get; set; }
        public string Caminho { get; set; }
        public string Versao { get; set; }
        public string VersaoAtual { get; set; }
        public bool DiferenteDaAtual
        {
            // The comparison ignores case. Two nulls count as equal, while a null against any
            // value counts as different.
            get { return !string.Equals(Versao, VersaoAtual, StringComparison.OrdinalIgnoreCase); }
        }
    }

    public class HistoricosPorOrigem
    {
        public IList<HistoricoInstalacao> Windows { get; set; }
        public IList<HistoricoInstalacao> Linux { get; set; }
    }

    /// <summary>
    /// Lê e restaura o histórico de implantações.
    /// Entrada no formato antigo: "yyyy-MM-dd-HH-mm::referência".
    /// </summary>
    public static class HistoricoInstalacoes
    {
        private const string FORMATO_DATA = "yyyy-MM-dd-HH-mm";
        /// <summary>
        /// Group 1 is the date and group 2 is everything after one or two colons. Both "date::R1"
        /// and "date:R1" yield "R1", and a bare "date:" yields an empty reference.
        /// </summary>
        private static readonly Regex formatoEntradaAntiga = new Regex(@"^(\d{4}-\d{2}-\d{2}-\d{2}-\d{2})::?(.*)$");

        /// <summary>
        /// Uma entrada antiga com a mesma referência de uma implantação nova, registrada até este intervalo antes dela,
        /// é tratada como a mesma implantação.
        /// </summary>
        private static readonly TimeSpan JANELA_MESMA_IMPLANTACAO = TimeSpan.FromHours(3);

        /// <summary>São mostradas do mais recente para o mais antigo.</summary>
        public static HistoricosPorOrigem Ler(System.Management.Automation.PSObject configuracoes, IList<string> entradasIgnoradas)
        {
            // Materialised because lerImplantacoes is a lazy iterator that adds to
            // entradasIgnoradas. Re-enumerating it per old entry and again below would repeat
            // those additions.
            var implantacoes = lerImplantacoes(configuracoes, entradasIgnoradas).ToList();
            // Still lazy: the old entries are parsed, and their ignored strings recorded, only
            // when Concat is enumerated by the ToList below.
            var antigas = lerFormatoAntigo(configuracoes, entradasIgnoradas)
                .Where(antiga => !implantacoes.Any(nova => string.Equals(nova.Referencia, antiga.Referencia, StringComparison.OrdinalIgnoreCase)
                    && antiga.Data <= nova.Data
                    && nova.Data - antiga.Data <= JANELA_MESMA_IMPLANTACAO));

            // Null when dadosRelease or referencia is absent, in which case no row is marked
            // current.
            var referenciaAtual = ObterValor(configuracoes, "dadosRelease.referencia");

            // Only deployments with a non-blank reference become Windows rows. One deployment can
            // yield both a Windows row and a Linux row.
            var windows = implantacoes.Where(implantacao => !string.IsNullOrWhiteSpace(implantacao.Referencia))
                .Select(implantacao => new HistoricoInstalacao
                {
                    ChaveOrigem = HistoricoInstalacao.ORIGEM_WINDOWS,
                    Data = implantacao.Data,
                    PrimeiraData = implantacao.Data,
                    Tipo = implantacao.Tipo,
                    Referencia = implantacao.Referencia
                })
                .Concat(antigas)
                .OrderByDescending(historico => historico.Data)
                .ToList();
            // Flags are set before merging. Merged rows share the same reference, so the surviving
            // newest row carries the correct flag.
            foreach (var historico in windows)
                historico.EhVersaoAtual = string.Equals(historico.Referencia, referenciaAtual, StringComparison.OrdinalIgnoreCase);

            var linux = implantacoes.Where(implantacao => implantacao.Sistemas.Any())
                .Select(implantacao => new HistoricoInstalacao
                {
                    ChaveOrigem = HistoricoInstalacao.ORIGEM_LINUX,
                    Data = implantacao.Data,
                    PrimeiraData = implantacao.Data,
                    Tipo = implantacao.Tipo,
                    Sistemas = implantacao.Sistemas
                })
                .OrderByDescending(historico => historico.Data)
                .ToList();

            // Each recorded system is compared against the value now found at its path, which
            // feeds DiferenteDaAtual.
            foreach (var sistema in linux.SelectMany(historico => historico.Sistemas))
                sistema.VersaoAtual = ObterValor(configuracoes, sistema.Caminho);

            // Only Windows rows are merged. Each Linux deployment stays a separate row.
            return new HistoricosPorOrigem { Windows = AgruparImplantacoesSeguidas(windows), Linux = linux };
        }

        /// <summary>Une em uma única entrada as implantações consecutivas da mesma release.</summary>
        public static IList<HistoricoInstalacao> AgruparImplantacoesSeguidas(IEnumerable<HistoricoInstalacao> historicos)
        {
            // Each entry is compared only with the last kept one, so non-adjacent repeats stay
            // separate: A, A, B, A becomes A (Quantidade 2), B, A. The input must be newest first
            // for PrimeiraData to end as the oldest date. The input objects themselves are
            // mutated.
            var agrupados = new List<HistoricoInstalacao>();
            foreach (var historico in historicos)
            {
                var anterior = agrupados.LastOrDefault();
                if (anterior != null && string.Equals(anterior.Referencia, historico.Referencia, StringComparison.OrdinalIgnoreCase))
                {
                    anterior.Quantidade++;
                    anterior.PrimeiraData = historico.Data; // historico vem da mais nova para a mais antiga
                    continue;
                }
                agrupados.Add(historico);
            }
            return agrupados;
        }

        /// <summary>Navega por escalares e objetos PowerShell usando o caminho com pontos, tratando nulos em qualquer nível.</summary>
        public static string ObterValor(System.Management.Automation.PSObject configuracoes, string caminho)
        {
            // Each dotted segment is looked up on the current PSObject. For example,
            // "dadosRelease.referencia" reads referencia inside dadosRelease. A missing property
            // or a non-PSObject value midway makes the result null.
            object atual = configuracoes;
            foreach (var trecho in (caminho ?? "").Split('.'))
                atual = (atual as System.Management.Automation.PSObject)?.Properties[trecho]?.Value;
            return atual?.ToString();
        }

        /// <summary>
        /// Walks every segment but the last, then assigns only if the final property already
        /// exists. It returns false otherwise and changes only the in-memory object.
        /// </summary>
        public static bool DefinirValor(System.Management.Automation.PSObject configuracoes, string caminho, object valor)
        {
            var trechos = (caminho ?? "").Split('.');
            System.Management.Automation.PSObject atual = configuracoes;
            foreach (var trecho in trechos.Take(trechos.Length - 1))
                atual = atual?.Properties[trecho]?.Value as System.Management.Automation.PSObject;

            var propriedade = atual?.Properties[trechos.Last()];
            if (propriedade == null) return false;
            propriedade.Value = valor;
            return true;
        }

        /// <summary>
        /// Entries whose data does not parse are recorded by their PSObject text and skipped.
        /// ChaveOrigem is left unset here because Ler assigns it when building each row.
        /// </summary>
        private static IEnumerable<HistoricoInstalacao> lerImplantacoes(System.Management.Automation.PSObject configuracoes, IList<string> entradasIgnoradas)
        {
            foreach (var entrada in comoLista(configuracoes.Properties["historicoImplantacoes"]?.Value).OfType<System.Management.Automation.PSObject>())
            {
                if (!tentarLerData(entrada.Properties["data"]?.Value?.ToString(), out var data))
                {
                    entradasIgnoradas.Add(entrada.ToString());
                    continue;
                }

                // Tipo joins the base label with an interrupted marker and the failed-stage text.
                // The marker appears only when interrompida is a boolean true, not a string.
                yield return new HistoricoInstalacao
                {
                    Data = data,
                    Tipo = (entrada.Properties["tipo"]?.Value?.ToString() == "linux" ? "Subir apenas sistemas Linux" : "Instalação completa")
                        + ((entrada.Properties["interrompida"]?.Value as bool?) == true ? " (interrompida)" : "")
                        + textoEtapasComErro(entrada.Properties["etapasComErro"]?.Value),
                    Referencia = entrada.Properties["releaseWeb"]?.Value?.ToString()?.Trim(),
                    Sistemas = comoLista(entrada.Properties["sistemas"]?.Value).OfType<System.Management.Automation.PSObject>().Select(sistema => new VersaoSistemaInstalada
                    {
                        Chave = sistema.Properties["chave"]?.Value?.ToString(),
                        Nome = sistema.Properties["nome"]?.Value?.ToString(),
                        Caminho = sistema.Properties["caminho"]?.Value?.ToString(),
                        Versao = sistema.Properties["versao"]?.Value?.ToString()
                    }).ToList()
                };
            }
        }

        /// <summary>
        /// Each item is trimmed and must match the old pattern with a parsable date. Non-string
        /// items become empty strings, fail the match and are recorded as empty ignored entries.
        /// </summary>
        private static IEnumerable<HistoricoInstalacao> lerFormatoAntigo(System.Management.Automation.PSObject configuracoes, IList<string> entradasIgnoradas)
        {
            foreach (var entrada in comoLista(configuracoes.Properties["historicoInstalacoes"]?.Value).Select(e => (e as string ?? "").Trim()))
            {
                var match = formatoEntradaAntiga.Match(entrada);
                if (!match.Success || !tentarLerData(match.Groups[1].Value, out var data))
                {
                    entradasIgnoradas.Add(entrada);
                    continue;
                }
                yield return new HistoricoInstalacao { ChaveOrigem = HistoricoInstalacao.ORIGEM_WINDOWS, Data = data, PrimeiraData = data, Tipo = "Instalação completa", Anterior = true, Referencia = match.Groups[2].Value.Trim() };
            }
        }

        /// <summary>
        /// Null becomes empty, an object[] is used as is, and any other value, including other
        /// collection types, is treated as a single item.
        /// </summary>
        private static IEnumerable<object> comoLista(object valor)
        {
            if (valor == null) return Enumerable.Empty<object>();
            return valor is object[] array ? array : new object[] { valor };
        }

        private static string textoEtapasComErro(object valor)
        {
            // Blank stage names are dropped before mapping. Two stages produce " (com erro em X,
            // Y)" and none produces an empty string.
            var etapas = comoLista(valor).Select(e => e?.ToString()).Where(e => !string.IsNullOrWhiteSpace(e)).Select(EtapasExecucao.NomeExibicao).ToList();
            return etapas.Any() ? " (com erro em " + string.Join(", ", etapas) + ")" : "";
        }

        /// <summary>
        /// Requires exactly four-digit year, month, day, hour and minute joined by hyphens, parsed
        /// with the invariant culture. Surrounding whitespace is trimmed, and null is treated as
        /// empty and fails.
        /// </summary>
        private static bool tentarLerData(string texto, out DateTime data)
        {
            return DateTime.TryParseExact((texto ?? "").Trim(), FORMATO_DATA, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out data);
        }
    }

    public class GerenciarVersoes
    {
        public int obterVersaoArquivoConfiguracaoModelo()
        {
            var configuracoesAtualizador = new ConfiguracoesAtualizador();
            System.Management.Automation.PSObject configModelo = new ObterConfiguracoes().obter(
                configuracoesAtualizador.enderecoScriptConfiguracoes(),
                configuracoesAtualizador.enderecoArquivoConfiguracaoModelo(),
                null
            );

            // versao must be stored as a string. Any other type makes the cast null, and int.Parse
            // then throws.
            return int.Parse(configModelo.Properties["versao"].Value as string);
        }

        /// <summary>
        /// The current file is read with the password, unlike the template, which is read with
        /// null.
        /// </summary>
        public int obterVersaoArquivoConfiguracaoAtual(string senha)
        {
            var configuracoesAtualizador = new ConfiguracoesAtualizador();
            System.Management.Automation.PSObject config = new ObterConfiguracoes().obter(
                configuracoesAtualizador.enderecoScriptConfiguracoes(),
                configuracoesAtualizador.enderecoArquivoConfiguracao(),
                senha
            );

            return int.Parse(config.Properties["versao"].Value as string);
        }

        public bool necessitaAtualizarVersao(string senhaArquivoCriptografado)
        {
            int versaoDoModelo = obterVersaoArquivoConfiguracaoModelo();
            int versaoDaConfiguracao = obterVersaoArquivoConfiguracaoAtual(senhaArquivoCriptografado);

            // True only when the template is strictly newer; equal or older versions need no
            // update.
            return versaoDoModelo > versaoDaConfiguracao;
        }

        public void atualizarArquivoConfiguracao(string senha)
        {
            var configuracoesAtualizador = new ConfiguracoesAtualizador();

            // Decryption runs only when the plain file is missing and the encrypted one exists, so
            // an existing plain file is never overwritten.
            if (!System.IO.File.Exists(configuracoesAtualizador.enderecoArquivoConfiguracao()) &&
                System.IO.File.Exists(configuracoesAtualizador.enderecoArquivoConfiguracaoCriptografado()))
            {
                try
                {
                    this.decriptografarArquivoConfiguracao(senha, configuracoesAtualizador);
                }
                catch (Exception e)
                {
                    // Wraps every decryption failure, including the exception raised from the
                    // PowerShell error stream.
                    throw new GerenciarVersoesException("Falha o decriptografar arquivo de configuração " + configuracoesAtualizador.enderecoArquivoConfiguracaoCriptografado(), e);
                }
            }

            // Checked after the decryption attempt, since the upgrade script needs the plain file.
            if (!System.IO.File.Exists(configuracoesAtualizador.enderecoArquivoConfiguracao()))
            {
                throw new GerenciarVersoesException("Arquivo de configuração " + configuracoesAtualizador.enderecoArquivoConfiguracao() + " não encontrado");
            }

            if (!System.IO.File.Exists(configuracoesAtualizador.enderecoArquivoConfiguracaoModelo()))
            {
                throw new GerenciarVersoesException("Arquivo modelo " + configuracoesAtualizador.enderecoArquivoConfiguracaoModelo() + " não encontrado");
            }

            // The script receives the same path as both input and output, so the upgrade happens
            // in place.
            this.atualizarArquivoConfiguracaoViaPowershell(configuracoesAtualizador);

            // The upgraded plain file is encrypted again only when the settings force encrypted
            // files.
            if (configuracoesAtualizador.forcarUsoDeArquivosCriptografados())
            {
                CriptografarArquivoConfiguracao criptografarArquivoConfiguracao = new CriptografarArquivoConfiguracao();
                criptografarArquivoConfiguracao.criptografar(
                    configuracoesAtualizador.enderecoArquivoConfiguracao(),
                    configuracoesAtualizador.enderecoScriptEncryptUtils(),
                    senha,
                    configuracoesAtualizador.enderecoChavePublica(),
                    true
                );
            }
        }

        private void decriptografarArquivoConfiguracao(string senha, ConfiguracoesAtualizador configuracoesAtualizador)
        {
            using (PowerShell powerShell = PowerShell.Create())
            {
                // Dot-sourcing loads the script's functions into this runspace, and the
                // execution-policy bypass applies only to this process. The first Invoke just
                // loads the script.
                powerShell.AddScript("Set-ExecutionPolicy Bypass -Scope Process -Force; . " + configuracoesAtualizador.enderecoScriptEncryptUtils());
                powerShell.Invoke();

                // Clearing is needed so the next command runs on its own instead of being appended
                // to the script pipeline.
                powerShell.Commands.Clear();
                powerShell.AddCommand("mu.decriptografarArquivoConfiguracaoUsandoSenha")
                    .AddParameter("enderecoArquivoCriptografado", configuracoesAtualizador.enderecoArquivoConfiguracaoCriptografado())
                    .AddParameter("enderecoArquivoDecriptografado", configuracoesAtualizador.enderecoArquivoConfiguracao())
                    .AddParameter("senha", senha);
                powerShell.Invoke();
                // The error stream persists across Invoke calls on this instance, so errors from
                // loading the script also trigger this exception.
                if (powerShell.Streams.Error.Count > 0)
                    throw new GerenciarVersoesException("Erro ao decriptografar arquivo de configuração: " + string.Join("; ", powerShell.Streams.Error.Select(erro => erro.ToString())));
            }
        }

        private void atualizarArquivoConfiguracaoViaPowershell(ConfiguracoesAtualizador configuracoesAtualizador)
        {
            using (PowerShell powerShell = PowerShell.Create())
            {
                // Same two-step pattern as decryption: load the script, clear the commands, then
                // call its function.
                powerShell.AddScript("Set-ExecutionPolicy Bypass -Scope Process -Force; . " + configuracoesAtualizador.enderecoScriptAtualizarArquivoConfiguracao());
                powerShell.Invoke();

                powerShell.Commands.Clear();
                powerShell.AddCommand("mu.atualizarArquivoConfiguracao")
                    .AddParameter("enderecoArquivoConfiguracao", configuracoesAtualizador.enderecoArquivoConfiguracao())
                    .AddParameter("enderecoModeloArquivoConfiguracaoAtualizado", configuracoesAtualizador.enderecoArquivoConfiguracaoModelo())
                    .AddParameter("enderecoArquivoConfiguracaoAtualizado", configuracoesAtualizador.enderecoArquivoConfiguracao());
                powerShell.Invoke();
                if (powerShell.Streams.Error.Count > 0)
                    throw new GerenciarVersoesException("Erro ao atualizar arquivo de configuração: " + string.Join("; ", powerShell.Streams.Error.Select(erro => erro.ToString())));
            }
        }
    }
}
