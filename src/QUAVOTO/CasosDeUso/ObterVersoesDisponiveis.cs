/*
 * Looks up a package by exact name in the catalog held in Registros.pacotesMU and returns its
 * scraped version list; the first match wins, and null means no package has that name.
 */
using SelsaTro.QUAVOTO.Modelos;
using System.Collections.Generic;

namespace SelsaTro.QUAVOTO.CasosDeUso {

    public static class ObterVersoesDisponiveis {

        public static List<string> Obter(string pacote) {

            foreach (PacoteMU pac in Registros.pacotesMU.pacotes) {
                if (pac.nome == pacote) {
                    return pac.versoes_no_ftp;
                }
            }

            return null;
        }


    }
}
