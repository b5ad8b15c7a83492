/*
 * Login form data checked by data annotations before use.
 */
using System.ComponentModel.DataAnnotations;

namespace PconSrv.Shared.Models
{
    public class LoginModel
    {
        public LoginModel()
        {
            // Starts as an empty string, which Required rejects by default, so a form that never
            // sets it fails validation.
            sellerTeamUuid = "";
        }
        /// <summary>
        /// The domain needs a dot before its suffix.
        /// </summary>
        [Required(ErrorMessage = "Email Address is required")]
        [RegularExpression(@"^[a-zA-Z0-9_.-]+@[a-zA-Z0-9-]+\.[a-zA-Z0-9-.]+$",
            ErrorMessage = "Invalid email address")]
        public string email { get; set; }

        /// <summary>
        /// DataType.Password only marks the field for display as a password; it adds no rule.
        /// </summary>
        [Required(ErrorMessage = "Password is required.")]
        [DataType(DataType.Password)]
        public string password { get; set; }

        [Required(ErrorMessage = "SellerTeamUuid is required")]
        public string sellerTeamUuid { get; set; }
    }
}
