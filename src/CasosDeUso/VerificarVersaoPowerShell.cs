/*
 * Asks an in-process PowerShell whether its major version is at least 5. Anything but a boolean
 * true as the first result counts as false.
 */
using System.Collections.Generic;
using System.Management.Automation;

namespace SelsaTro.CasosDeUso
{
    public class VerificarVersaoPowerShell
    {
        public bool versaoCorreta()
        {
            using (PowerShell ps = PowerShell.Create())
            {
                ps.AddScript("$PSVersionTable.psversion.major -ge 5");
                return (ps.Invoke()[0].BaseObject as bool?).GetValueOrDefault();
            }
        }
    }
}
