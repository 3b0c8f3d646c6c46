/*
 * Exception thrown by Switch.Executar when no registered condition is true.
 */
using System;

namespace SelsaTro.Comum {
    public class NenhumCasoSatisfeitoSwitchException : Exception { 
    }
}
