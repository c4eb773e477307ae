/*
 * The popup that edits the credentials the plug-in uses for its cameras. Saving closes it and
 * raises HandleSaveAuthnData for the host to store Items.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MELTALIX.Search.WPF.Commands;
using MELTALIX.Search.WPF.ViewModels;

namespace MELTALIX.Search.WPF.Genetec.ViewModels
{
    public class AuthnDataControlPopupViewModel : ViewModelBase
    {
        private bool _isPopupOpen;

        /// <summary>
        /// Raised with this view model as sender and with empty arguments, so a handler reads Items
        /// from the sender.
        /// </summary>
        public event EventHandler HandleSaveAuthnData;

        public AuthnDataControlPopupViewModel()
        {
            // Each new item gets a fresh Guid, and its Username and Password start null.
            AddItemCommand = new RelayCommand(parameter => AddItem(new AuthnDataViewModel() { Id = Guid.NewGuid() }));
            SaveCommand = new RelayCommand(parameter =>
            {
                // The popup closes before the event, so handlers already see IsPopupOpen as false.
                IsPopupOpen = false;
                HandleSaveAuthnData?.Invoke(this, EventArgs.Empty);
            });
            // Cancel only closes the popup; items added or edited while it was open stay in Items.
            CancelCommand = new RelayCommand(parameter => IsPopupOpen = false);
        }

        public ObservableCollection<AuthnDataViewModel> Items { get; } = new ObservableCollection<AuthnDataViewModel>();

        public ICommand AddItemCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }

        public bool IsPopupOpen
        {
            get => _isPopupOpen;
            set { _isPopupOpen = value; OnPropertyChanged(nameof(IsPopupOpen)); }
        }

        public void AddItem(AuthnDataViewModel item)
        {
            Items.Add(item);
        }

        /// <summary>
        /// Clearing raises a single Reset change on the collection.
        /// </summary>
        public void RemoveAllItems()
        {
            Items.Clear();
        }

        public void OpenPopup()
        {
            IsPopupOpen = true;
        }
    }
}
