/*
 * Assigns a severity to each log line. It keeps state between calls, so every line of a traceback
 * block counts as an error, which means lines must be fed in order.
 */
using System.Text.RegularExpressions;

namespace SelsaTro.Views
{
    public enum NivelLog
    {
        Info,
        Sucesso,
        Aviso,
        Erro
    }

    /// <summary>
    /// Severity of one line on its own, from the runner's [ERRO]/[WARN] prefixes and the words the
    /// scripts write.
    /// </summary>
    public static class NivelLinhaLog
    {
        private static readonly Regex Erro = new Regex(
            @"\[erro\]|\b(erros?|error|falha|falhou|exception|exce[cç][aã]o|fatal)\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private static readonly Regex Aviso = new Regex(
            @"\[warn\]|\b(aviso|warning|aten[cç][aã]o)\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private static readonly Regex Sucesso = new Regex(
            @"\b(sucesso|success|conclu[ií]d[ao]s?)\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        public static NivelLog Classificar(string linha)
        {
            var texto = linha ?? "";
            if (Erro.IsMatch(texto))
                return NivelLog.Erro;
            if (Aviso.IsMatch(texto))
                return NivelLog.Aviso;
            return Sucesso.IsMatch(texto) ? NivelLog.Sucesso : NivelLog.Info;
        }
    }

    public sealed class ClassificadorLinhasLog
    {
        private static readonly Regex Cabecalho = new Regex(
            @"^(\d{1,2}/\d{1,2}/\d{4} \d{1,2}:\d{2}:\d{2} )?(MU> ?)?",
            RegexOptions.CultureInvariant);
        private static readonly Regex InicioTraceback = new Regex(
            @"^\s*traceback \(most recent call last\)",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private bool emTraceback;

        public NivelLog Classificar(string linha)
        {
            var texto = (linha ?? "").Substring(Cabecalho.Match(linha ?? "").Length).TrimEnd();
            if (emTraceback)
            {
                // Blank or indented lines keep the block open. The first unindented line, usually
                // the exception message, is still an error and closes the block.
                emTraceback = texto.Length == 0 || char.IsWhiteSpace(texto[0]);
                return NivelLog.Erro;
            }
            if (InicioTraceback.IsMatch(texto))
            {
                emTraceback = true;
                return NivelLog.Erro;
            }
            return NivelLinhaLog.Classificar(linha);
        }
    }
}
