/*
 * Builds a preview of what a deployment will change. The settings object is serialized through
 * PowerShell's ConvertTo-Json and sent, together with the Linux-only flag, the image map and the
 * history, as a single JSON line on the standard input of a Python script. The script answers with
 * one JSON object per line. The first object, the one carrying "linhas", sets the whole plan; each
 * later object replaces one row by its key and may add the web release reference or a Docker
 * version. The script is killed after 25 seconds. Partial results are kept with a warning, but a
 * run with no plan is an error.
 */
using SelsaTro.Comum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SelsaTro.CasosDeUso
{
    /// <summary>
    /// Chave identifies the row when later messages replace it.
    /// </summary>
    public sealed class LinhaRevisaoImplantacao
    {
        public string Chave { get; set; }
        public string Nome { get; set; }
        public string Grupo { get; set; }
        public string Atual { get; set; }
        public string Destino { get; set; }
        public string Referencia { get; set; }
        public string Acao { get; set; }
        public string Detalhe { get; set; }
    }

    /// <summary>
    /// When the script sends an action as a plain string, only Descricao is set.
    /// </summary>
    public sealed class AcaoRevisaoImplantacao
    {
        public string Nome { get; set; }
        public string Descricao { get; set; }
    }

    public sealed class RevisaoImplantacao
    {
        public IList<LinhaRevisaoImplantacao> Linhas { get; private set; }
        public IList<AcaoRevisaoImplantacao> Acoes { get; private set; }
        public IList<string> ForaDaExecucao { get; private set; }
        public IList<string> ForaDaExecucaoLinux { get; private set; }
        public bool LinuxConfigurado { get; private set; }
        public bool ReiniciaIis { get; private set; }
        public bool ReiniciaLinux { get; private set; }
        public string ReleaseWebRevisado { get; private set; }
        public string Aviso { get; private set; }

        /// <summary>
        /// Compact JSON object keyed by each dockerRevisado's "chave"; null rather than "{}" when
        /// none arrived.
        /// </summary>
        public string VersoesDockerRevisadas =>
            versoesDocker.HasValues ? versoesDocker.ToString(Formatting.None) : null;

        readonly JObject versoesDocker = new JObject();

        public static Task<RevisaoImplantacao> ConsultarAsync(
            PSObject configuracoes,
            bool somenteLinux,
            IDictionary<string, string> imagensLinux,
            IDictionary<string, string> historico,
            string diretorioScripts,
            CancellationToken cancelamento)
        {
            // The token only stops a start that has not yet happened; after that, consultar checks
            // it itself.
            return Task.Run(() =>
            {
                using (var ps = PowerShell.Create())
                {
                    // Depth 60 keeps nested settings from being cut off at ConvertTo-Json's
                    // shallow default depth, and Compress yields a single line.
                    var converted = ps.AddCommand("ConvertTo-Json")
                        .AddParameter("InputObject", configuracoes)
                        .AddParameter("Depth", 60)
                        .AddParameter("Compress")
                        .Invoke();
                    if (ps.HadErrors || converted.Count != 1)
                        throw new InvalidOperationException("Falha ao preparar a configuração para a revisão.");

                    var entrada = new JObject
                    {
                        ["configuracoes"] = JObject.Parse(converted[0].ToString()),
                        ["somenteLinux"] = somenteLinux,
                        ["imagensLinux"] = imagensLinux == null
                            ? JValue.CreateNull()
                            : JToken.FromObject(imagensLinux),
                        ["historico"] = JObject.FromObject(historico)
                    };
                    return consultar(entrada, diretorioScripts, cancelamento);
                }
            }, cancelamento);
        }

        static RevisaoImplantacao consultar(JObject entrada, string diretorioScripts,
            CancellationToken cancelamento)
        {
            // Starts true only when the setting is a JSON boolean true; a string "true" gives
            // false. The script's plan may override it later.
            var configurarLinux = entrada.SelectToken("configuracoes.acessos.servidorLinux.configurar")
                as JValue;
            var revisao = new RevisaoImplantacao
            {
                LinuxConfigurado = configurarLinux?.Value is bool configurado && configurado
            };

            // The linked source fires on the caller's cancellation or after the 25-second timer.
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancelamento))
            using (var processo = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = Environment.OSVersion.Platform == PlatformID.Win32NT ? "C:\\galraroWeb\\python\\python.exe" : "python3",
                    Arguments = "-X utf8 -u prever_implantacao.py",
                    WorkingDirectory = Path.Combine(diretorioScripts, "scriptsPython"),
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8
                }
            })
            {
                cancelamento.ThrowIfCancellationRequested();
                // Keeps the child from inheriting any value of this variable from the current
                // process's environment.
                processo.StartInfo.EnvironmentVariables.Remove("MU_VERSOES_DOCKER_REVISADAS");
                processo.Start();
                // The timer starts after Start, so the 25 seconds cover only the script's own run.
                timeout.CancelAfter(TimeSpan.FromSeconds(25));
                // Killing the process closes its pipes, which ends the read loop below or raises
                // the IOException caught after it.
                var registroCancelamento = timeout.Token.Register(() =>
                {
                    try
                    {
                        if (!processo.HasExited)
                            processo.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                        // O processo terminou entre a ultima verificação e o kill.
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        // Processos protegidos podem impedir o kill; a saída será tratada por timeout.
                    }
                });
                try
                {
                    // No handler is attached, so stderr is drained and discarded, which keeps the
                    // child from blocking on a full pipe.
                    processo.BeginErrorReadLine();
                    try
                    {
                        // Raw UTF-8 bytes match the script's -X utf8 mode; closing stdin marks the
                        // end of the single input line.
                        byte[] bytes = Encoding.UTF8.GetBytes(entrada.ToString(Formatting.None));
                        processo.StandardInput.BaseStream.Write(bytes, 0, bytes.Length);
                        processo.StandardInput.Close();

                        string mensagem;
                        // Each line must be one complete JSON object; anything else makes
                        // JObject.Parse throw out of consultar.
                        while ((mensagem = processo.StandardOutput.ReadLine()) != null)
                            revisao.receber(JObject.Parse(mensagem));
                    }
                    catch (System.IO.IOException) when (timeout.IsCancellationRequested)
                    {
                        // O processador pode encerrar o fluxo de entrada/saída durante o cancelamento.
                    }
                    // Once stdout has closed, this wait makes ExitCode available.
                    processo.WaitForExit();
                }
                finally
                {
                    // Disposed before the results are checked, so the kill callback can no longer
                    // run.
                    registroCancelamento.Dispose();
                }
                // Cancellation by the caller throws even when a partial plan exists.
                cancelamento.ThrowIfCancellationRequested();
                // Without the first message there is nothing to show, whatever the exit code.
                if (revisao.Linhas == null)
                    throw new InvalidOperationException("O script de revisão não retornou o plano da implantação.");
                // After a timeout or a non-zero exit, rows that received no update keep the values
                // from the first message.
                if (timeout.IsCancellationRequested || processo.ExitCode != 0)
                    revisao.Aviso =
                        "A consulta de versões terminou antes de verificar todos os sistemas. " +
                        "Confira os destinos pendentes.";
            }
            return revisao;
        }

        void receber(JObject mensagem)
        {
            if (mensagem["linhas"] != null)
            {
                // For example, {"linhas":[…],"acoes":["texto"]} gives one action with only
                // Descricao set, empty excluded lists and both restart flags false.
                Linhas = mensagem["linhas"].ToObject<List<LinhaRevisaoImplantacao>>();
                Acoes = (mensagem["acoes"] as JArray)?.Select(acao =>
                    acao.Type == JTokenType.String
                        ? new AcaoRevisaoImplantacao { Descricao = (string)acao }
                        : acao.ToObject<AcaoRevisaoImplantacao>()).ToList()
                    ?? new List<AcaoRevisaoImplantacao>();
                ForaDaExecucao = mensagem["foraDaExecucao"]?.ToObject<List<string>>()
                    ?? new List<string>();
                ForaDaExecucaoLinux = mensagem["foraDaExecucaoLinux"]?.ToObject<List<string>>()
                    ?? new List<string>();
                // An absent or null value keeps the value read from the configuration; the restart
                // flags default to false.
                LinuxConfigurado = (bool?)mensagem["linuxConfigurado"] ?? LinuxConfigurado;
                ReiniciaIis = (bool?)mensagem["reiniciaIis"] ?? false;
                ReiniciaLinux = (bool?)mensagem["reiniciaLinux"] ?? false;
                return;
            }
            var nova = mensagem["linha"].ToObject<LinhaRevisaoImplantacao>();
            // An update whose Chave is not in the plan, or one that arrives before the plan,
            // throws and ends the read.
            int indice = Linhas.IndexOf(Linhas.First(linha => linha.Chave == nova.Chave));
            Linhas[indice] = nova;
            // Keeps the last non-null reference reported.
            ReleaseWebRevisado = (string)mensagem["releaseWebRevisado"] ?? ReleaseWebRevisado;
            var revisado = mensagem["dockerRevisado"] as JObject;
            // A later entry with the same chave overwrites the earlier one.
            if (revisado != null)
                versoesDocker[(string)revisado["chave"]] = revisado;
        }
    }
}
