/*
 * Reads a PowerShell configuration object and builds two deployment histories from it: one keyed
 * by release reference for Windows and one listing installed system versions for Linux.
 * lerImplantacoes parses the structured "historicoImplantacoes" records and lerFormatoAntigo
 * parses the older "date::reference" strings. Ler merges the two, sorts newest first, flags
 * current versions through ObterValor and can collapse runs with AgruparImplantacoesSeguidas.
 * Entries whose date cannot be parsed are appended to the caller's entradasIgnoradas list instead
 * of throwing, and because both readers are lazy iterators, that list fills only while Ler
 * enumerates them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Text.RegularExpressions;
using SelsaTro.Views;

namespace SelsaTro.CasosDeUso.ArquivoDeConfiguracao
{
    public static class HistoricoInstalacoes
    {
        /// <summary>
        /// Parsing is exact and culture-invariant, so any layout other than dash-separated year
        /// through minute is rejected.
        /// </summary>
        private const string FORMATO_DATA = "yyyy-MM-dd-HH-mm";
        /// <summary>
        /// Group 1 captures the timestamp and group 2 the reference. The separator may be one or
        /// two colons, and an empty reference still matches.
        /// </summary>
        private static readonly Regex formatoEntradaAntiga = new Regex(@"^(\d{4}-\d{2}-\d{2}-\d{2}-\d{2})::?(.*)$");

        // Um registro antigo com a mesma referência, até 3 horas antes de uma implantação nova,
        // é considerado a mesma implantação e não é exibido.
        private static readonly TimeSpan JANELA_MESMA_IMPLANTACAO = TimeSpan.FromHours(3);
        // Windows passa a ser a principal origem e o arquivo antigo fica reaproveitado como histórico da origem legada.
        public static HistoricosPorOrigem Ler(PSObject configuracoes, IList<string> entradasIgnoradas, bool agruparIis = true)
        {
            // Materialized once so the filter below can scan the new records repeatedly without
            // re-running the reader or reporting ignored entries twice.
            var implantacoes = lerImplantacoes(configuracoes, entradasIgnoradas).ToList();
            // An old entry is hidden only when a new record has the same reference and is dated
            // the same or up to three hours later; for example, an old entry at 14:30 with a new
            // one at 17:00 is hidden, while one at 13:00 is kept.
            var historicosAntigos = lerFormatoAntigo(configuracoes, entradasIgnoradas)
                .Where(antiga => !implantacoes.Any(nova => string.Equals(nova.Referencia, antiga.Referencia, StringComparison.OrdinalIgnoreCase)
                    && antiga.Data <= nova.Data && nova.Data - antiga.Data <= JANELA_MESMA_IMPLANTACAO));
            string versaoWindowsAtual = ObterValor(configuracoes, "dadosRelease.referencia");
            // New records without a release reference, such as Linux-only runs, are left out of
            // the Windows list but can still appear in the Linux list.
            var windows = implantacoes.Where(implantacao => !string.IsNullOrWhiteSpace(implantacao.Referencia))
                .Select(implantacao => new HistoricoInstalacao
                {
                    ChaveOrigem = HistoricoInstalacao.ORIGEM_WINDOWS,
                    Data = implantacao.Data,
                    PrimeiraData = implantacao.Data,
                    Tipo = implantacao.Tipo,
                    Referencia = implantacao.Referencia
                })
                .Concat(historicosAntigos)
                .OrderByDescending(historico => historico.Data)
                .ToList();
            // Every reference here is non-null, so a missing dadosRelease.referencia marks no
            // entry as current.
            foreach (var historico in windows)
                historico.EhVersaoAtual = string.Equals(historico.Referencia, versaoWindowsAtual, StringComparison.OrdinalIgnoreCase);
            var linux = implantacoes.Where(implantacao => implantacao.Sistemas.Any()).Select(implantacao => new HistoricoInstalacao
            {
                ChaveOrigem = HistoricoInstalacao.ORIGEM_LINUX,
                Data = implantacao.Data,
                PrimeiraData = implantacao.Data,
                Tipo = implantacao.Tipo,
                Sistemas = implantacao.Sistemas
            })
                .OrderByDescending(historico => historico.Data)
                .ToList();
            // Each system's current version comes from the configuration path stored with that
            // system, and an empty or unresolvable path yields null.
            foreach (var versao in linux.SelectMany(historico => historico.Sistemas))
                versao.VersaoAtual = ObterValor(configuracoes, versao.Caminho);
            // Grouping runs on the newest-first list, so each surviving entry keeps the newest
            // Data of its run.
            return new HistoricosPorOrigem { Windows = agruparIis ? AgruparImplantacoesSeguidas(windows) : windows, Linux = linux };
        }

        // Lê os registros do formato antigo (`2026-09-04-17-00::Release WEB`) preservando apenas a referência da origem legada.
        private static IEnumerable<HistoricoInstalacao> lerFormatoAntigo(PSObject configuracoes, IList<string> entradasIgnoradas)
        {
            // Non-string entries become empty text, fail the regex and are reported as ignored.
            var entradas = comoLista(configuracoes.Properties["historicoInstalacoes"]?.Value)
                .Select(entrada => (entrada as string ?? "").Trim());
            foreach (var entrada in entradas) {
                var partes = formatoEntradaAntiga.Match(entrada);
                // Strings that match the pattern but hold an impossible date, such as month 13,
                // are reported as ignored too.
                if (!partes.Success || !tentarLerData(partes.Groups[1].Value, out var dataInstalacao)) {
                    entradasIgnoradas.Add(entrada);
                    continue;
                }
                yield return new HistoricoInstalacao {
                    ChaveOrigem = HistoricoInstalacao.ORIGEM_WINDOWS,
                    Data = dataInstalacao,
                    PrimeiraData = dataInstalacao,
                    Tipo = "Instalação completa",
                    Anterior = true,
                    Referencia = partes.Groups[2].Value.Trim()
                };
            }
        }

        // Une apenas implantações adjacentes com a mesma versão de WEB, mantendo a ordem cronológica.
        public static IList<HistoricoInstalacao> AgruparImplantacoesSeguidas(IEnumerable<HistoricoInstalacao> historicos)
        {
            var agrupados = new List<HistoricoInstalacao>();
            foreach (var historico in historicos) {
                // Only the last kept entry is compared, so the references A, A, B, A give three
                // groups: A twice, B, then A.
                var ultimo = agrupados.LastOrDefault();
                if (ultimo != null && string.Equals(ultimo.Referencia, historico.Referencia, StringComparison.OrdinalIgnoreCase)) {
                    ultimo.Quantidade++;
                    // The kept entry is mutated in place, and with newest-first input PrimeiraData
                    // ends as the oldest date of the run.
                    ultimo.PrimeiraData = historico.Data;
                } else {
                    agrupados.Add(historico);
                }
            }
            return agrupados;
        }

        public static string ObterValor(PSObject configuracoes, string caminho)
        {
            if (string.IsNullOrWhiteSpace(caminho))
                return null;
            object atual = configuracoes;
            // Follows one property per dot-separated segment, so "dadosRelease.referencia" reads
            // configuracoes.dadosRelease.referencia. A missing property or a non-PSObject value
            // partway through makes the result null.
            foreach (var propriedade in caminho.Split('.')) {
                // An empty segment, as in "a..b", ends the lookup with null.
                if (propriedade.Length == 0)
                    return null;
                atual = (atual as PSObject)?.Properties[propriedade]?.Value;
            }
            if (atual == null)
                return null;
            return atual.ToString();
        }

        // Atualiza apenas uma propriedade já existente; devolve false quando o caminho não existe.
        public static bool DefinirValor(PSObject configuracoes, string caminho, object valor)
        {
            // Every segment except the last navigates through nested objects, and the last one
            // must already exist as a property, because nothing is created.
            var partes = (caminho ?? string.Empty).Split('.');
            PSObject destino = configuracoes;
            foreach (var nome in partes.Take(partes.Length - 1))
                destino = destino?.Properties[nome]?.Value as PSObject;
            var propriedade = destino?.Properties[partes.Last()];
            if (propriedade == null)
                return false;
            propriedade.Value = valor;
            return true;
        }

        private static IEnumerable<object> comoLista(object valor)
        {
            if (valor == null)
                return Enumerable.Empty<object>();
            // Only object[] counts as a list, so any other value, including other collection
            // types, is wrapped as a single item.
            if (valor is object[] lista)
                return lista;
            return new[] { valor };
        }

        // Descreve as etapas que falharam na implantação usando seus nomes de exibição.
        private static string textoEtapasComErro(object valor)
        {
            // Null and blank entries are dropped before their display names are looked up, so two
            // failed steps give " (com erro em X, Y)".
            var etapas = comoLista(valor).Select(entrada => entrada == null ? null : entrada.ToString())
                .Where(entrada => !string.IsNullOrWhiteSpace(entrada)).Select(EtapasExecucao.NomeExibicao).ToList();
            return etapas.Count == 0 ? "" : " (com erro em " + string.Join(", ", etapas) + ")";
        }

        private static bool tentarLerData(string texto, out DateTime data) =>
            DateTime.TryParseExact((texto ?? "").Trim(), FORMATO_DATA, CultureInfo.InvariantCulture, DateTimeStyles.None, out data);

        private static IEnumerable<HistoricoInstalacao> lerImplantacoes(PSObject configuracoes, IList<string> entradasIgnoradas)
        {
            foreach (var implantacao in comoLista(configuracoes.Properties["historicoImplantacoes"]?.Value).OfType<PSObject>()) {
                // A record without a parseable "data" value is skipped and reported by its
                // ToString text.
                if (!tentarLerData(implantacao.Properties["data"]?.Value?.ToString(), out var dataImplantacao)) {
                    entradasIgnoradas.Add(implantacao.ToString());
                    continue;
                }
                // ChaveOrigem is left unset here because Ler assigns it per origin. Tipo is the
                // Linux label only when "tipo" is exactly "linux", and the interrupted suffix
                // needs a boolean true.
                yield return new HistoricoInstalacao {
                    Data = dataImplantacao,
                    Tipo = (implantacao.Properties["tipo"]?.Value?.ToString() == "linux" ? "Executar apenas sistemas Linux" : "Instalação completa")
                        + ((implantacao.Properties["interrompida"]?.Value as bool? == true) ? " (interrompida)" : "")
                        + textoEtapasComErro(implantacao.Properties["etapasComErro"]?.Value),
                    Referencia = implantacao.Properties["releaseWeb"]?.Value?.ToString()?.Trim(),
                    Sistemas = comoLista(implantacao.Properties["sistemas"]?.Value).OfType<PSObject>().Select(sistema => new VersaoSistemaInstalada {
                        Chave = sistema.Properties["chave"]?.Value?.ToString(),
                        Nome = sistema.Properties["nome"]?.Value?.ToString(),
                        Caminho = sistema.Properties["caminho"]?.Value?.ToString(),
                        Versao = sistema.Properties["versao"]?.Value?.ToString()
                    }).ToList()
                };
            }
        }
    }
}
