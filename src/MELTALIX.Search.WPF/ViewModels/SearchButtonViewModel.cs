/*
 * The search button, and the cancel button shown in its place while a query runs.
 */
using System;
using System.Windows.Input;
using MELTALIX.Search.WPF.Commands;

namespace MELTALIX.Search.WPF.ViewModels
{
    /// <summary>
    /// The view binds its search and cancel buttons to the two commands. The host subscribes to
    /// SearchStarted and QueryCanceled and decides what each click does.
    /// </summary>
    public class SearchButtonViewModel : ViewModelBase
    {
        private bool _isSearchEnabled;
        /// <summary>
        /// Starts true, so the search button shows before any query has run.
        /// </summary>
        private bool _isSearchButtonVisible = true;

        public event EventHandler SearchStarted;
        public event EventHandler QueryCanceled;

        public SearchButtonViewModel()
        {
            // Each command only raises its event and ignores the command parameter. With no
            // subscriber, the null-conditional call makes the click do nothing.
            SearchCommand = new RelayCommand(parameter => SearchStarted?.Invoke(this, EventArgs.Empty));
            CancelCommand = new RelayCommand(parameter => QueryCanceled?.Invoke(this, EventArgs.Empty));
        }

        public ICommand SearchCommand { get; }
        public ICommand CancelCommand { get; }

        public bool IsSearchEnabled
        {
            get { return _isSearchEnabled; }
            set { _isSearchEnabled = value; OnPropertyChanged(nameof(IsSearchEnabled)); }
        }

        public bool IsSearchButtonVisible
        {
            get { return _isSearchButtonVisible; }
            private set { _isSearchButtonVisible = value; OnPropertyChanged(nameof(IsSearchButtonVisible)); }
        }

        /// <summary>
        /// The setter is private, so outside code changes the visibility only through this method.
        /// Each call raises PropertyChanged, even when the value is unchanged.
        /// </summary>
        public void ToggleButtonVisibility(bool visible)
        {
            IsSearchButtonVisible = visible;
        }
    }
}
