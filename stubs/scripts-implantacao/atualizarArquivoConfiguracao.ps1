<#
  Stand-in do atualizarArquivoConfiguracao.ps1 da pasta de scripts de implantação (o real é do fabricante).
  mu.atualizarArquivoConfiguracao -enderecoArquivoConfiguracao <yaml> -enderecoModeloArquivoConfiguracaoAtualizado <modelo>
      -enderecoArquivoConfiguracaoAtualizado <saída>
  Lê o arquivo (limpo) e o modelo, leva do modelo a versao e as seções e chaves que faltam no arquivo,
  mantém os valores existentes e grava o resultado na saída (que pode ser o próprio arquivo).
#>

. (Join-Path $PSScriptRoot 'configuracoesGalraroWeb.ps1')

function mu.completarComModelo($configuracoes, $modelo) {
    foreach ($propriedade in $modelo.PSObject.Properties) {
        $atual = $configuracoes.PSObject.Properties[$propriedade.Name]
        if ($null -eq $atual) {
            $configuracoes | Add-Member -NotePropertyName $propriedade.Name -NotePropertyValue $propriedade.Value
        }
        elseif ($atual.Value -is [System.Management.Automation.PSCustomObject] -and $propriedade.Value -is [System.Management.Automation.PSCustomObject]) {
            mu.completarComModelo $atual.Value $propriedade.Value
        }
    }
}

function mu.atualizarArquivoConfiguracao([Parameter(Mandatory)][string]$enderecoArquivoConfiguracao, [Parameter(Mandatory)][string]$enderecoModeloArquivoConfiguracaoAtualizado, [Parameter(Mandatory)][string]$enderecoArquivoConfiguracaoAtualizado) {
    $ErrorActionPreference = 'Stop'
    $configuracoes = mu.lerArquivoConfiguracao $enderecoArquivoConfiguracao
    $modelo = mu.lerArquivoConfiguracao $enderecoModeloArquivoConfiguracaoAtualizado
    mu.completarComModelo $configuracoes $modelo
    $configuracoes.versao = $modelo.versao
    mu.salvarArquivoConfiguracao $enderecoArquivoConfiguracaoAtualizado $configuracoes
}
