<#
  Stand-in do executarInstalacaoCli.ps1 da pasta de scripts de implantação (o real é do fabricante): a
  implantação completa. Sistemas do IIS (validação, parada, backup, ReleaseWeb na referência revisada ou na
  da configuração, finalização) e depois os sistemas Linux habilitados; ver implantacao.ps1.
#>
param([string]$enderecoArquivoConfiguracao, [string]$senha, [string]$enderecoChavePublica, [switch]$suprimirConfirmacoes,
    [string]$referenciaReleaseWebRevisada, [string]$versoesDockerRevisadas)
. (Join-Path $PSScriptRoot 'implantacao.ps1')

$c = mu.abrirConfiguracao
mu.executarEtapas 'completa' (@(
    @{ id = 'Validacoes'; requer = 'acessos.banco.host', 'acessos.banco.nomeBanco'; interrompe = $true }
    @{ id = 'Parada dos servicos'; acao = { Write-Host 'Parando os sites do IIS e os serviços do galraroWeb.' } }
    @{ id = 'Backup'; habilitada = $c.fazerBackupGalraroWeb -eq $true
       acao = { $origem = if ($senhaGravacao) { "$enderecoArquivoConfiguracao.enc" } else { $enderecoArquivoConfiguracao }
                Copy-Item -LiteralPath $origem -Destination "$origem.bak" } }
    @{ id = 'ReleaseWeb'; requer = @('dadosRelease.referencia'); iis = $true
       acao = {
           if ($referenciaReleaseWebRevisada) { $c.dadosRelease.referencia = $referenciaReleaseWebRevisada }
           Write-Host "Baixando o ReleaseWeb $($c.dadosRelease.referencia)"
           $script:releaseWebImplantado = $c.dadosRelease.referencia
       } }
    @{ id = 'Finalizacao do IIS'; aposIis = $true; acao = { Write-Host 'Iniciando os sites do IIS.' } }
) + @(mu.etapasLinux))
