/*
 * Integration tests that reach the test Linux server over SSH. The server's host-key fingerprint
 * is learned once by a connection that is refused for lacking confirmation; later sessions pass
 * that fingerprint so commands can run. Each test creates its own containers, images, volumes or
 * processes under unique names and removes them, mostly in finally blocks. Together the tests
 * cover server and container readings, container actions, logs, images and volumes, processes,
 * LorlaVo diagnostics, key and password handling, concurrent commands and timeouts, Docker access
 * errors, the Pix certificate check and the database connection test.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Renci.SshNet.Common;
using SelsaTro.CasosDeUso;
using SelsaTro.CasosDeUso.ServidorLinux;
using SelsaTro.Comum;
using Xunit;

namespace SelsaTro.Tests
{
    /// <summary>
    /// Over SSH to the server of stubs/servidor-linux/iniciar (host, user and password from
    /// SERVIDOR_LINUX_HOST, SERVIDOR_LINUX_USUARIO and SERVIDOR_LINUX_SENHA). All Docker tests sit in
    /// this one class, so they never run at the same time.
    /// </summary>
    public class ServidorLinuxTests
    {
        /// <summary>
        /// Each value falls back to a default when its environment variable is unset.
        /// </summary>
        internal static readonly string Host = Environment.GetEnvironmentVariable("SERVIDOR_LINUX_HOST") ?? "127.0.0.1";
        internal static readonly string Usuario = Environment.GetEnvironmentVariable("SERVIDOR_LINUX_USUARIO") ?? "selsatro";
        internal static readonly string Senha = Environment.GetEnvironmentVariable("SERVIDOR_LINUX_SENHA") ?? "selsatro-teste";
        /// <summary>
        /// Lazy runs the fingerprint probe once per process, and every test awaits the same task; a
        /// failed probe leaves a faulted task that later tests await again.
        /// </summary>
        static readonly Lazy<Task<string>> FingerprintDoServidor = new Lazy<Task<string>>(LerFingerprint);

        /// <summary>
        /// A null fingerprint means no host key is confirmed; user and password fall back to the
        /// environment values unless overridden.
        /// </summary>
        static DadosConexaoServidorLinux Conexao(string fingerprint, string usuario = null, string senha = null)
            => new DadosConexaoServidorLinux { TipoConexao = "SSH", Host = Host, Usuario = usuario ?? Usuario, Senha = senha ?? Senha, FingerprintHostSsh = fingerprint };

        /// <summary>
        /// Runs a no-op command without a confirmed key. The session then refuses the connection
        /// and throws an exception carrying the fingerprint it saw, which is the value returned.
        /// </summary>
        static async Task<string> LerFingerprint()
        {
            using (var sessao = new SessaoServidorLinux(Conexao(null)))
            {
                try
                {
                    await sessao.ExecutarAsync("true");
                }
                catch (ChaveSshNaoConfirmadaException chave)
                {
                    return chave.Fingerprint;
                }
                catch (SocketException ex)
                {
                    // A socket failure means nothing listens on port 22, so the message says how
                    // to start the test server.
                    throw new InvalidOperationException($"O servidor Linux de teste não responde em {Host}:22; rode stubs/servidor-linux/iniciar como root.", ex);
                }
            }
            // Getting here means the command ran although no key was confirmed.
            throw new InvalidOperationException("O servidor aceitou uma chave que ninguém confirmou.");
        }

        /// <summary>
        /// The session trusts the fingerprint learned by the shared probe.
        /// </summary>
        static async Task<SessaoServidorLinux> Sessao(string usuario = null)
            => new SessaoServidorLinux(Conexao(await FingerprintDoServidor.Value, usuario));

        /// <summary>
        /// Fails the test with the command and its error message when the exit is not successful.
        /// The output is trimmed, so ids printed by docker lose their trailing newline.
        /// </summary>
        static async Task<string> Rodar(SessaoServidorLinux sessao, string comando)
        {
            var saida = await sessao.ExecutarAsync(comando);
            Assert.True(saida.Sucesso, comando + ": " + saida.Mensagem);
            return saida.Saida.Trim();
        }

        /// <summary>
        /// The prefix plus eight hex digits of a new GUID keeps names from clashing with leftovers
        /// of earlier runs.
        /// </summary>
        static string NovoNome() => "teste-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        [Fact]
        public async Task Resumo_LeCpuMemoriaDiscoEHostDoServidor()
        {
            using var sessao = await Sessao();

            var resumo = await new DockerServidorLinux(sessao).ObterResumoAsync();

            // hostname and nproc in one command print two lines, matched against the summary's
            // host name and core count joined by a newline.
            Assert.Equal(await Rodar(sessao, "hostname; nproc"), resumo.Hostname + "\n" + resumo.Nucleos);
            Assert.InRange(resumo.CpuPercentual, 0, 100);
            Assert.InRange(resumo.MemoriaDisponivelBytes, 1, resumo.MemoriaTotalBytes);
            Assert.InRange(resumo.DiscoUsadoBytes, 1, resumo.DiscoTotalBytes);
            // The load average is three numbers separated by " · ".
            Assert.Matches(@"^[\d.]+ · [\d.]+ · [\d.]+$", resumo.CargaMedia);
            Assert.True(resumo.TempoLigado > TimeSpan.Zero);
        }

        [Fact]
        public async Task Containers_ListaComDetalhesEEstatisticas()
        {
            using var sessao = await Sessao();
            var docker = new DockerServidorLinux(sessao);
            string nome = NovoNome();
            // Publishes host port 18080 to 80, mounts a named volume and sets compose labels,
            // which should come back as Projeto "loja" and Servico "web". docker run -d prints the
            // container id used to find it.
            string id = await Rodar(sessao, $"docker run -d --name {nome} -p 18080:80 -v {nome}:/dados --label com.docker.compose.project=loja --label com.docker.compose.service=web selsatro/web:1");
            try
            {
                var container = (await docker.ObterContainersAsync()).Single(c => c.Id == id);

                Assert.Equal((nome, "loja", "web", "running", "selsatro/web:1"), (container.Nome, container.Projeto, container.Servico, container.Estado, container.Imagem));
                Assert.True(container.DetalhesCompletos && container.EmExecucao);
                var porta = Assert.Single(container.Portas);
                Assert.Equal((18080, "80"), (porta.PortaHost, porta.PortaInterna));
                Assert.Equal(new[] { nome }, container.Volumes);
                Assert.StartsWith("sha256:", container.ImagemId);
                // The start time must fall within the last minute, and a running container has no
                // finish time.
                Assert.InRange(container.IniciadoEm.Value, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddSeconds(1));
                Assert.Null(container.FinalizadoEm);
                Assert.True(container.MemoriaBytes > 0 && container.MemoriaLimiteBytes > container.MemoriaBytes);
                Assert.True(container.Pids >= 1 && container.CpuPercentual >= 0);
            }
            finally
            {
                // Removes the container before its volume, since Docker refuses to remove a volume
                // a container still uses.
                await Rodar(sessao, $"docker rm -f {id}; docker volume rm {nome}");
            }
        }

        [Fact]
        public async Task Acoes_ParamIniciamReiniciamEExcluemOContainer()
        {
            using var sessao = await Sessao();
            var docker = new DockerServidorLinux(sessao);
            // Only the id is set; the actions need nothing else.
            var container = new ContainerDocker { Id = await Rodar(sessao, $"docker run -d --name {NovoNome()} selsatro/web:1") };
            // Reads the list again each time; SingleOrDefault yields null once the container is
            // deleted.
            async Task<ContainerDocker> Lido() => (await docker.ObterListaContainersAsync()).SingleOrDefault(c => c.Id == container.Id);

            Assert.True((await docker.ExecutarAcaoAsync(container, AcaoContainer.Parar)).Sucesso);
            var parado = await Lido();
            // docker stop sends SIGTERM (15), so the exit code is 128 + 15 = 143.
            Assert.Equal(("exited", false, 143), (parado.Estado, parado.EmExecucao, parado.CodigoSaida));

            Assert.True((await docker.ExecutarAcaoAsync(container, AcaoContainer.Iniciar)).Sucesso);
            Assert.True((await Lido()).EmExecucao);
            // In the interpolated string, four braces become the two of Docker's Go template
            // {{.State.Pid}}. The PID before the restart must differ from the one after.
            string pid = await Rodar(sessao, $"docker inspect -f '{{{{.State.Pid}}}}' {container.Id}");

            Assert.True((await docker.ExecutarAcaoAsync(container, AcaoContainer.Reiniciar)).Sucesso);
            Assert.True((await Lido()).EmExecucao);
            Assert.NotEqual(pid, await Rodar(sessao, $"docker inspect -f '{{{{.State.Pid}}}}' {container.Id}"));

            Assert.True((await docker.ExecutarAcaoAsync(container, AcaoContainer.Excluir)).Sucesso);
            Assert.Null(await Lido());
        }

        [Fact]
        public async Task LogsEInspecao_DoContainer()
        {
            using var sessao = await Sessao();
            var docker = new DockerServidorLinux(sessao);
            string nome = NovoNome();
            // The container prints a line to stdout, a red ANSI-colored error to stderr, then
            // "fim", and sleeps forever so it keeps running. CitarArgumento quotes the script as a
            // single shell argument.
            var container = new ContainerDocker { Id = await Rodar(sessao, $"docker run -d --name {nome} selsatro/web:1 sh -c " +
                SessaoServidorLinux.CitarArgumento(@"echo primeira; sleep 0.2; printf '\033[31mErro\033[0m grave\n' >&2; sleep 0.2; echo fim; exec sleep infinity")) };
            try
            {
                string logs = "";
                // Polls up to 50 times, 100 ms apart, until "fim" shows up in the logs.
                for (int i = 0; i < 50 && !logs.Contains("fim"); i++, await Task.Delay(100))
                    logs = await docker.ObterLogsAsync(container, 10, true);

                // With timestamps on, each line starts with an ISO UTC time, the ANSI color codes
                // are gone and the stderr line is interleaved in order.
                Assert.Matches(@"^\d{4}-\d\d-\d\dT[\d:.]+Z primeira\n\S+ Erro grave\n\S+ fim\n$", logs);
                // A tail of one line without timestamps returns only the last line.
                Assert.Equal("fim\n", await docker.ObterLogsAsync(container, 1, false));
                var inspecao = await docker.ObterInspecaoAsync(container);
                // docker inspect reports the name with a leading slash.
                Assert.Equal(("/" + nome, true), ((string)inspecao["Name"], (bool)inspecao["State"]["Running"]));
            }
            finally
            {
                await Rodar(sessao, "docker rm -f " + container.Id);
            }
        }
        [Fact]
        public async Task ImagensEVolumes_ListamMedemRemovemELimpam()
        {
            using var sessao = await Sessao();
            var docker = new DockerServidorLinux(sessao);
            string nome = NovoNome();
            await Rodar(sessao, $"docker pull selsatro/{nome}:1; docker volume create --label com.docker.compose.project=loja {nome}");
            string id = await Rodar(sessao, $"docker run -d --name {nome} -v {nome}:/dados selsatro/{nome}:1");
            // Writes 5000 bytes into the volume, then pulls the same tag again. The test expects
            // this second pull to move the tag to a new image, leaving the container's image as an
            // orphan.
            await Rodar(sessao, $"docker exec {nome} sh -c 'head -c 5000 /dev/zero > /dados/arquivo'; docker pull selsatro/{nome}:1");

            var (imagens, volumes) = await docker.ObterImagensEVolumesAsync(docker.ObterContainersAsync());
            var antiga = imagens.Single(i => i.Containers.Contains(nome));
            var nova = imagens.Single(i => i.Repositorio == "selsatro/" + nome);
            var volume = volumes.Single(v => v.Nome == nome);
            // The old image is an orphan; the new one is neither orphaned nor used by a container,
            // and has a size.
            Assert.True(antiga.Orfa && !nova.Orfa && !nova.EmUso && nova.TamanhoBytes > 0);
            Assert.InRange(nova.CriadaEm.Value, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddSeconds(1));
            Assert.Equal(("loja", false, nome), (volume.Projeto, volume.Anonimo, Assert.Single(volume.Containers)));
            // Volume sizes are keyed by volume name and match the 5000 bytes written.
            Assert.Equal(5000, (await docker.ObterTamanhosVolumesAsync())[nome]);

            // While the container exists, Docker refuses both removals, and its message is passed
            // through.
            Assert.Contains("is using", (await docker.RemoverImagemAsync(antiga)).Mensagem);
            Assert.Contains("in use", (await docker.RemoverVolumeAsync(volume)).Mensagem);
            await Rodar(sessao, "docker rm -f " + id);
            // Once the container is gone, the cleanup output lists the old image as deleted, along
            // with the space reclaimed.
            var limpeza = await docker.LimparImagensAsync(false);
            Assert.Contains("deleted: " + antiga.Id, limpeza.Saida);
            Assert.Contains("Total reclaimed space:", limpeza.Saida);
            Assert.True((await docker.RemoverImagemAsync(nova)).Sucesso);
            Assert.True((await docker.RemoverVolumeAsync(volume)).Sucesso);

            (imagens, volumes) = await docker.ObterImagensEVolumesAsync(Array.Empty<ContainerDocker>());
            Assert.DoesNotContain(imagens, i => i.Id == antiga.Id || i.Id == nova.Id);
            Assert.DoesNotContain(volumes, v => v.Nome == nome);
        }

        [Fact]
        public async Task Processos_ListaEEncerra()
        {
            using var sessao = await Sessao();
            var docker = new DockerServidorLinux(sessao);
            // nohup starts a background sleep that outlives the command, and $! prints its PID.
            // The odd duration makes the command line easy to recognize.
            int pid = int.Parse(await Rodar(sessao, "nohup sleep 3001 >/dev/null 2>&1 & echo $!"));

            var processo = (await docker.ObterProcessosAsync(Array.Empty<ContainerDocker>())).Single(p => p.Pid == pid);
            Assert.Equal((Usuario, "sleep", "sleep 3001"), (processo.Usuario, processo.Nome, processo.Comando));
            Assert.True(processo.MemoriaBytes > 0 && processo.TempoExecucao < TimeSpan.FromMinutes(1));

            Assert.True((await docker.EncerrarProcessoAsync(processo, SinalProcesso.Encerrar)).Sucesso);
            // After the signal the process must be gone or left as a zombie (state starting with
            // "Z") until its parent reaps it.
            Assert.DoesNotContain(await docker.ObterProcessosAsync(Array.Empty<ContainerDocker>()), p => p.Pid == pid && !p.Estado.StartsWith("Z"));
            // Force-killing PID 1 is rejected with ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => docker.EncerrarProcessoAsync(new ProcessoLinux { Pid = 1 }, SinalProcesso.Forcar));
        }

        [Fact]
        public async Task LorlaVo_DiagnosticoEEncerramentoDosOrfaos()
        {
            using var sessao = await Sessao();
            var docker = new DockerServidorLinux(sessao);
            string envio = DateTime.UtcNow.AddMinutes(-5).ToString("yyyy-MM-ddTHH:mm:ssZ");
            // Two sessions and two orphans. Orphan memory is 500 + 700 = 1200 and only one orphan
            // has a token, so one lacks it. Container memory is 3000 + 1000 + 500 + 700 = 5200.
            string estado = "{\"sessoes\":[{\"session\":\"loja\",\"status\":\"CONNECTED\",\"processCount\":3,\"pssBytes\":3000,\"lastSentAt\":\"" + envio + "\"}," +
                "{\"session\":\"filial\",\"status\":\"QRCODE\",\"processCount\":1,\"pssBytes\":1000}],\"orfaos\":[{\"pid\":41,\"pssBytes\":500,\"token\":true},{\"pid\":42,\"pssBytes\":700}]}";
            // Creates the lorlavo container only if it is missing, mapping host port 31465, then
            // writes the fake state file. The JSON is quoted twice: once for the inner printf,
            // once for sh -c.
            await Rodar(sessao, "docker inspect lorlavo >/dev/null 2>&1 || docker run -d --name lorlavo -p 31465:21465 selsatro/lorlavo:1 lorlavo 31465; docker start lorlavo; " +
                "docker exec lorlavo sh -c " + SessaoServidorLinux.CitarArgumento("printf '%s' " + SessaoServidorLinux.CitarArgumento(estado) + " > estado.json"));

            // The LorlaVo port is read from the container list and must be the published 31465.
            int porta = DockerServidorLinux.PortaLorlaVo(await docker.ObterContainersAsync());
            Assert.Equal(31465, porta);
            DiagnosticoLorlaVo diagnostico = null;
            // Retries up to 50 times while the service is unavailable; on the 51st failure the
            // exception filter no longer matches and the exception propagates.
            for (int i = 0; diagnostico == null; i++)
                try { diagnostico = await docker.ObterDiagnosticoLorlaVoAsync(porta); }
                catch (LorlaVoIndisponivelException) when (i < 50) { await Task.Delay(100); }

            var loja = diagnostico.Sessoes.Single(s => s.Conectada);
            Assert.Equal(("loja", 3, 3000L), (loja.Sessao, loja.Processos, loja.MemoriaBytes.Value));
            // The last send was five minutes ago, so idle time is at least 299 seconds, with slack
            // for the test's own delay.
            Assert.InRange(loja.OciosaSegundos.Value, 299, 400);
            Assert.Equal(DateTime.Parse(envio).ToUniversalTime(), loja.UltimoEnvio);
            // A session with no lastSentAt has no last-send time.
            Assert.Null(diagnostico.Sessoes.Single(s => s.Sessao == "filial").UltimoEnvio);
            Assert.Equal((2, 1200L, 1, 5200L), (diagnostico.OrfaosProcessos, diagnostico.OrfaosMemoriaBytes, diagnostico.OrfaosSemToken, diagnostico.MemoriaContainerBytes.Value));

            // Ending the orphans returns how many were killed and the memory they held: 2 and
            // 1200.
            Assert.Equal((2, 1200L), await docker.EncerrarOrfaosLorlaVoAsync(porta));
            Assert.Equal(0, (await docker.ObterDiagnosticoLorlaVoAsync(porta)).OrfaosProcessos);
            await Rodar(sessao, "docker stop lorlavo");
            // Once the container is stopped, the diagnostic reports LorlaVo as unavailable.
            await Assert.ThrowsAsync<LorlaVoIndisponivelException>(() => docker.ObterDiagnosticoLorlaVoAsync(porta));
        }

        [Fact]
        public async Task Sessao_ConfirmaAChaveERecusaChaveTrocadaESenhaErrada()
        {
            string fingerprint = await FingerprintDoServidor.Value;
            // A session without a fingerprint refuses to run and reports the same key as the
            // probe. After ConfiarNaChave the same session runs commands.
            using (var nova = new SessaoServidorLinux(Conexao(null)))
            {
                var chave = await Assert.ThrowsAsync<ChaveSshNaoConfirmadaException>(() => nova.ExecutarAsync("true"));
                Assert.Equal(fingerprint, chave.Fingerprint);
                nova.ConfiarNaChave(chave.Fingerprint);
                Assert.Equal("ok", (await nova.ExecutarAsync("echo ok")).Saida.Trim());
            }
            // A wrong fingerprint fails with a connection exception, and a wrong password with an
            // authentication exception.
            using (var trocada = new SessaoServidorLinux(Conexao(fingerprint + "x")))
                await Assert.ThrowsAsync<SshConnectionException>(() => trocada.ExecutarAsync("true"));
            using (var senhaErrada = new SessaoServidorLinux(Conexao(fingerprint, senha: "errada")))
                await Assert.ThrowsAsync<SshAuthenticationException>(() => senhaErrada.ExecutarAsync("true"));
        }

        [Fact]
        public async Task Sessao_RodaVariosComandosJuntosEDesisteDoQuePassaDoLimite()
        {
            using var sessao = await Sessao();
            var relogio = Stopwatch.StartNew();

            // Four one-second commands on one session. Run one after another they would take at
            // least 4 s, so finishing under 3.5 s shows they overlap.
            var saidas = await Task.WhenAll(Enumerable.Range(1, 4).Select(i => sessao.ExecutarAsync($"sleep 1; echo {i}")));

            Assert.Equal(new[] { "1", "2", "3", "4" }, saidas.Select(s => s.Saida.Trim()));
            Assert.True(relogio.Elapsed < TimeSpan.FromSeconds(3.5), "os comandos esperaram uns pelos outros: " + relogio.Elapsed);
            // A command that outlives its one-second limit raises a timeout instead of waiting for
            // its end.
            await Assert.ThrowsAsync<SshOperationTimeoutException>(() => sessao.ExecutarAsync("sleep 5", TimeSpan.FromSeconds(1)));
            var falha = await sessao.ExecutarAsync("echo saida; echo erro >&2; exit 3");
            // The exit code is kept, stdout keeps its newline and stderr comes back trimmed as the
            // message.
            Assert.Equal((3, false, "saida\n", "erro"), (falha.Codigo, falha.Sucesso, falha.Saida, falha.Mensagem));
        }

        [Theory]
        [InlineData("-sem-docker", "não está instalado")]
        [InlineData("-sem-permissao", "não tem permissão")]
        public async Task Docker_AusenteOuSemPermissao(string sufixoUsuario, string causa)
        {
            // The suffixed users exist on the test server, one without Docker installed and one
            // without permission to use it.
            using var sessao = await Sessao(Usuario + sufixoUsuario);

            var erro = await Assert.ThrowsAsync<AcessoDockerException>(() => new DockerServidorLinux(sessao).ObterListaContainersAsync());

            Assert.Contains(causa, erro.Message);
        }

        [Fact]
        public async Task ContainerQueSumiu_AcaoFalhaEInspecaoLanca()
        {
            using var sessao = await Sessao();
            var docker = new DockerServidorLinux(sessao);
            // docker create then rm leaves an id that no longer exists.
            var sumido = new ContainerDocker { Id = await Rodar(sessao, $"docker create --name {NovoNome()} selsatro/web:1") };
            await Rodar(sessao, "docker rm " + sumido.Id);

            var acao = await docker.ExecutarAcaoAsync(sumido, AcaoContainer.Iniciar);
            Assert.False(acao.Sucesso);
            Assert.Contains("No such container", acao.Mensagem);
            // Actions and logs return Docker's error text, while inspection throws.
            Assert.Contains("No such container", await docker.ObterLogsAsync(sumido, 10, false));
            await Assert.ThrowsAsync<AcessoDockerException>(() => docker.ObterInspecaoAsync(sumido));
            // An id containing shell metacharacters is rejected with ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => docker.ExecutarAcaoAsync(new ContainerDocker { Id = "web; rm -rf ~" }, AcaoContainer.Excluir));
        }

        [Fact]
        public async Task CertificadosPix_ConferidosNoContainerEnterprise()
        {
            string fingerprint = await FingerprintDoServidor.Value;
            using var sessao = await Sessao();
            // Creates the enterprise container if needed and writes placeholder files under the
            // certificate and key names into its /certs volume.
            string chave = $"/certs/{Constantes.nomeChaveItau}.enc";
            await Rodar(sessao, "docker inspect enterprise >/dev/null 2>&1 || docker run -d --name enterprise -v enterprise_certs_volume:/certs selsatro/enterprise:1; " +
                $"docker start enterprise; docker exec enterprise sh -c 'for f in /certs/{Constantes.nomeCertificadoItau}.enc {chave}; do echo cifrado > $f; done'");
            var verificar = new VerificarCertificadosPixNoServidorLinux();

            var presentes = verificar.Verificar(Conexao(fingerprint));
            Assert.Equal((true, true, fingerprint), (presentes.FoiPossivelVerificar, presentes.Configurados, presentes.FingerprintHostSsh));
            // Without a confirmed key, nothing can be verified, but the result returns the
            // fingerprint seen and asks for confirmation.
            var semChaveConfirmada = verificar.Verificar(Conexao(null));
            Assert.Equal((false, fingerprint), (semChaveConfirmada.FoiPossivelVerificar, semChaveConfirmada.FingerprintHostSsh));
            Assert.Contains("precisa ser confirmada", semChaveConfirmada.Aviso);
            var chaveTrocada = verificar.Verificar(Conexao(fingerprint + "x"));
            // With a wrong fingerprint, no fingerprint is returned at all.
            Assert.Equal((false, null), (chaveTrocada.FoiPossivelVerificar, chaveTrocada.FingerprintHostSsh));

            // Removing only the key makes the certificates count as not configured, while
            // verification itself still works.
            await Rodar(sessao, $"docker exec enterprise rm {chave}");
            var ausentes = verificar.Verificar(Conexao(fingerprint));
            Assert.Equal((true, false), (ausentes.FoiPossivelVerificar, ausentes.Configurados));
            // With the container stopped, the result is a warning that Docker did not allow the
            // check.
            await Rodar(sessao, "docker stop enterprise");
            Assert.Contains("O Docker não permitiu", verificar.Verificar(Conexao(fingerprint)).Aviso);
        }

        [Fact]
        public async Task TestarConexaoBanco_DoServidorLinux()
        {
            var testar = new TestarConexaoBanco();
            var conexao = Conexao(await FingerprintDoServidor.Value);
            // The .invalid top-level domain never resolves, so this connection leads to no server.
            var semServidor = new DadosConexaoServidorLinux { TipoConexao = "SSH", Host = "servidor.invalid" };
            string host = Dns.GetHostName();
            // Port 0 lets the OS choose a free port, read back from LocalEndpoint.
            var ouvinte = new TcpListener(IPAddress.Any, 0);
            ouvinte.Start();
            int porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;

            // The "tcp:" prefix and the "host,port" form must both be understood.
            Assert.Equal(SituacaoTesteConexao.Sucesso, testar.TestarNoServidorLinux(conexao, $"tcp:{host},{porta}").Situacao);
            ouvinte.Stop();
            // The listener is stopped, so the same port no longer answers.
            var fechada = testar.TestarNoServidorLinux(conexao, $"{host},{porta}");
            Assert.Equal(SituacaoTesteConexao.Falha, fechada.Situacao);
            Assert.Contains($"a porta {porta} não respondeu", fechada.Mensagem);
            var semDns = testar.TestarNoServidorLinux(conexao, "banco.invalid");
            Assert.Equal(SituacaoTesteConexao.Falha, semDns.Situacao);
            Assert.Contains("não resolve o nome", semDns.Mensagem);
            // A named instance without a port relies on a dynamic port, which is reported in the
            // message.
            Assert.Contains("porta dinâmica", testar.TestarNoServidorLinux(conexao, host + @"\SQLEXPRESS").Mensagem);
            Assert.Contains("ainda não foi confirmada", testar.TestarNoServidorLinux(Conexao(null), host).Mensagem);

            // Without a reachable server, "localhost" points at the Windows machine itself, and
            // the test expects a failure saying so.
            var local = testar.TestarNoServidorLinux(semServidor, "localhost,1433");
            Assert.Equal(SituacaoTesteConexao.Falha, local.Situacao);
            Assert.Contains("aponta para o próprio Windows", local.Mensagem);
            // A value with a shell separator yields a warning instead of a test.
            Assert.Equal(SituacaoTesteConexao.Aviso, testar.TestarNoServidorLinux(semServidor, "banco;reboot").Situacao);
        }

        [Fact]
        public void TestarConexaoBanco_NoWindowsFalhaOndeNadaEscuta()
        {
            // Nothing listens on loopback port 1, so the connection must fail with a non-empty
            // message.
            var resultado = new TestarConexaoBanco().TestarNoWindows("127.0.0.1,1", "banco", "sa", "senha");

            Assert.Equal(SituacaoTesteConexao.Falha, resultado.Situacao);
            Assert.NotEmpty(resultado.Mensagem);
        }
    }
}
