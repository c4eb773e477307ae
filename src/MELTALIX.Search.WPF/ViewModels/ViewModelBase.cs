/*
 * Base of the view models: raises PropertyChanged by name.
 */
using System;
using System.ComponentModel;

namespace MELTALIX.Search.WPF.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter in these view models calls this unconditionally, passing the name through
        /// nameof.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Does nothing by default; derived view models override it to release their own resources.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
