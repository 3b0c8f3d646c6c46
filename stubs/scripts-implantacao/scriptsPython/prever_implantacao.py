"""Stand-in for the deployment review script of the deployment-scripts folder (the real one is the
maker's). Reads one JSON line on stdin: {"configuracoes", "somenteLinux", "imagensLinux",
"historico"} and answers, one JSON object per line, first the plan ("linhas", "acoes", the systems
left out, the restarts), then one update per row whose target was checked against the published
versions in ../versoes.json: the row again, plus "releaseWebRevisado" or "dockerRevisado"
({chave, caminho, versao}). An empty target is resolved to the newest published version."""
import json
import os
import sys

PASTA = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))


def valor(objeto, caminho):
    for parte in caminho.split('.'):
        objeto = objeto.get(parte) if isinstance(objeto, dict) else None
    return objeto


def linha(chave, nome, grupo, atual, destino):
    acao = 'instalar' if not atual else 'manter' if str(atual).lower() == str(destino or '').lower() else 'atualizar'
    return {'chave': chave, 'nome': nome, 'grupo': grupo, 'atual': atual or '', 'destino': destino or '',
            'referencia': destino or '', 'acao': acao, 'detalhe': 'verificando a versão publicada'}


def main():
    entrada = json.loads(sys.stdin.readline())
    cfg, historico = entrada['configuracoes'], entrada.get('historico') or {}
    imagens = entrada.get('imagensLinux') or {}
    with open(os.path.join(PASTA, 'sistemas.json'), encoding='utf-8') as f:
        sistemas = json.load(f)
    with open(os.path.join(PASTA, 'versoes.json'), encoding='utf-8') as f:
        publicadas = json.load(f)
    linux = valor(cfg, 'acessos.servidorLinux.configurar') is True
    linhas, fora, fora_linux, listagens = [], [], [], {}
    if not entrada.get('somenteLinux'):
        referencia = valor(cfg, 'dadosRelease.referencia')
        linhas.append(linha('releaseWeb', 'ReleaseWeb', 'IIS', historico.get('releaseWeb'), referencia))
        listagens['releaseWeb'] = ('ReleaseWeb', 'dadosRelease.referencia')
        for chave, servico in (cfg.get('servicos') or {}).items():
            if isinstance(servico, dict) and servico.get('configurar') is True:
                linhas.append(linha(chave, chave, 'IIS', historico.get('releaseWeb'), referencia))
            else:
                fora.append(chave)
    for s in sistemas:
        if linux and valor(cfg, s['chave'] + '.configurar') is True:
            atual = historico.get(s['chave']) or imagens.get(s['chave'], '').rpartition(':')[2]
            linhas.append(linha(s['chave'], s['nome'], 'Linux', atual, valor(cfg, s['versao'])))
            if 'listagem' in s:
                listagens[s['chave']] = (s['listagem'], s['versao'])
        else:
            fora.append(s['nome'])
            fora_linux.append(s['nome'])
    acoes = []
    if not entrada.get('somenteLinux') and valor(cfg, 'fazerBackupGalraroWeb') is True:
        acoes.append({'nome': 'Backup', 'descricao': 'Backup do galraroWeb antes da implantação'})
    acoes.append('Registro no histórico de implantações')
    print(json.dumps({'linhas': linhas, 'acoes': acoes, 'foraDaExecucao': fora, 'foraDaExecucaoLinux': fora_linux,
                      'linuxConfigurado': linux, 'reiniciaIis': not entrada.get('somenteLinux'),
                      'reiniciaLinux': any(l['grupo'] == 'Linux' and l['acao'] != 'manter' for l in linhas)},
                     ensure_ascii=False))
    for atual in linhas:
        if atual['chave'] not in listagens:
            continue
        listagem, caminho = listagens[atual['chave']]
        versoes = sorted(publicadas.get(listagem, []), key=lambda v: v['data'], reverse=True)
        achada = next((v for v in versoes if v['nome'].lower() == atual['destino'].lower()), None)
        if not atual['destino'] and versoes:
            achada = versoes[0]
        mensagem = {'linha': dict(atual, detalhe='versão não encontrada no registro')}
        if achada:
            mensagem['linha'] = dict(linha(atual['chave'], atual['nome'], atual['grupo'], atual['atual'], achada['nome']),
                                     detalhe='publicada em ' + achada['data'][:10])
            if atual['chave'] == 'releaseWeb':
                mensagem['releaseWebRevisado'] = achada['nome']
            else:
                mensagem['dockerRevisado'] = {'chave': atual['chave'], 'caminho': caminho, 'versao': achada['nome']}
        print(json.dumps(mensagem, ensure_ascii=False))


main()
