/*
 * Shapes a registration for transfer. The LmReg constructor copies the client-facing fields and
 * turns ExpiryDate into an eight-digit yyyyMMdd string, while the LmRegRequest constructor copies
 * only what a request carries. Id, CustId, hit counts and audit dates are not carried;
 * LmRegService.ParseRegResponseJSON fills one from JSON.
 */
using System;

namespace LmHub.Shared.Models
{

    public class LmRegDTO
    {
        public LmRegDTO()
        {
            // Daily checking is the default; every other field stays null or 0 until set.
            RegCheckInterval = "D";
        }
        public LmRegDTO(LmReg r)
        {
            RegCode = r.RegCode.Trim();
            LabId = r.LabId;
            CompanyName = r.CompanyName;
            Email = r.Email;
            RegType = r.RegType;
            RegCheckInterval = r.RegCheckInterval;
            // The custom pattern gives year, month and day with no separators, so these strings
            // sort in date order.
            ExpiryDate = r.ExpiryDate.ToString("yyyyMMdd");
            AppBuildNo = r.AppBuildNo;
            Edition = r.Edition;
            NumUsers = r.NumUsers;
            EmailConfirmed = r.EmailConfirmed;
            ResultCode = r.ResultCode;
        }

        /// <summary>
        /// RegCheckInterval, ExpiryDate and ResultCode are not set here and stay null; RegCode must
        /// be non-null because it is trimmed.
        /// </summary>
        public LmRegDTO(LmRegRequest r)
        {
            RegCode = r.RegCode.Trim();
            LabId = r.LabId;
            CompanyName = r.CompanyName;
            Email = r.Email;
            RegType = r.RegType;
            AppBuildNo = r.AppBuildNo;
            Edition = r.Edition;
            NumUsers = r.NumUsers;
            EmailConfirmed = r.EmailConfirmed;

        }

        public string RegCode { get; set; }
        public int LabId { get; set; }
        public string CompanyName { get; set; }
        public string Email { get; set; }
        public string RegType { get; set; }
        public string RegCheckInterval { get; set; } // M = monthly, A = annually (can be changed by direct SQL edit)          
        public string ExpiryDate { get; set; }
        public string AppBuildNo { get; set; }
        public string Edition { get; set; } // P for premium, S for standard
        public int NumUsers { get; set; } // Other options: 2,3,4,5,6,7,8,9,25, 10,15,20,25,50,75,100,150,200 (depends on LabManager level)
        public int EmailConfirmed { get; set; } // set to (Id) when correct email is confirmed
        public string ResultCode { get; set; } // used in registration process to set result code REG_OK, REG_NOT_FOUND, REG_AWAITING_EMAILCONFIRMATION, REG_ALREADY_EXISTS                                     

    }
}
