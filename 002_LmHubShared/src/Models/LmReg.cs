/*
 * Models one stored registration and three ways to build it: defaults for a new record, from an
 * incoming LmRegRequest, and as a copy of another LmReg. The request and copy constructors trim
 * RegCode and upper-case and trim CompanyName and Email, so stored values are normalised; they
 * also dereference those three strings, so none of them may be null. The single-letter codes used
 * for RegType, RegCheckInterval and Edition match the constants in Sd.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text.Json;
using static LmHub.Shared.Sd;


namespace LmHub.Shared.Models
{
    public class LmReg
    {
        #region Con/Des
        /// <summary>
        /// Dates come from UtcNow and are cut to midnight with .Date, so ExpiryDate is the UTC
        /// calendar day 30 days ahead and RegistrationDate is today's UTC day. RegCode is left null
        /// here.
        /// </summary>
        public LmReg()
        {
            //Cust Details
            CustId = 0;
            LabId = 0;
            CompanyName = "";          
            Email = "";
            RegType = "L"; // T = Trial, L = Live (can be changed by direct SQL edit)
            RegCheckInterval = "D"; // M = monthly, A = annually (can be changed by direct SQL edit)            
            DateTime nextDate = DateTime.UtcNow;
            nextDate = nextDate.AddDays(30);
            ExpiryDate = nextDate.Date; ;

            AppBuildNo = "";
            Edition = "P"; // P for premium, S for standard
            NumUsers = 1; // Other options: 2,3,4,5,6,7,8,9,25, 10,15,20,25,50,75,100,150,200 (depends on LabManager level)
            ProductName = ""; // e.g. LabManager, TranSTAT or Mivedex Lab (eventually)
            EmailConfirmed = 0; // set to LmConnectId when correct email is confirmed
            NumHits = 0; // incremented by every valid read from LmService
            ResultCode = ""; // used in registration process to set result code REG_OK, REG_NOT_FOUND, REG_AWAITING_EMAILCONFIRMATION, REG_ALREADY_EXISTS            
            nextDate = DateTime.UtcNow;
            RegistrationDate = nextDate.Date;



        }

        /// <summary>
        /// Only fields the request carries are copied; ExpiryDate, RegistrationDate, ProductName,
        /// NumHits and ResultCode are not assigned and keep their type defaults, so the caller must
        /// set them before storing. RegCheckInterval is fixed to daily whatever the request holds.
        /// </summary>
        public LmReg(LmRegRequest r)
        {
            RegCode = r.RegCode.Trim();
            //Cust Details
            CustId = 0;
            LabId = r.LabId;
            CompanyName = r.CompanyName.ToUpper().Trim();
            // Upper-casing as well as trimming means two requests that differ only in letter case
            // yield the same stored Email.
            Email = r.Email.ToUpper().Trim();
            RegType = r.RegType;
            RegCheckInterval = REG_CHECK_INTERVAL_D; // M = monthly, A = annually (can be changed by direct SQL edit)            


            AppBuildNo = r.AppBuildNo;
            Edition = r.Edition; // P for premium, S for standard
            NumUsers = r.NumUsers; // Other options: 2,3,4,5,6,7,8,9,25, 10,15,20,25,50,75,100,150,200 (depends on LabManager level)
           EmailConfirmed = r.EmailConfirmed; // set to LmConnectId when correct email is confirmed
       
        }

        /// <summary>
        /// Copies the stored fields while re-applying the same trimming, upper-casing and .Date
        /// truncation, so the copy is normalised even if the source was not. CustId is set to 0
        /// rather than taken from the source.
        /// </summary>
        public LmReg(LmReg r)
        {
            Id = r.Id;
            RegCode = r.RegCode.Trim();
            //Cust Details
            CustId = 0;
            LabId = r.LabId;
            CompanyName = r.CompanyName.ToUpper().Trim();
            Email = r.Email.ToUpper().Trim();
            RegType = r.RegType;
            RegCheckInterval = r.RegCheckInterval;
            ExpiryDate = r.ExpiryDate.Date; // common to use UtcNow
            AppBuildNo = r.AppBuildNo;
            Edition = r.Edition; // P for premium, S for standard
            NumUsers = r.NumUsers; // Other options: 2,3,4,5,6,7,8,9,25, 10,15,20,25,50,75,100,150,200 (depends on LabManager level)
            ProductName = r.ProductName;
            EmailConfirmed = r.EmailConfirmed; // set to LmConnectId when correct email is confirmed
            NumHits = r.NumHits;
            ResultCode = r.ResultCode;
            RegistrationDate = r.RegistrationDate.Date; // when first created - doesn't change
            ModifiedDateTime = r.ModifiedDateTime; // Set by data context
        }
        #endregion Con/Des

        // Database details
        public int Id { get; set; }
        public string RegCode { get; set; } // Registration code used for JumpCode = CustomerCode (adjusted for n days to expiry)

        //Cust Details
        public int CustId { get; set; } // a unique Id provided by e-trading (if available)
        public int LabId { get; set; } // unique code provided by LabManager to identify customer
        public string CompanyName { get; set; }
        public string Email { get; set; }
        public string RegType { get; set; }        // T = Trial, L = Live (can be changed by direct SQL edit)
        public string RegCheckInterval { get; set; } // M = monthly, A = annually (can be changed by direct SQL edit)            
        public DateTime ExpiryDate { get; set; }

        public string AppBuildNo { get; set; } // may use this later to show which version they activated on
        public string Edition { get; set; } // P for premium, S for standard
        public int NumUsers { get; set; } // Other options: 2,3,4,5,6,7,8,9,25, 10,15,20,25,50,75,100,150,200 (depends on LabManager level)
        public string ProductName { get; set; } // e.g. LabManager, TranSTAT or Mivedex Lab (eventually)
        public int EmailConfirmed { get; set; } // set to (Id) when correct email is confirmed
        public int NumHits { get; set; } // incremented by every valid read from LmService
        public string ResultCode { get; set; } // used in registration process to set result code REG_OK, REG_NOT_FOUND, REG_AWAITING_EMAILCONFIRMATION, REG_ALREADY_EXISTS
        public DateTime RegistrationDate { get; set; }
        public DateTime ModifiedDateTime { get; set; }

    }
}
