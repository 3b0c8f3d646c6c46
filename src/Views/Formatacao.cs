/*
 * Turns raw byte counts, percentages, time spans and container states from the server layer into
 * short pt-BR display texts and colour key names for the row models. Also holds the plain data for
 * one chart series.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SelsaTro.CasosDeUso.ServidorLinux;

namespace SelsaTro.Views
{
    /// <summary>Formatação dos números absurdos do Docker em uso humano.</summary>
    public static class Formatar
    {
        /// <summary>
        /// The pt-BR culture writes a comma as the decimal separator, e.g. "1,5 GB".
        /// </summary>
        private static readonly CultureInfo Brasil = new CultureInfo("pt-BR");

        public static string Bytes(long bytes)
        {
            string[] unidades = { "B", "KB", "MB", "GB", "TB" };
            double valor = bytes;
            int i = 0;
            // Divides by 1024 until the value falls below 1024 or reaches TB, e.g. 1610612736
            // bytes goes to 1572864 KB, 1536 MB, then 1,5 GB; values past that stay in TB, and
            // negative input never enters the loop.
            while (valor >= 1024 && i < unidades.Length - 1)
            {
                valor /= 1024;
                i++;
            }
            // Below 1024 the exact integer is printed with no decimal, e.g. "999 B".
            return i == 0
                ? string.Format("{0} B", bytes)
                : valor.ToString("0.0", Brasil) + " " + unidades[i];
        }

        public static string Percentual(double valor)
        {
            // One decimal below 10 and none from 10 up, e.g. 3.456 gives "3,5%" and 42.7 gives
            // "43%".
            return valor.ToString(valor < 10 ? "0.0" : "0", Brasil) + "%";
        }

        public static string Tempo(TimeSpan duracao)
        {
            // Each unit is truncated rather than rounded, e.g. 89 minutes gives "1 h" and 47 hours
            // gives "1 d"; negative spans also fall under "< 1 min".
            if (duracao.TotalMinutes < 1)
            {
                return "< 1 min";
            }
            if (duracao.TotalHours < 1)
            {
                return string.Format("{0} min", (int)duracao.TotalMinutes);
            }
            if (duracao.TotalDays < 1)
            {
                return string.Format("{0} h", (int)duracao.TotalHours);
            }
            return string.Format("{0} d", (int)duracao.TotalDays);
        }

        /// <summary>Cor de referência que resume o estado do container, distinguindo um container que falhou de um que foi parado.</summary>
        public static string IndicadorContainer(ContainerDocker c)
        {
            switch (c.Estado)
            {
                case "running":
                    return c.Saude == "unhealthy" ? "Erro" : c.Saude == "starting" ? "MuLaranja" : "Sucesso";
                case "restarting":
                case "removing":
                    return "MuLaranja";
                case "dead":
                    return "Erro";
                case "exited":
                    return SaidaComFalha(c) ? "Erro" : "Neutro400";
                default:
                    return "Neutro400";
            }
        }

        private static bool SaidaComFalha(ContainerDocker c)
        {
            // 0 é saída limpa. 143 é SIGTERM — encerramento normal, não falha. Qualquer outra coisa é falha.
            return c.CodigoSaida != 0 && c.CodigoSaida != 143;
        }

        public static string StatusContainer(ContainerDocker c)
        {
            switch (c.Estado)
            {
                case "running":
                    // Adds a health suffix only for running containers; any other health value
                    // adds nothing.
                    string saude = c.Saude == "healthy" ? " · saudável"
                        : c.Saude == "unhealthy" ? " · com falha na verificação de saúde"
                        : c.Saude == "starting" ? " · iniciando"
                        : "";
                    // E.g. started 2 hours earlier and healthy gives "Em execução há 2 h ·
                    // saudável".
                    return (c.IniciadoEm.HasValue
                        ? "Em execução há " + Tempo(DateTime.UtcNow - c.IniciadoEm.Value)
                        : "Em execução") + saude;

                case "exited":
                    // Shows the exit code and, when the finish time is known, how long ago the
                    // container stopped.
                    return string.Format("{0} (código {1})", SaidaComFalha(c) ? "Encerrado com erro" : "Parado", c.CodigoSaida)
                        + (c.FinalizadoEm.HasValue ? " há " + Tempo(DateTime.UtcNow - c.FinalizadoEm.Value) : "");

                case "restarting":
                    return "Reiniciando";
                case "removing":
                    return "Removendo";
                case "paused":
                    return "Pausado";
                case "created":
                    return "Criado (nunca iniciado)";
                case "dead":
                    return "Com falha (dead)";
                default:
                    // Any state not listed above is shown as its raw text.
                    return c.Estado;
            }
        }
    }

    /// <summary>
    /// Uma série do gráfico de linha — CPU ou memória por container no tempo.
    /// </summary>
    public sealed class SerieGrafico
    {
        /// <summary>
        /// Plain settable data with no change notification.
        /// </summary>
        public string Nome { get; set; }
        public Brush Cor { get; set; }
        public IReadOnlyList<double> Valores { get; set; }
    }
}
