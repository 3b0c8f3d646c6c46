/*
 * Checks and converts the text fields of the Contas a Receber a Vencer form between the text the
 * form shows and the values it stores. TentarObterInteiro is the shared numeric rule: a blank
 * field takes its default, and any other value must parse as an integer inside an inclusive range.
 * ObterMensagensValidacao applies that rule to the number of days, the hour and the minute, then
 * requires a valid start date, and returns one message per failing field in that fixed order.
 * ObterValorParaGravar and ObterTextoParaExibir convert between form text and stored values.
 * NormalizarData reduces a DateTime or a date-time string to yyyy-MM-dd.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SelsaTro.CasosDeUso
{
    /// <summary>
    /// Valida e normaliza os campos do serviço de Contas a Receber a Vencer (galraroWeb.yaml).
    /// </summary>
    public static class CalcularDataInicioContasAReceberAVencer
    {
        /// <summary>
        /// FormatoData is used both as the exact parse and output pattern and, through its length
        /// of 10, as the position where a trailing time part begins.
        /// </summary>
        public const string FormatoData = "yyyy-MM-dd";
        public const int DiasVencimentoPadrao = 7;
        public const int HoraPadrao = 9;
        public const int MinutoPadrao = 0;

        /// <summary>
        /// The silence window wraps past midnight, so EstaNoHorarioDeSilencio tests hour &gt;= 20
        /// OR hour &lt; 9 rather than AND.
        /// </summary>
        private const int HoraInicioSilencio = 20;
        private const int HoraFimSilencio = 9;

        /// <summary>
        /// True quando a hora salva cai no silêncio operacional (20:00 até 08:59).
        /// </summary>
        public static bool EstaNoHorarioDeSilencio(string hora)
        {
            // A blank hour becomes the default 9, which is outside the window. Text that is not a
            // number, or that falls outside 0–23, also returns false instead of throwing.
            if (!TentarObterInteiro(hora, HoraPadrao, 0, 23, out var horaNormalizada))
            {
                return false;
            }

            // For example, "21" gives 21 >= 20, which is true; "8" gives 8 < 9, which is true; "9"
            // fails both tests and returns false.
            return horaNormalizada >= HoraInicioSilencio || horaNormalizada < HoraFimSilencio;
        }

        /// <summary>
        /// Lista os problemas dos campos do serviço de Contas a Receber a Vencer, se houver.
        /// </summary>
        public static List<string> ObterMensagensValidacao(ConfiguracaoContasAReceberAVencer configuracao)
        {
            var mensagens = new List<string>();

            // Blank numeric fields pass validation because TentarObterInteiro swaps in the default
            // before the range check.
            if (!TentarObterInteiro(configuracao.DiasVencimento, DiasVencimentoPadrao, 1, 31, out _))
            {
                mensagens.Add("Período inválido. Informe um número de dias entre 1 e 31.");
            }

            if (!TentarObterInteiro(configuracao.Hora, HoraPadrao, 0, 23, out _))
            {
                mensagens.Add("Hora inválida. Informe um valor entre 0 e 23.");
            }

            if (!TentarObterInteiro(configuracao.Minuto, MinutoPadrao, 0, 59, out _))
            {
                mensagens.Add("Minuto inválido. Informe um valor entre 0 e 59.");
            }

            // Unlike the numeric fields, the date has no default. A null or blank DataInicio
            // normalizes to null and always produces this message.
            if (NormalizarData(configuracao.DataInicio) == null)
            {
                mensagens.Add("Data inicial inválida. Escolha a data do primeiro disparo.");
            }

            return mensagens;
        }

        /// <summary>
        /// Converte o texto do formulário em inteiro (ou mantém o texto quando não for numérico).
        /// </summary>
        public static object ObterValorParaGravar(string texto, int valorPadrao)
        {
            // A blank field is stored as the default. "07" is stored as the int 7. Text that does
            // not parse, such as "abc", is returned trimmed as a string, so the entry is kept as
            // typed.
            if (string.IsNullOrWhiteSpace(texto))
            {
                return valorPadrao;
            }

            if (int.TryParse(texto.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var valor))
            {
                return valor;
            }

            return texto.Trim();
        }

        /// <summary>
        /// Texto exibido no formulário a partir do valor lido do yaml.
        /// </summary>
        public static string ObterTextoParaExibir(object valor, int valorPadrao)
        {
            // Any stored value is turned into invariant text, so the int 7 shows as "7". A null or
            // blank value falls back to the default.
            var texto = valor == null ? null : Convert.ToString(valor, CultureInfo.InvariantCulture);
            if (!string.IsNullOrWhiteSpace(texto))
            {
                return texto.Trim();
            }

            return valorPadrao.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converte valor do yaml (yyyy-MM-dd ou yyyy-MM-ddTHH:mm:ss) em yyyy-MM-dd.
        /// </summary>
        public static string NormalizarData(object valor)
        {
            if (valor == null)
            {
                return null;
            }

            // The time part of a DateTime is dropped; only the date is formatted.
            if (valor is DateTime dataOriginal)
            {
                return dataOriginal.ToString(FormatoData, CultureInfo.InvariantCulture);
            }

            var texto = Convert.ToString(valor, CultureInfo.InvariantCulture).Trim();
            // A string longer than 10 characters is cut to its first 10 only when index 10 holds
            // 'T'. A space-separated date and time is not cut and then fails the exact parse.
            if (texto.Length > FormatoData.Length && texto[FormatoData.Length] == 'T')
            {
                texto = texto.Substring(0, FormatoData.Length);
            }

            // The parse is exact, so a single-digit month or day is rejected and the method
            // returns null.
            if (!DateTime.TryParseExact(texto, FormatoData, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data))
            {
                return null;
            }

            return data.ToString(FormatoData, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A blank value returns true with the default. Otherwise the value must parse and satisfy
        /// minimo &lt;= valor &lt;= maximo, with both limits inclusive.
        /// </summary>
        private static bool TentarObterInteiro(string texto, int valorPadrao, int minimo, int maximo, out int valor)
        {
            if (string.IsNullOrWhiteSpace(texto))
            {
                valor = valorPadrao;
                return true;
            }

            // NumberStyles.Integer accepts a leading sign and surrounding whitespace, so "+5"
            // parses, while "5.0" fails.
            if (!int.TryParse(texto.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out valor))
            {
                return false;
            }

            return valor >= minimo && valor <= maximo;
        }
    }
}
