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
            return $"v{typeof(ObterVersaoAssembly).Assembly.GetName().Version}";
        }

        public static string ObterSomentePrincipalESecundaria()
        {
            var versaoPrincipal = typeof(ObterVersaoAssembly).Assembly.GetName().Version.Major;
            var versaoSecundaria = typeof(ObterVersaoAssembly).Assembly.GetName().Version.Minor;
            return $"v{versaoPrincipal}.{versaoSecundaria}";
        }
    }
}
