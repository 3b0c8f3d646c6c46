/*
 * Formats the version of the assembly containing MainWindow with a leading v. Parts A.B.C.D give
 * either vA.B.C.D or vA.B.
 */
using System;

namespace SelsaTro.CasosDeUso
{
    public class ObterVersaoAssembly
    {
        public static string ObterVersaoCompleta()
        {
            return $"v{typeof(MainWindow).Assembly.GetName().Version}";
        }

        public static string ObterSomentePrincipalESecundaria()
        {
            var versaoPrincipal = typeof(MainWindow).Assembly.GetName().Version.Major;
            var versaoSecundaria = typeof(MainWindow).Assembly.GetName().Version.Minor;
            return $"v{versaoPrincipal}.{versaoSecundaria}";
        }
    }
}
