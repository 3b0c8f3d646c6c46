// Stand-in for the listing the deployment scripts do against the GitLab registry: the versions
// (images and tags) of a system come from the local file versoes.json, keyed by the system's folder
// ("enterprise", "microkafka/configuracao", ...). Called by <sistema>/listarImagensETagsExistentes.js
// with the arguments <token> [--com-datas]; prints one version per line, newest first, as
// "name<TAB>ISO date" with --com-datas and the name alone without it.
const fs = require('fs');
const path = require('path');

module.exports = function listar(pastaSistema) {
    const [token, ...opcoes] = process.argv.slice(2);
    if (!token) {
        console.error('Uso: node listarImagensETagsExistentes.js <token> [--com-datas]');
        process.exit(2);
    }
    const sistema = path.relative(__dirname, pastaSistema).split(path.sep).join('/');
    let versoes;
    try {
        versoes = JSON.parse(fs.readFileSync(path.join(__dirname, 'versoes.json'), 'utf8'))[sistema];
    } catch (erro) {
        console.error('Não foi possível ler versoes.json: ' + erro.message);
        process.exit(1);
    }
    if (!versoes) {
        console.error('Projeto ' + sistema + ' não encontrado no registro.');
        process.exit(1);
    }
    versoes.sort((a, b) => b.data.localeCompare(a.data))
        .forEach(v => console.log(opcoes.includes('--com-datas') ? v.nome + '\t' + v.data : v.nome));
};
