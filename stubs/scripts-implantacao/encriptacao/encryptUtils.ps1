<#
  Stand-in do encriptacao/encryptUtils.ps1 da pasta de scripts de implantação (o real é do fabricante).
  Roda no Windows PowerShell 5.1 (programa) e no PowerShell 7 (testes); carregar o arquivo só define funções.

  Funções para outros scripts (". encriptacao/encryptUtils.ps1"):
    mu.criptografarTextoUsandoSenha -texto <string> -senha <string>         -> byte[] (conteúdo de um .enc)
    mu.decriptografarTextoUsandoSenha -conteudo <byte[]> -senha <string>    -> string; $null se a senha não decifra
    mu.criptografarArquivoConfiguracaoUsandoSenha -enderecoArquivo -enderecoArquivoCriptografado -senha
    mu.decriptografarArquivoConfiguracaoUsandoSenha -enderecoArquivoCriptografado -enderecoArquivoDecriptografado -senha   -> $true/$false
    mu.criptografarArquivoConfiguracaoUsandoChavePublica -enderecoArquivo -enderecoArquivoCriptografado -enderecoChavePublica
    mu.decriptografarArquivoConfiguracaoUsandoChavePrivada -enderecoArquivoCriptografado -enderecoArquivoDecriptografado -enderecoChavePrivada -senhaChavePrivada   -> $true/$false

  .enc: "MUE1" + sal(16) + iv(16) + AES-256-CBC + HMAC-SHA256(32); chaves por PBKDF2-SHA256 da senha.
  .encm: tamanho(2) + segredo aleatório cifrado com RSA-OAEP (chave pública PEM) + o texto cifrado com esse segredo como no .enc.
  A chave privada é um PEM "ENCRYPTED PRIVATE KEY" (PKCS#8) protegido pela senha. RSA e PEM via BouncyCastle, que o programa distribui.
#>

function mu.carregarBiblioteca([string]$nome) {
    if (-not ([AppDomain]::CurrentDomain.GetAssemblies() | Where-Object { $_.GetName().Name -eq $nome })) {
        Add-Type -Path (Join-Path ([AppDomain]::CurrentDomain.BaseDirectory) "$nome.dll")
    }
}

function mu.derivarChaves([string]$senha, [byte[]]$sal) {
    $derivacao = New-Object System.Security.Cryptography.Rfc2898DeriveBytes($senha, $sal, 100000, [System.Security.Cryptography.HashAlgorithmName]::SHA256)
    , $derivacao.GetBytes(64)
}

function mu.criptografarTextoUsandoSenha([Parameter(Mandatory)][string]$texto, [Parameter(Mandatory)][string]$senha) {
    $sal = New-Object byte[] 16
    $iv = New-Object byte[] 16
    $aleatorio = [System.Security.Cryptography.RandomNumberGenerator]::Create()
    $aleatorio.GetBytes($sal)
    $aleatorio.GetBytes($iv)
    $chaves = mu.derivarChaves $senha $sal
    $aes = [System.Security.Cryptography.Aes]::Create()
    $aes.Key = $chaves[0..31]
    $aes.IV = $iv
    $claro = [System.Text.Encoding]::UTF8.GetBytes($texto)
    $cifrado = $aes.CreateEncryptor().TransformFinalBlock($claro, 0, $claro.Length)
    $saida = New-Object System.IO.MemoryStream
    foreach ($parte in [System.Text.Encoding]::ASCII.GetBytes('MUE1'), $sal, $iv, $cifrado) { $saida.Write($parte, 0, $parte.Length) }
    $hmac = New-Object System.Security.Cryptography.HMACSHA256(, [byte[]]$chaves[32..63])
    $assinatura = $hmac.ComputeHash($saida.ToArray())
    $saida.Write($assinatura, 0, 32)
    , $saida.ToArray()
}

function mu.decriptografarTextoUsandoSenha([Parameter(Mandatory)][byte[]]$conteudo, [string]$senha) {
    $tamanho = $conteudo.Length - 32
    if ($tamanho -lt 52 -or [System.Text.Encoding]::ASCII.GetString($conteudo, 0, 4) -ne 'MUE1') {
        throw "Conteúdo criptografado em formato desconhecido."
    }
    $chaves = mu.derivarChaves $senha ([byte[]]$conteudo[4..19])
    $hmac = New-Object System.Security.Cryptography.HMACSHA256(, [byte[]]$chaves[32..63])
    if ([Convert]::ToBase64String($hmac.ComputeHash($conteudo, 0, $tamanho)) -ne [Convert]::ToBase64String($conteudo, $tamanho, 32)) {
        return $null
    }
    $aes = [System.Security.Cryptography.Aes]::Create()
    $aes.Key = $chaves[0..31]
    $aes.IV = $conteudo[20..35]
    [System.Text.Encoding]::UTF8.GetString($aes.CreateDecryptor().TransformFinalBlock($conteudo, 36, $tamanho - 36))
}

function mu.criptografarArquivoConfiguracaoUsandoSenha([Parameter(Mandatory)][string]$enderecoArquivo, [Parameter(Mandatory)][string]$enderecoArquivoCriptografado, [Parameter(Mandatory)][string]$senha) {
    $conteudo = mu.criptografarTextoUsandoSenha ([System.IO.File]::ReadAllText($enderecoArquivo)) $senha
    [System.IO.File]::WriteAllBytes($enderecoArquivoCriptografado, $conteudo)
}

function mu.decriptografarArquivoConfiguracaoUsandoSenha([Parameter(Mandatory)][string]$enderecoArquivoCriptografado, [Parameter(Mandatory)][string]$enderecoArquivoDecriptografado, [string]$senha) {
    $texto = mu.decriptografarTextoUsandoSenha ([System.IO.File]::ReadAllBytes($enderecoArquivoCriptografado)) $senha
    if ($null -eq $texto) {
        return $false
    }
    [System.IO.File]::WriteAllText($enderecoArquivoDecriptografado, $texto)
    $true
}

function mu.lerCorpoPem([string]$enderecoPem) {
    , [Convert]::FromBase64String(([System.IO.File]::ReadAllText($enderecoPem) -replace '-----[^-]+-----', '' -replace '\s', ''))
}

function mu.criptografarArquivoConfiguracaoUsandoChavePublica([Parameter(Mandatory)][string]$enderecoArquivo, [Parameter(Mandatory)][string]$enderecoArquivoCriptografado, [Parameter(Mandatory)][string]$enderecoChavePublica) {
    mu.carregarBiblioteca 'BouncyCastle.Cryptography'
    $segredo = New-Object byte[] 32
    [System.Security.Cryptography.RandomNumberGenerator]::Create().GetBytes($segredo)
    $rsa = New-Object Org.BouncyCastle.Crypto.Encodings.OaepEncoding(New-Object Org.BouncyCastle.Crypto.Engines.RsaEngine)
    $rsa.Init($true, [Org.BouncyCastle.Security.PublicKeyFactory]::CreateKey((mu.lerCorpoPem $enderecoChavePublica)))
    $bloco = $rsa.ProcessBlock($segredo, 0, $segredo.Length)
    $conteudo = mu.criptografarTextoUsandoSenha ([System.IO.File]::ReadAllText($enderecoArquivo)) ([Convert]::ToBase64String($segredo))
    [System.IO.File]::WriteAllBytes($enderecoArquivoCriptografado, [byte[]]([byte[]]([math]::Floor($bloco.Length / 256), ($bloco.Length % 256)) + $bloco + $conteudo))
}

function mu.decriptografarArquivoConfiguracaoUsandoChavePrivada([Parameter(Mandatory)][string]$enderecoArquivoCriptografado, [Parameter(Mandatory)][string]$enderecoArquivoDecriptografado, [Parameter(Mandatory)][string]$enderecoChavePrivada, [string]$senhaChavePrivada) {
    mu.carregarBiblioteca 'BouncyCastle.Cryptography'
    $conteudo = [System.IO.File]::ReadAllBytes($enderecoArquivoCriptografado)
    $tamanho = $conteudo[0] * 256 + $conteudo[1]
    try {
        $rsa = New-Object Org.BouncyCastle.Crypto.Encodings.OaepEncoding(New-Object Org.BouncyCastle.Crypto.Engines.RsaEngine)
        $rsa.Init($false, [Org.BouncyCastle.Security.PrivateKeyFactory]::DecryptKey([char[]]"$senhaChavePrivada", (mu.lerCorpoPem $enderecoChavePrivada)))
        $segredo = $rsa.ProcessBlock($conteudo, 2, $tamanho)
    }
    catch {
        return $false
    }
    $texto = mu.decriptografarTextoUsandoSenha ([byte[]]$conteudo[(2 + $tamanho)..($conteudo.Length - 1)]) ([Convert]::ToBase64String($segredo))
    if ($null -eq $texto) {
        return $false
    }
    [System.IO.File]::WriteAllText($enderecoArquivoDecriptografado, $texto)
    $true
}
