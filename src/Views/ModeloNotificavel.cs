/*
 * Base of the display models that WPF binds to: Notificar announces one property, NotificarTodas
 * every property at once.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SelsaTro.Views
{
    public abstract class ModeloNotificavel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the name of the calling property when this is called with no
        /// argument inside a setter.
        /// </summary>
        protected void Notificar([CallerMemberName] string propriedade = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propriedade));
        /// <summary>
        /// An empty property name tells WPF bindings that every property of the object changed.
        /// </summary>
        protected void NotificarTodas() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
    }
}
