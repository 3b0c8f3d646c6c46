<#
  Stand-in do executarHardResetLorlaVoCli.ps1 da pasta de scripts de implantação (o real é do fabricante):
  o Hard Reset do LorlaVo (MU WhatsApp), habilitado quando o LorlaVo está configurado; ver implantacao.ps1.
#>
param([string]$enderecoArquivoConfiguracao, [string]$senha, [string]$enderecoChavePublica, [switch]$suprimirConfirmacoes,
    [string]$referenciaReleaseWebRevisada, [string]$versoesDockerRevisadas)
. (Join-Path $PSScriptRoot 'implantacao.ps1')

$c = mu.abrirConfiguracao
mu.executarEtapas 'hardResetLorlaVo' @(
    @{ id = 'Validacoes'; requer = @('acessos.servidorLinux.host'); interrompe = $true }
    @{ id = 'LorlaVo'; habilitada = $c.lorlaVo.configurar -eq $true
       acao = { Write-Host "Removendo o container e os dados do LorlaVo em $($c.acessos.servidorLinux.host)." } }
)
