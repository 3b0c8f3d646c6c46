<#
  Stand-in do configuracoesGalraroWeb.ps1 da pasta de scripts de implantação (o real é do fabricante).
  Roda no Windows PowerShell 5.1 (programa) e no PowerShell 7 (testes). O YAML é lido e escrito com o
  YamlDotNet que o programa distribui (já carregado no processo ou ao lado do executável).

  Funções para outros scripts (". configuracoesGalraroWeb.ps1"; carrega também encriptacao/encryptUtils.ps1):
    mu.lerArquivoConfiguracao -enderecoArquivoConfiguracao <yaml> [-senha <senha>]
        -> árvore PSCustomObject: listas como object[], true/false como bool, inteiros sem aspas como int, os demais como string.
           O arquivo limpo vence quando existe; senão <yaml>.enc é decriptografado com a senha
           (senha nula: só o arquivo limpo). Senha que não decifra: CryptographicException.
    mu.salvarArquivoConfiguracao -enderecoArquivoConfiguracao <yaml> -configuracoes <árvore> [-senha <senha>]
        -> sem senha grava o arquivo limpo; com senha grava só <yaml>.enc e apaga o arquivo limpo.
#>

. (Join-Path $PSScriptRoot (Join-Path 'encriptacao' 'encryptUtils.ps1'))

function mu.converterNoYaml($no) {
    if ($no -is [YamlDotNet.RepresentationModel.YamlMappingNode]) {
        $objeto = [ordered]@{}
        foreach ($par in $no.Children.GetEnumerator()) {
            $objeto[$par.Key.Value] = mu.converterNoYaml $par.Value
        }
        return [pscustomobject]$objeto
    }
    if ($no -is [YamlDotNet.RepresentationModel.YamlSequenceNode]) {
        return , [object[]]@(foreach ($item in $no.Children) { mu.converterNoYaml $item })
    }
    if ($no.Style -eq [YamlDotNet.Core.ScalarStyle]::Plain) {
        if ($no.Value -cin 'true', 'True', 'TRUE') { return $true }
        if ($no.Value -cin 'false', 'False', 'FALSE') { return $false }
        if ($no.Value -cin '', '~', 'null', 'Null', 'NULL') { return $null }
        if ($no.Value -match '^[-+]?[0-9]{1,9}$') { return [int]$no.Value }
    }
    [string]$no.Value
}

function mu.converterParaNoYaml($valor) {
    if ($valor -is [System.Management.Automation.PSCustomObject]) {
        $no = New-Object YamlDotNet.RepresentationModel.YamlMappingNode
        foreach ($propriedade in $valor.PSObject.Properties) {
            $no.Add($propriedade.Name, (mu.converterParaNoYaml $propriedade.Value))
        }
        return , $no
    }
    if ($valor -is [System.Collections.IList]) {
        $no = New-Object YamlDotNet.RepresentationModel.YamlSequenceNode
        foreach ($item in $valor) { $no.Add((mu.converterParaNoYaml $item)) }
        return , $no
    }
    if ($null -eq $valor) { return New-Object YamlDotNet.RepresentationModel.YamlScalarNode('null') }
    if ($valor -is [bool]) { return New-Object YamlDotNet.RepresentationModel.YamlScalarNode("$valor".ToLowerInvariant()) }
    $no = New-Object YamlDotNet.RepresentationModel.YamlScalarNode([string]$valor)
    if ($valor -is [string] -and (($valor -in '', '~', 'null', 'true', 'false') -or $valor -match '^[-+]?[0-9]+$')) { $no.Style = [YamlDotNet.Core.ScalarStyle]::DoubleQuoted }
    $no
}

function mu.converterYamlParaObjeto([string]$yaml) {
    mu.carregarBiblioteca 'YamlDotNet'
    $fluxo = New-Object YamlDotNet.RepresentationModel.YamlStream
    $fluxo.Load((New-Object System.IO.StringReader($yaml)))
    mu.converterNoYaml $fluxo.Documents[0].RootNode
}

function mu.converterObjetoParaYaml($configuracoes) {
    mu.carregarBiblioteca 'YamlDotNet'
    $fluxo = New-Object YamlDotNet.RepresentationModel.YamlStream(, [YamlDotNet.RepresentationModel.YamlDocument[]]@(New-Object YamlDotNet.RepresentationModel.YamlDocument((mu.converterParaNoYaml $configuracoes))))
    $escritor = New-Object System.IO.StringWriter
    $fluxo.Save($escritor, $false)
    $escritor.ToString() -replace '(?m)^\.\.\.\s*\z', ''
}

function mu.lerArquivoConfiguracao([Parameter(Mandatory)][string]$enderecoArquivoConfiguracao, $senha) {
    $ErrorActionPreference = 'Stop'
    if ((Test-Path -LiteralPath $enderecoArquivoConfiguracao) -or $null -eq $senha) {
        return mu.converterYamlParaObjeto ([System.IO.File]::ReadAllText($enderecoArquivoConfiguracao))
    }
    $yaml = mu.decriptografarTextoUsandoSenha ([System.IO.File]::ReadAllBytes("$enderecoArquivoConfiguracao.enc")) $senha
    if ($null -eq $yaml) {
        throw (New-Object System.Security.Cryptography.CryptographicException("A senha informada não decifra $enderecoArquivoConfiguracao.enc"))
    }
    mu.converterYamlParaObjeto $yaml
}

function mu.salvarArquivoConfiguracao([Parameter(Mandatory)][string]$enderecoArquivoConfiguracao, [Parameter(Mandatory)]$configuracoes, [string]$senha) {
    $ErrorActionPreference = 'Stop'
    $yaml = mu.converterObjetoParaYaml $configuracoes
    if (-not $senha) {
        [System.IO.File]::WriteAllText($enderecoArquivoConfiguracao, $yaml)
        return
    }
    [System.IO.File]::WriteAllBytes("$enderecoArquivoConfiguracao.enc", (mu.criptografarTextoUsandoSenha $yaml $senha))
    Remove-Item -LiteralPath $enderecoArquivoConfiguracao -ErrorAction SilentlyContinue
}
