/*
 * Unit tests for the shared helpers. They cover AES-GCM blobs keyed by application keys, password
 * round trips, random SHA-256 hex keys, and operation results with their error messages. They also
 * cover the validation pipeline that stops at its first failure and the fluent Switch whose first
 * true case wins.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using SelsaTro.Comum;
using SelsaTro.Util;
using Xunit;

namespace SelsaTro.Tests
{
    public class BaseComumTests
    {
        [Fact]
        public void AesGcmCrypto_CifraEDecifraComChaveDaAplicacao()
        {
            // PEM-like text, so the test can check that the marker never shows up in the blob.
            var certificado = Encoding.UTF8.GetBytes("-----BEGIN CERTIFICATE-----\nabc\n-----END CERTIFICATE-----");

            var blob = AesGcmCrypto.Encrypt(certificado, AppKeys.AesKeyItauCrt);

            Assert.DoesNotContain("CERTIFICATE", blob);
            // No '=' padding may appear in the blob text.
            Assert.DoesNotContain("=", blob);
            Assert.Equal(certificado, AesGcmCrypto.Decrypt(blob, AppKeys.AesKeyItauCrt));
            // Each encryption draws a new IV, so the same text never gives the same blob.
            Assert.NotEqual(blob, AesGcmCrypto.Encrypt(certificado, AppKeys.AesKeyItauCrt));
        }

        [Fact]
        public void AesGcmCrypto_RecusaBlobAlteradoOuCurto()
        {
            var blob = AesGcmCrypto.Encrypt(Encoding.UTF8.GetBytes("api-key"), AppKeys.AesKeyPlugBoletoApiKey);
            var bytes = B64Url.Decode(blob);
            // Flipping one bit of the last byte must break GCM authentication, so decryption
            // throws rather than returning altered bytes.
            bytes[bytes.Length - 1] ^= 1;

            Assert.Throws<CryptographicException>(() => AesGcmCrypto.Decrypt(B64Url.Encode(bytes), AppKeys.AesKeyPlugBoletoApiKey));
            // A 20-byte all-zero blob must also be rejected, with the same exception type.
            Assert.Throws<CryptographicException>(() => AesGcmCrypto.Decrypt(B64Url.Encode(new byte[20]), AppKeys.AesKeyPlugBoletoApiKey));
        }

        [Fact]
        public void CriptografiaSenha_IdaEVolta()
        {
            var gravada = CriptografiaSenha.Criptografar("s3nh@ Forte");

            Assert.NotEqual("s3nh@ Forte", gravada);
            Assert.DoesNotContain("s3nh@", gravada);
            Assert.Equal("s3nh@ Forte", CriptografiaSenha.Descriptografar(gravada));
        }

        [Fact]
        public void Sha256Helper_GeraChaveHexAleatoria()
        {
            var chave = Sha256Helper.GerarSha256Aleatorio();

            // 64 lowercase hex digits encode 32 bytes, the size of a SHA-256 value.
            Assert.Matches("^[0-9a-f]{64}$", chave);
            Assert.NotEqual(chave, Sha256Helper.GerarSha256Aleatorio());
        }

        [Fact]
        public void ResultadoOperacao_ObterResultadoOuLancarDevolveResultadoOuLancaOErro()
        {
            Assert.Equal(42, ResultadoOperacao<int>.Sucesso(42).ObterResultadoOuLancar());

            var falha = ResultadoOperacao<int>.ErroValidacao("porta inválida");
            Assert.Equal(StatusOperacao.ERRO, falha.Status);
            var excecao = Assert.Throws<Exception>(() => falha.ObterResultadoOuLancar());
            // The message is the error code, " - ", then the validation text.
            Assert.Equal("E000A - porta inválida", excecao.Message);
        }

        [Fact]
        public void ObterResultadoOperacaoParaExcecao_LevaAsExcecoesInternasNaMensagem()
        {
            // The chain is outer InvalidOperationException holding an inner ArgumentException.
            var resultado = ObterResultadoOperacaoParaExcecao<string>.Obter(
                new InvalidOperationException("externa", new ArgumentException("interna")));

            Assert.Equal(StatusOperacao.ERRO, resultado.Status);
            Assert.Equal("E0000", resultado.Erro.CodigoErro);
            // Numbering counts down from the outermost: the outer exception is 2 and the inner one
            // is 1.
            Assert.Contains("Excecao 2 => Tipo: System.InvalidOperationException, Mensagem: externa", resultado.Erro.Mensagem);
            Assert.Contains("Excecao 1 => Tipo: System.ArgumentException, Mensagem: interna", resultado.Erro.Mensagem);
        }

        [Fact]
        public void PipelineValidacoes_ParaNaPrimeiraFalha()
        {
            var chamadasDepoisDaFalha = 0;
            // The second check fails for "abc", and its message factory receives the value. The
            // third check counts calls to show it never runs.
            var resultado = new PipelineValidacoes<string>("abc")
                .Adicionar(s => s.Length == 3, "tamanho")
                .Adicionar(s => s.StartsWith("x"), s => $"'{s}' não começa com x")
                .Adicionar(s => { chamadasDepoisDaFalha++; return false; }, "nunca")
                .Executar();

            Assert.False(resultado.DadosValidos);
            Assert.Equal("'abc' não começa com x", resultado.Mensagem);
            Assert.Equal(0, chamadasDepoisDaFalha);

            var valido = new PipelineValidacoes<string>("abc").Adicionar(s => s.Length == 3, "tamanho").Executar();
            Assert.True(valido.DadosValidos);
            // When every check passes, there is no message.
            Assert.Null(valido.Mensagem);
        }

        [Fact]
        public void Switch_PrimeiroCasoVerdadeiroVenceESemCasoLanca()
        {
            // The first case is false and the second is true, so "b" wins and Default is not used.
            var resultado = new Switch<string>()
                .Case(false, "a")
                .Case(() => true, () => "b")
                .Default("padrão")
                .Executar();

            Assert.Equal("b", resultado);
            // With no true case and no Default, Executar throws.
            Assert.Throws<NenhumCasoSatisfeitoSwitchException>(() => new Switch<int>().Case(false, 1).Executar());
        }
    }
}
