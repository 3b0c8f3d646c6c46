// Stand-in: lists this system's versions from versoes.json (see ../listarVersoes.js).
require('../listarVersoes.js')(__dirname);
