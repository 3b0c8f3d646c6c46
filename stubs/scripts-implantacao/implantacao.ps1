<#
  Stand-in da parte comum dos scripts de execução da pasta de scripts de implantação (os reais são do
  fabricante): executarInstalacaoCli.ps1, executarInstalacaoLinuxCli.ps1, executarHardResetLinuxCli.ps1 e
  executarHardResetLorlaVoCli.ps1 carregam este arquivo (". implantacao.ps1") depois do próprio param;
  atualizacoes-configuracoes-padrao/executarAcps.ps1 usa mu.valor e mu.definirValor.
  Roda no Windows PowerShell 5.1 (programa) e no PowerShell 7 (testes).

    mu.abrirConfiguracao   -> lê $enderecoArquivoConfiguracao (limpo ou .enc com $senha); sem o arquivo sai com código 2.
                              Sem -suprimirConfirmacoes pede confirmação. $enderecoChavePublica é aceito e não usado:
                              a cópia .encm é do programa (CriptografarArquivoConfiguracao).
    mu.etapasLinux         -> uma etapa por sistema de sistemas.json, habilitada quando o servidor Linux e o sistema
                              estão configurados; a versão vem de $versoesDockerRevisadas ou da configuração.
    mu.executarEtapas <tipo> <etapas>
                           -> escreve os marcadores [ETAPA]|plano, nao-habilitadas, inicio, pulada e fim; uma etapa
                              falha (Write-Error) quando falta um valor de que ela precisa; a etapa "interrompe"
                              encerra a execução; "aposIis" é pulada depois de erro em etapa "iis". Por fim
                              registra a execução em historicoImplantacoes (etapa Historico) e grava a configuração.
  Etapa: @{ id; habilitada = $true; requer = caminhos; acao = { }; interrompe; iis; aposIis }
#>

. (Join-Path $PSScriptRoot 'configuracoesGalraroWeb.ps1')

function mu.valor($objeto, [string]$caminho) {
    foreach ($parte in $caminho.Split('.')) {
        if ($null -eq $objeto) { return $null }
        $objeto = $objeto.PSObject.Properties[$parte].Value
    }
    $objeto
}

function mu.definirValor($objeto, [string]$caminho, $valor) {
    $partes = $caminho.Split('.')
    foreach ($parte in ($partes | Select-Object -SkipLast 1)) { $objeto = $objeto.$parte }
    $objeto | Add-Member -NotePropertyName $partes[-1] -NotePropertyValue $valor -Force
}

function mu.abrirConfiguracao {
    if (-not (Test-Path -LiteralPath $enderecoArquivoConfiguracao) -and -not (Test-Path -LiteralPath "$enderecoArquivoConfiguracao.enc")) {
        Write-Host "Arquivo de configuração não encontrado: $enderecoArquivoConfiguracao"
        exit 2
    }
    if (-not $suprimirConfirmacoes -and (Read-Host 'Confirma a execução? (s/n)') -ne 's') { exit 0 }
    $script:senhaGravacao = if (Test-Path -LiteralPath $enderecoArquivoConfiguracao) { $null } else { $senha }
    $script:revisadas = if ($versoesDockerRevisadas) { ConvertFrom-Json $versoesDockerRevisadas } else { $null }
    $script:sistemasImplantados = @()
    $script:configuracoes = mu.lerArquivoConfiguracao $enderecoArquivoConfiguracao $senha
    $script:configuracoes
}

function mu.etapasLinux {
    $linux = (mu.valor $configuracoes 'acessos.servidorLinux.configurar') -eq $true
    foreach ($sistema in (Get-Content -Raw -Encoding UTF8 (Join-Path $PSScriptRoot 'sistemas.json') | ConvertFrom-Json)) {
        @{ id = $sistema.etapa; habilitada = $linux -and (mu.valor $configuracoes "$($sistema.chave).configurar") -eq $true
           requer = @('acessos.servidorLinux.host'); sistema = $sistema
           acao = {
               $versao = mu.valor $revisadas "$($etapa.sistema.chave).versao"
               if (-not $versao) { $versao = mu.valor $configuracoes $etapa.sistema.versao }
               if (-not $versao) { throw "Falta $($etapa.sistema.versao) na configuração." }
               mu.definirValor $configuracoes $etapa.sistema.versao $versao
               Write-Host "Implantando $($etapa.sistema.nome) $versao em $(mu.valor $configuracoes 'acessos.servidorLinux.host')"
               $script:sistemasImplantados += [pscustomobject]@{ chave = $etapa.sistema.chave; nome = $etapa.sistema.nome; caminho = $etapa.sistema.versao; versao = $versao }
           } }
    }
}

function mu.executarEtapas([string]$tipo, [object[]]$etapas) {
    $habilitadas = @($etapas | Where-Object { $_.habilitada -ne $false })
    Write-Host "[ETAPA]|plano|$((@($etapas.id) + 'Historico') -join ';')"
    Write-Host "[ETAPA]|nao-habilitadas|$(@($etapas | Where-Object { $_.habilitada -eq $false } | ForEach-Object { $_.id }) -join ';')"
    $erros = @(); $erroIis = $false; $interrompida = $false
    foreach ($etapa in $habilitadas) {
        Write-Host "[ETAPA]|inicio|$($etapa.id)"
        if ($etapa.aposIis -and $erroIis) {
            Write-Host '[ETAPA]|pulada'
            Write-Host "[ETAPA]|fim|$($etapa.id)"
            continue
        }
        try {
            foreach ($caminho in $etapa.requer) {
                if ([string]::IsNullOrWhiteSpace((mu.valor $configuracoes $caminho))) { throw "Falta $caminho na configuração." }
            }
            if ($etapa.acao) { . $etapa.acao }
            Write-Host "[ETAPA]|fim|$($etapa.id)"
        }
        catch {
            Write-Error "E10 - $($etapa.id): $($_.Exception.Message)"
            Write-Host "[ETAPA]|fim|$($etapa.id)|erro"
            $erros += $etapa.id
            $erroIis = $erroIis -or $etapa.iis
            if ($etapa.interrompe) { $interrompida = $true; break }
        }
    }
    Write-Host '[ETAPA]|inicio|Historico'
    $registro = [pscustomobject]@{ data = (Get-Date -Format 'yyyy-MM-dd-HH-mm'); tipo = $tipo; interrompida = $interrompida
        etapasComErro = [object[]]$erros; releaseWeb = $releaseWebImplantado; sistemas = [object[]]$sistemasImplantados }
    if ($null -eq $configuracoes.PSObject.Properties['historicoImplantacoes']) {
        $configuracoes | Add-Member -NotePropertyName historicoImplantacoes -NotePropertyValue @()
    }
    $configuracoes.historicoImplantacoes = [object[]](@($configuracoes.historicoImplantacoes) + $registro)
    mu.salvarArquivoConfiguracao $enderecoArquivoConfiguracao $configuracoes $senhaGravacao
    Write-Host "Execução registrada no histórico de implantações ($tipo)."
    Write-Host '[ETAPA]|fim|Historico'
}
