/*
 * Custom WPF element that draws one or more numeric series as lines on a shared vertical scale.
 * Mostrar stores the series and asks for a repaint. OnRender picks the top of the scale (fixed
 * Maximo or a rounded value above the peak) and a horizontal capacity of at least PontosMinimos
 * slots. It draws grid and labels unless Compacto, then each series aligned to the right edge, so
 * the newest value always sits at the right. NaN values break a series into separate line pieces,
 * and the area under the line is filled only when there is exactly one series.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace SelsaTro.Views
{
    public sealed class GraficoLinha : FrameworkElement
    {
        /// <summary>
        /// Minimum number of horizontal slots; shorter series occupy only the right part of the
        /// width.
        /// </summary>
        public const int PontosMinimos = 60;

        private static readonly Typeface Fonte = new Typeface("Segoe UI");

        private IList<SerieGrafico> series = new List<SerieGrafico>();

        /// <summary>
        /// Formats the axis labels; by default it writes the value with no decimals in the current
        /// culture.
        /// </summary>
        public Func<double, string> FormatarValor { get; set; } = valor => valor.ToString("0", CultureInfo.CurrentCulture);
        public bool EmBytes { get; set; }
        /// <summary>
        /// When set, replaces the automatic scale for both labels and line height.
        /// </summary>
        public double? Maximo { get; set; }
        /// <summary>
        /// Removes the margins, grid and labels and uses a thinner pen.
        /// </summary>
        public bool Compacto { get; set; }

        public void Mostrar(IList<SerieGrafico> novasSeries)
        {
            // A null list becomes empty, so OnRender can always enumerate it.
            series = novasSeries ?? new List<SerieGrafico>();
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            double largura = ActualWidth;
            double altura = ActualHeight;
            if (largura < 10 || altura < 10)
                return;
            // Filling the full bounds with a transparent brush makes the whole element, not only
            // the lines, respond to hit testing.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, largura, altura));

            // NaN values and null series are ignored; with no data the peak is 0.
            double maiorValor = series.SelectMany(s => s.Valores ?? Enumerable.Empty<double>()).Where(v => !double.IsNaN(v)).DefaultIfEmpty(0).Max();
            double maximo = Maximo ?? (EmBytes ? escalaBytes(maiorValor) : escalaAgradavel(maiorValor));
            // The longest series sets the width, but never fewer than 60 slots, so a few points
            // don't stretch across the whole chart.
            int capacidade = Math.Max(PontosMinimos, series.Select(serie => serie.Valores?.Count ?? 0).DefaultIfEmpty(0).Max());
            double margemEsquerda = Compacto ? 0 : 56;
            double margemInferior = Compacto ? 0 : 4;
            Rect area = new Rect(margemEsquerda, 2, Math.Max(1, largura - margemEsquerda), Math.Max(1, altura - 2 - margemInferior));
            // FormattedText needs the display scale to lay out the labels.
            double pixel = VisualTreeHelper.GetDpi(this).PixelsPerDip;

            if (!Compacto)
            {
                Pen grade = new Pen(new SolidColorBrush(Color.FromRgb(218, 218, 218)), 1);
                grade.Freeze();
                // Five lines at 0, 25, 50, 75 and 100% of the maximum, each labelled to the left,
                // ending 8 px before the plot area.
                for (int divisao = 0; divisao <= 4; divisao++)
                {
                    double y = area.Bottom - area.Height * divisao / 4;
                    dc.DrawLine(grade, new Point(area.Left, y), new Point(area.Right, y));
                    FormattedText texto = new FormattedText(
                        FormatarValor(maximo * divisao / 4), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        Fonte, 10, new SolidColorBrush(Color.FromRgb(100, 99, 99)), pixel);
                    dc.DrawText(texto, new Point(area.Left - texto.Width - 8, y - texto.Height / 2));
                }
            }

            foreach (SerieGrafico serie in series)
                desenharSerie(dc, serie, area, maximo, capacidade, series.Count == 1);
        }

        private void desenharSerie(DrawingContext dc, SerieGrafico serie, Rect area, double maximo, int capacidade, bool preencher)
        {
            var valores = serie.Valores;
            if (valores == null || valores.Count == 0) return;
            // Example: a width of 590 with 60 slots gives 10 px between points. The first point is
            // placed so the last one lands on area.Right.
            double passo = area.Width / Math.Max(1, capacidade - 1);
            double inicio = area.Right - passo * (valores.Count - 1);
            // Each value is clamped to 0–1 of the maximum, so peaks above a fixed Maximo stay
            // inside the plot.
            Func<int, Point> posicao = i => new Point(inicio + passo * i,
                area.Bottom - area.Height * Math.Max(0, Math.Min(1, valores[i] / maximo)));

            StreamGeometry linha = new StreamGeometry();
            StreamGeometry areaPreenchida = new StreamGeometry();
            using (StreamGeometryContext traco = linha.Open())
            using (StreamGeometryContext preenchimento = areaPreenchida.Open())
            {
                // Each run of non-NaN values becomes its own figure, and NaN runs are skipped,
                // leaving gaps.
                for (int i = 0; i < valores.Count; )
                {
                    while (i < valores.Count && double.IsNaN(valores[i]))
                        i++;
                    if (i >= valores.Count)
                        break;
                    int segmentoInicio = i;
                    traco.BeginFigure(posicao(i), false, false);
                    // The fill figure is closed and starts and ends on the baseline, forming the
                    // area under that segment.
                    preenchimento.BeginFigure(new Point(posicao(i).X, area.Bottom), true, true);
                    preenchimento.LineTo(posicao(i), false, false);
                    for (i++; i < valores.Count && !double.IsNaN(valores[i]); i++)
                    {
                        traco.LineTo(posicao(i), true, true);
                        preenchimento.LineTo(posicao(i), false, false);
                    }
                    preenchimento.LineTo(new Point(posicao(i - 1).X, area.Bottom), false, false);
                    // A segment with a single point gets a 2 px horizontal stroke so it stays
                    // visible.
                    if (i - 1 == segmentoInicio)
                        traco.LineTo(new Point(posicao(segmentoInicio).X + 2, posicao(segmentoInicio).Y), true, true);
                }
            }
            if (preencher)
            {
                // Works on a copy so the reduced opacity doesn't touch the brush used for the
                // line.
                Brush fundo = serie.Cor.Clone();
                fundo.Opacity = 0.15;
                dc.DrawGeometry(fundo, null, areaPreenchida);
            }
            dc.DrawGeometry(null, new Pen(serie.Cor, Compacto ? 1.5 : 2) { LineJoin = PenLineJoin.Round }, linha);
        }

        /// <summary>
        /// A escala de memória cresce em potências de 2 a partir de 64 MiB, para que as marcas
        /// caiam em valores redondos de bytes.
        /// </summary>
        private static double escalaBytes(double valor)
        {
            // Example: a 100 MiB peak needs 110 MiB, so 64 MiB doubles once to 128 MiB.
            double maximo = 64.0 * 1024 * 1024;
            while (maximo < valor * 1.1)
                maximo *= 2;
            return maximo;
        }

        private static double escalaAgradavel(double valor)
        {
            // Covers no data or an all-zero series, where the logarithm below cannot be used.
            if (valor <= 0) return 1;
            // Example: 73 gives a power of 10 and needs at least 80.3; 10, 20, 25 and 50 fall
            // short, so the result is 100.
            double potencia = Math.Pow(10, Math.Floor(Math.Log10(valor)));
            foreach (double opcao in new[] { 1.0, 2, 2.5, 5, 10 })
                if (opcao * potencia >= valor * 1.1) return opcao * potencia;
            // Reached when even ten times the power misses the 10% margin: 95 needs 104.5 but gets
            // 100, which still holds the peak with less headroom.
            return 10 * potencia;
        }
    }
}
