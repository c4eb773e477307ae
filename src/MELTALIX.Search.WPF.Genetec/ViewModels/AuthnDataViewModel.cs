/*
 * One credential as the credentials popup edits it.
 */
using System;
using MELTALIX.Search.WPF.ViewModels;

namespace MELTALIX.Search.WPF.Genetec.ViewModels
{
    public class AuthnDataViewModel : ViewModelBase
    {
        public Guid Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
