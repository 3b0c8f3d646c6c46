<#
  Stand-in do executarInstalacaoLinuxCli.ps1 da pasta de scripts de implantação (o real é do fabricante):
  só os sistemas Linux habilitados; ver implantacao.ps1.
#>
param([string]$enderecoArquivoConfiguracao, [string]$senha, [string]$enderecoChavePublica, [switch]$suprimirConfirmacoes,
    [string]$referenciaReleaseWebRevisada, [string]$versoesDockerRevisadas)
. (Join-Path $PSScriptRoot 'implantacao.ps1')

$c = mu.abrirConfiguracao
mu.executarEtapas 'linux' (@(
    @{ id = 'Validacoes'; requer = @('acessos.servidorLinux.host'); interrompe = $true }
) + @(mu.etapasLinux))
