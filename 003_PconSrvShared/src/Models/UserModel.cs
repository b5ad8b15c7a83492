/*
 * UserModel holds an authentication result: team uuid, token, expiration, user name and a flag.
 * UserRequestDTO is a registration form checked by data annotations.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace PconSrv.Shared.Models
{
    public class UserModel
    {
        public string SellerTeamUuid { get; set; }
        public string Token { get; set; }
        public DateTime Expiration { get; set; }
        public string UserName { get; set; }
        public bool IsAuthenticated { get; set; }
    }

    public class UserRequestDTO
    {
        [Required(ErrorMessage = "Name is required")]
        public string Name { get; set; }

        [Required(ErrorMessage = "Email is required")]
        [RegularExpression(@"^[a-zA-Z0-9_.-]+@[a-zA-Z0-9-]+\.[a-zA-Z0-9-.]+$",
            ErrorMessage = "Invalid email address")]
        public string Email { get; set; }

        /// <summary>
        /// Has no attributes, so it is optional and unchecked.
        /// </summary>
        public string PhoneNo { get; set; }

        [Required(ErrorMessage = "Password is required.")]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        [Required(ErrorMessage = "Confirm password is required")]
        [DataType(DataType.Password)]
        [Compare("Password", ErrorMessage = "Password and confirm password is not matched")]
        public string ConfirmPassword { get; set; }
    }
}
