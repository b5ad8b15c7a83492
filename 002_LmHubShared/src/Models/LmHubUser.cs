/*
 * Holds an app user's identity, admin flag and last login; both constructors stamp LastLogIn with
 * the current UTC time, so a new object always reads as just logged in.
 */
using System;
namespace LmHub.Shared.Models
{
    public class LmHubUser
    {
        public LmHubUser()
        {
            LastLogIn = DateTime.UtcNow;
        }
        public LmHubUser(string email,string userName, bool isAdmin=false)
        {
            Email = email;
            UserName = userName;
            LastLogIn = DateTime.UtcNow;
            IsAdmin = isAdmin;
        }

        public int Id { get; set; }
        public string Email { get; set; }
        public string UserName { get; set; }
        public DateTime LastLogIn { get; set; }
        public bool IsAdmin { get; set; }
    
    }
}
