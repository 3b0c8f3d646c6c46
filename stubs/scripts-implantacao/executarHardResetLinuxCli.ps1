<#
  Stand-in do executarHardResetLinuxCli.ps1 da pasta de scripts de implantação (o real é do fabricante):
  o Hard Reset do servidor Linux. Passa pelas etapas e apaga da configuração os certificados Pix, que o
  reset remove do servidor; ver implantacao.ps1.
#>
param([string]$enderecoArquivoConfiguracao, [string]$senha, [string]$enderecoChavePublica, [switch]$suprimirConfirmacoes,
    [string]$referenciaReleaseWebRevisada, [string]$versoesDockerRevisadas)
. (Join-Path $PSScriptRoot 'implantacao.ps1')

$c = mu.abrirConfiguracao
$servidor = 'acessos.servidorLinux.host', 'acessos.servidorLinux.usuario'
mu.executarEtapas 'hardResetLinux' @(
    @{ id = 'Validacoes'; requer = $servidor; interrompe = $true }
    @{ id = 'Remocao dos containers'; acao = { Write-Host "Parando e removendo os containers de $($c.acessos.servidorLinux.host)." } }
    @{ id = 'Limpeza do Docker'; acao = { Write-Host 'docker system prune --all --volumes' } }
    @{ id = 'Certificados Pix'; acao = { $c.enterprise.certificadosPix.configurado = $false } }
    @{ id = 'Pasta do usuario'; acao = { Write-Host "Apagando /home/$($c.acessos.servidorLinux.usuario)." } }
)
