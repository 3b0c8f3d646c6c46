<#
  Stand-in do atualizacoes-configuracoes-padrao/executarAcps.ps1 da pasta de scripts de implantação (o real é
  do fabricante): aplica uma vez cada atualização de configuração padrão (ACP) da lista abaixo ao arquivo de
  configuração limpo. Uma ACP grava o valor padrão onde o valor está vazio ou ausente e fica registrada em
  acpsExecutadas, para não ser aplicada de novo.
#>
param([Parameter(Mandatory)][string]$enderecoArquivoConfiguracao)
. (Join-Path $PSScriptRoot (Join-Path '..' 'implantacao.ps1'))

$acps = @(
    @{ id = '2026-09-cassini-dias-de-logs'; caminho = 'cassini.numeroDeDiasDeLogs'; valor = 7 }
    @{ id = '2026-10-porta-api-gateway'; caminho = 'api-gateway.porta'; valor = 8090 }
    @{ id = '2026-11-hora-reprocessamento-custo-medio'; caminho = 'enterprise.reprocessamentoCustoMedioOnline.hora'; valor = '2' }
)

$configuracoes = mu.lerArquivoConfiguracao $enderecoArquivoConfiguracao
if ($null -eq $configuracoes.PSObject.Properties['acpsExecutadas']) {
    $configuracoes | Add-Member -NotePropertyName acpsExecutadas -NotePropertyValue @()
}
foreach ($acp in $acps | Where-Object { $configuracoes.acpsExecutadas -notcontains $_.id }) {
    $atual = mu.valor $configuracoes $acp.caminho
    if ([string]::IsNullOrWhiteSpace($atual) -or $atual -eq 'NAO_DEFINIDO') {
        mu.definirValor $configuracoes $acp.caminho $acp.valor
    }
    $configuracoes.acpsExecutadas = [object[]](@($configuracoes.acpsExecutadas) + $acp.id)
    Write-Host "ACP $($acp.id) aplicada."
}
mu.salvarArquivoConfiguracao $enderecoArquivoConfiguracao $configuracoes
