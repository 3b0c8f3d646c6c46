/*
 * Exercises the static helpers behind the receivables-due start date: field validation, date
 * normalization, choosing the value to save or show, and the silence-hours check.
 */
using System.Linq;
using SelsaTro.CasosDeUso;
using Xunit;
using Calcular = SelsaTro.CasosDeUso.CalcularDataInicioContasAReceberAVencer;

namespace SelsaTro.Tests
{
    public class ContasAReceberAVencerTests
    {
        [Fact]
        public void ValidaNormalizaEDetectaSilencio()
        {
            // Each of the four fields is invalid in its own way (day 32, non-numeric hour, minute
            // 60, 30 February), and the test expects one message per field.
            Assert.Equal(4, Calcular.ObterMensagensValidacao(new ConfiguracaoContasAReceberAVencer
                { DiasVencimento = "32", Hora = "x", Minuto = "60", DataInicio = "2024-02-30" }).Count);
            // A blank day count, an hour padded with spaces and a leap-day date with a time part
            // must all pass.
            Assert.Empty(Calcular.ObterMensagensValidacao(new ConfiguracaoContasAReceberAVencer
                { DiasVencimento = "", Hora = " 23 ", DataInicio = "2024-02-29T10:00:00" }));

            Assert.Equal("2024-01-05", Calcular.NormalizarData(new System.DateTime(2024, 1, 5, 13, 0, 0)));
            Assert.Equal(new object[] { 7, 12, "1a" }, new[] { Calcular.ObterValorParaGravar(" ", 7), Calcular.ObterValorParaGravar("12", 7), Calcular.ObterValorParaGravar("1a", 7) });
            Assert.Equal("9", Calcular.ObterTextoParaExibir(null, 9));
            // Only "20" and "8" count as silence; "9", blank and non-numeric input do not.
            Assert.Equal(new[] { true, true, false, false, false },
                new[] { "20", "8", "9", "", "abc" }.Select(Calcular.EstaNoHorarioDeSilencio));
        }
    }
}
