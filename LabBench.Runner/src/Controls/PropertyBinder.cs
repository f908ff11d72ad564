using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace LabBench.Runner.Controls
{
    /// <summary>
    /// Runs an action on the owner's UI thread each time the model reports a change of a bound
    /// property; binding does not run it. The binder lets go of the model when the owner is disposed.
    /// </summary>
    public class PropertyBinder<T> where T : INotifyPropertyChanged
    {
        private readonly Dictionary<string, Action> actions = new Dictionary<string, Action>();
        private readonly Control owner;

        public PropertyBinder(T model, Control owner)
        {
            this.owner = owner;
            model.PropertyChanged += OnPropertyChanged;
            owner.Disposed += (s, e) => model.PropertyChanged -= OnPropertyChanged;
        }

        public void Bind(string property, Action action) =>
            actions[property] = actions.TryGetValue(property, out var bound) ? bound + action : action;

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!actions.TryGetValue(e.PropertyName, out var action))
                return;

            if (owner.InvokeRequired)
                owner.BeginInvoke(action);
            else
                action();
        }
    }
}
