using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LabBench.Interface
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged when a property gets a new value.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assigns the field and raises PropertyChanged, but only when the value differs; a new
        /// instance of a class always differs unless it overrides Equals.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            Notify(name);
        }

        protected void Notify(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
