/*
 * Links a seller team uuid and email to an expiry date.
 */
using System;

namespace PconSrv.Shared.Models
{
    public class TcUser
    {
        public TcUser() {
            // Defaults the expiry to 365 days after the current UTC time, for example now plus 365
            // days.
            TransactorSwExpireDate = DateTime.UtcNow.AddDays(365);
        }

        /// <summary>
        /// Takes the expiry as given, with no default added.
        /// </summary>
        public TcUser(string sellerTeamUuid, string email, DateTime transactorSwExpireDate)
        {
            SellerTeamUuid = sellerTeamUuid;
            Email = email;
            TransactorSwExpireDate = transactorSwExpireDate;
        }

        public int Id { get; set; }
        public string SellerTeamUuid { get; set; }
        public string Email { get; set; }
        public DateTime TransactorSwExpireDate { get; set; }
    }
}
