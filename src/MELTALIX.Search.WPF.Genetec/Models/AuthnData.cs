/*
 * Holds an Id paired with a username and password.
 */
using System;

namespace MELTALIX.Search.WPF.Genetec.Models
{
    public class AuthnData
    {
        public Guid Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
